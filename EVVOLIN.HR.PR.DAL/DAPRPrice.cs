/*
 * Reads and updates price rows in table WA_PRPrice, keyed by ckey, using the base class's
 * data-access helpers. GetBatchPrice turns a set of fields into one SELECT that yields a row for
 * every combination of the batch-selected reference values, then fills a PRTableData from it.
 * UpdateByFormula writes a computed value into one column for the rows listed in a PRTableData.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using EVVOLIN.HR.PR.MultiLan;
using EVVOLIN.HR.PR.Reflection;

namespace EVVOLIN.HR.PR.DAL
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class DAPRPrice:DAPRBaseClass
	{
		/// <summary>
		/// The table and key names set here feed both the base-class queries and the SQL that
		/// UpdateByFormula builds.
		/// </summary>
		public DAPRPrice()
		{
			_PRTableCode = "WA_PRPrice";
			_keyCode = "ckey";
		}

        public EVVOLIN.HR.PR.Model.Result GetPRData(out EVVOLIN.HR.PR.Model.PRTableData td)
		{
			return GetPRData(out td,-1,-1);
		}

		public EVVOLIN.HR.PR.Model.Result GetPRData(out EVVOLIN.HR.PR.Model.PRTableData td,string sqlWhere,string sqlOrder)
		{
			return GetPRData(out td,sqlWhere,sqlOrder,-1,-1);
		}

		/// <summary>
		/// Doubles quotes so a value can sit inside a '...' literal, e.g. a'b becomes a''b; null
		/// becomes an empty string.
		/// </summary>
		private static string EscapeSql(string value)
		{
			if (value == null)
				return "";
			return value.Replace("'", "''");
		}

		/// <summary>
		/// Each batch-selected View field adds a reference table to the FROM list with no join
		/// between them, so the result is their cross product filtered by sWhere, with newid()
		/// giving each row a fresh key.
		/// </summary>
		public EVVOLIN.HR.PR.Model.Result GetBatchPrice(EVVOLIN.HR.PR.Model.PRFields eles, out EVVOLIN.HR.PR.Model.PRTableData td, bool wLGYLX)
		{
			EVVOLIN.HR.PR.Model.Result r = new EVVOLIN.HR.PR.Model.Result();
			string sql = "select newid() as " + this._keyCode + ","; //select
			// The one-row dummy table keeps the FROM list valid even when no reference table is
			// added.
			string sViewTable = " from (select '' as a) as jointable,"; //from
          
			string sWhere = " where 1=1 "; //sWhere
			SqlCommand cmd = new SqlCommand();

			// Routing-based expansion applies only when a cinvcode field exists, it is
			// batch-selected, and the caller passes wLGYLX as true.
			bool bWLGYLX;
			if (eles["cinvcode"] == null)
				bWLGYLX = false;
			else if (((EVVOLIN.HR.PR.Model.PRElement)eles["cinvcode"]).SelByBatch)
				bWLGYLX = true;
			else
				bWLGYLX = false;

			td = null;

			foreach(EVVOLIN.HR.PR.Model.PRElement ele in eles)
			{
				// Fields not selected by batch still get constant columns, 0 or '', so
				// FillPRTableData finds every field; View fields need both the _code and name
				// columns, and ckey is skipped because newid() already supplies it.
				if(ele.SelByBatch == false)
				{
                    if (ele.Code.ToLower() != "ckey")
                    {
                        if (ele.DataType == PROperation.Int || ele.DataType == PROperation.Money)
                            sql = sql + " 0 as " + ele.Code + ",";
                        else if (ele.DataType == PROperation.View)
                        {
                            sql = sql + "'' as " + ele.Code + "_code,";
                            sql = sql + "'' as " + ele.Code + ",";
                        }
                        else
                            sql = sql + "'' as " + ele.Code + ",";
                    }
					continue;
				}
				
				switch(ele.DataType)
				{
					case PROperation.Text:
					{
						sql = sql + "'" + EscapeSql(ele.FilterValue) +"' as " + ele.Code + ",";
						break;
					}
					case PROperation.Int:
					case PROperation.Money:
					{
						if(ele.Code.ToLower() == "iwpid")
						{
							// With routing expansion on, iwpid comes from the opseq column of the
							// routing subquery.
							if(bWLGYLX == true && wLGYLX == true)
								sql = sql + " sfc_operation_cprocedureid.opseq as " + ele.Code + ",";
							else
							{
								if(ele.FilterValue != "" && ele.FilterValue != null)
									sql = sql + AddSqlParam(cmd, ele.FilterValue) +" as " + ele.Code + ",";
								else
									sql = sql + " 0 as " + ele.Code + ",";
							}
							break;
						}
						else
						{
							if(ele.FilterValue != "" && ele.FilterValue != null)
								sql = sql + AddSqlParam(cmd, ele.FilterValue) +" as " + ele.Code + ",";
							else
								sql = sql + " 0 as " + ele.Code + ",";
						}
						break;
					}
					case PROperation.View:
					{
						if(ele.RefObject != "")
						{
							if(ele.FilterValue == null)
								ele.FilterValue = "";

							// The routing branch joins a subquery of inventory codes and
							// operations and ties it to the alias hr_v_inventory_cinvcode, so the
							// cinvcode field must have added that alias.
							if(ele.Code.ToLower() == "cprocedureid"  && bWLGYLX == true && wLGYLX == true)
							{
								sql = sql + "sfc_operation_cprocedureid.opcode as " + ele.Code + "_code,";
								sql = sql + " isnull(sfc_operation_cprocedureid.description,'') as " + ele.Code + ",";

								sViewTable = sViewTable + " (";

								string sViewTable2 = "";

								// A semicolon-separated list such as A;B becomes in(N'A',N'B'),
								// which limits the routing rows to those inventory codes.
								if(((EVVOLIN.HR.PR.Model.PRElement)eles["cinvcode"]).FilterValue.Trim() != "")
								{
									sViewTable2 = "select distinct b.invcode as cinvcode,o.opcode as opcode,o.description as description ";
									if(eles["iwpid"] != null)
									{
										// opseq is selected only when iwpid is batch-selected,
										// which is the case where the iwpid column reads it.
										if(((EVVOLIN.HR.PR.Model.PRElement)eles["iwpid"]).SelByBatch == true)
											sViewTable2 = sViewTable2 + ",cast(d.opseq as int) as opseq ";
									}
									sViewTable2 =sViewTable2 + "from sfc_operation o,sfc_proutingpart p,sfc_proutingdetail d,bas_part b,sfc_prouting s Where b.partid = p.partid And p.proutingid = d.proutingid and p.proutingid = s.proutingid and s.VersionEndDate = '2099-12-31' and d.operationid = o.operationid and b.invcode in(N'" + EscapeSql(((EVVOLIN.HR.PR.Model.PRElement)eles["cinvcode"]).FilterValue).Replace(";","',N'") +"') ";
								}
								else
								{
                                    sViewTable2 = "select distinct b.invcode as cinvcode,o.opcode as opcode,o.description as description ";
									if(eles["iwpid"] != null)
									{
										if(((EVVOLIN.HR.PR.Model.PRElement)eles["iwpid"]).SelByBatch == true)
											sViewTable2 = sViewTable2 + ",cast(d.opseq as int) as opseq ";
									}

                                    sViewTable2 += "from sfc_operation o,sfc_proutingpart p,sfc_proutingdetail d,bas_part b,sfc_prouting s Where b.partid = p.partid And p.proutingid = d.proutingid and p.proutingid = s.proutingid and s.VersionEndDate = '2099-12-31' and d.operationid = o.operationid ";
								}
								sViewTable = sViewTable + sViewTable2 + ") as " + ele.RefObject + "_" + ele.Code + ",";

								if(ele.FilterValue != "" && ele.FilterValue != null)
									sWhere = sWhere + " and " + ele.RefObject + "_" + ele.Code +".opcode in (N'" + EscapeSql(ele.FilterValue).Replace(";","',N'") + "') ";

								sWhere = sWhere + " and hr_v_inventory_cinvcode.cinvcode = " + ele.RefObject + "_" + ele.Code + ".cinvcode";
							}
							else
							{
								string sIDField = "";
								string sCodeField = "";

								// Fills sIDField and sCodeField with the key and display columns
								// of the reference object.
								GetRefObjectKeyCode(ele.RefObject,ref sIDField,ref sCodeField);

                                sql = sql + ele.RefObject + "_" + ele.Code + "." + sIDField + " as " + ele.Code + "_code,";
								sql = sql + " isnull(" + ele.RefObject + "_" + ele.Code + "." + sCodeField + ",'') as " + ele.Code + ",";

                                sViewTable = sViewTable + ele.RefObject.ToLower() + " as " + ele.RefObject + "_" + ele.Code + ",";

								if(ele.FilterValue != "" && ele.FilterValue != null)
									sWhere = sWhere + " and " + ele.RefObject + "_" + ele.Code +"." + sIDField + " in (N'" + EscapeSql(ele.FilterValue).Replace(";","',N'") + "') ";

								// Rows from the inventory view are limited to bpiece = 1.
								if(ele.RefObject.ToLower() == "hr_v_inventory")
									sWhere = sWhere + " and " + ele.RefObject + "_" + ele.Code + ".bpiece = 1 ";
							}
						}
						else
						{
							// A View field with no reference object is emitted as a text literal.
							sql = sql + "'" + EscapeSql(ele.FilterValue) +"' as " + ele.Code + ",";
						}
						break;
					}
				}
			}

			// Both the select list and the FROM list end with a comma, so the last character of
			// each is cut before the where clause is appended.
			if (sViewTable.Length > 6)
				sql = sql.Substring(0, sql.Length - 1) + sViewTable.Substring(0, sViewTable.Length - 1) + sWhere;
			else
				sql = sql.Substring(0, sql.Length - 1);
			
			try
			{
				cmd.CommandText = sql;
				// FillPRTableData maps the reader's columns onto the fields in eles.
				SqlDataReader dataReader = MngDataAccess.ExecuteReaderByDotNetAdo(cmd);
				td = FillPRTableData(dataReader,eles);
				r.Success = true;
				return r;
			}
			catch(SqlException e)
			{
				// The error text carries the full SQL and the server message; only SqlException is
				// caught, so other exceptions reach the caller.
				r.ExceptionMsg =  "执行sql语句：" + sql + "时出错,错误信息：" + e.Message;
				r.Success = false;
				return r;
			}
		}

		/// <summary>
		/// Copies the keys in td into a temporary table, turns the formula into a field expression
		/// and FROM clause, and runs one UPDATE joined on the key; because the join is a left join,
		/// a target row with no computed match is set to null.
		/// </summary>
		public EVVOLIN.HR.PR.Model.Result UpdateByFormula(EVVOLIN.HR.PR.Model.PRField fld,string sFormula,EVVOLIN.HR.PR.Model.PRTableData td)
		{
			DAHRQuery da = new DAHRQuery();
			EVVOLIN.HR.PR.Model.Result r = new EVVOLIN.HR.PR.Model.Result();
			string strTmpTable = "";

			try
			{

				//构造关键字集合
				CreateTmpByTableData(td,out strTmpTable);

				// Restricts the update to keys staged from td.
				string sWhere = " " + _PRTableCode + "." + _keyCode + " in (select " + _keyCode + " from " + strTmpTable + ")";


				//具体更新数据
				HRQuery.clsInterpreter itp = da.GetFormula(_PRTableCode,fld.DataType,sFormula, "11W04");

				string strExecute = "";
				strExecute = "update "+ _PRTableCode +" set "+ fld.Code +" = valuetable.vCalculate ";
				strExecute = strExecute  + "from " + _PRTableCode + " left join (select " + _PRTableCode + "." + _keyCode + "," + itp.strField +  " as vCalculate " + itp.strFrom + ") as valuetable ";
				strExecute = strExecute  + "on " + _PRTableCode + "." + _keyCode +" = valuetable." + _keyCode + " ";
				strExecute = strExecute  + "where " + sWhere ;

				MngDataAccess.ExecuteByVBADO(strExecute);

				// On failure the catch block drops the temporary table whenever a name was
				// assigned, so it is dropped on both paths.
				DropTmpByTableData(strTmpTable);

				r.Success = true;

			}
			catch(System.Exception e)
			{
				r.Success = false;
				r.ExceptionMsg = e.Message;
				// ErrMsg holds localized text loaded by id, while ExceptionMsg keeps the raw
				// message.
				r.ErrMsg = MngMultiLan.LoadID("EVVOLIN.HR.WA.DAL.daprdetail.00057");
				if (strTmpTable != "")
					DropTmpByTableData(strTmpTable);
			}
			return r;
		}
    }
}

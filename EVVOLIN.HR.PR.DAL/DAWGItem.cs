/*
 * Reads and saves payroll element rows of types 6 and 7 in WA_PRElement, turning each row into a
 * WGItem. Saving runs inside one transaction on MngDataAccess.U8Cnn. For each item, an insert,
 * update or delete statement is appended to the inherited _strSaveSql and SaveExecute(false) is
 * called. For assign items or variables, the matching column is then added, changed or dropped
 * through _hrXTGL. After the last item, SaveExecute(true) decides between commit and rollback.
 */
using System;
using ADODB;
using EVVOLIN.HR.PR.Model;

namespace EVVOLIN.HR.PR.DAL
{
	/// <summary>
	/// Summary description for DAWGItem.
	/// </summary>
	[System.Runtime.InteropServices.ClassInterface(
		System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	public class DAWGItem:DAPRFieldBaseClass
	{
		public DAWGItem()
		{

		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside the quoted SQL literals built
		/// below; for example O'Neil becomes O''Neil. A null value stays null.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		#region 查询

		public override Result GetPRField(out PRFields fields)
		{
			
			// The default adds no filter and only sorts by display order.
			return GetPRField(" order by iDisPlayOrder ",out fields);
		}

		public override Result GetPRField(string sqlWhere,out PRFields fields)
		{
			string sqlText;
			Result rs = new Result();

			sqlText = "select cEleItemCode,cEleItemName,iDataType,iDataLength,iDataDec,iEleType,";
			// sqlWhere is appended directly after the type filter, so it must begin with "and" or
			// "order by". When the columns are null, cmemo becomes '' and cPrecision becomes 1.
			sqlText = sqlText + "cRefObject,bIsSys,iDisplayOrder,isnull(cmemo,'') as cmemo,isnull(cPrecision,1) as cPrecision from WA_PRElement where iEleType in(6,7) "+sqlWhere;

			try
			{
				Recordset rd = MngDataAccess.ExecuteReader(sqlText);
				fields = FillFieldHashTable(rd);
				rs.Success = true;
				
				return rs;
			}
			catch(Exception exp)
			{
				fields = null;
				// On failure fields is set to null and the message carries the full SQL text, so
				// callers must check Success before using fields.
				rs.ExceptionMsg = "执行sql语句："+sqlText+"时出错,错误信息：" + exp.Message;
				rs.Success = false;
				return rs;
			}

		}

		protected override PRFields FillFieldHashTable(Recordset rd)
		{
			try
			{
				PRFields items = new PRFields();
				// The recordset has at least one row only when both EOF and BOF are false. An
				// empty recordset yields an empty PRFields and is still closed.
				if(rd.EOF == false && rd.BOF == false)
				{
					rd.MoveFirst();
					while(rd.EOF == false)
					{ 
						WGItem wgItem = new WGItem();
						// Codes are kept lowercase in the collection, whatever their case in the
						// table.
						wgItem.Code = rd.Fields["cEleItemCode"].Value.ToString().ToLower();
						wgItem.Name = rd.Fields["cEleItemName"].Value.ToString();
						// Int16.Parse throws on empty or out-of-range text. The exception reaches
						// GetPRField, which reports it as a failed Result.
						wgItem.DataType = Int16.Parse(rd.Fields["iDataType"].Value.ToString());
						wgItem.DataLength = Int16.Parse(rd.Fields["iDataLength"].Value.ToString());
						wgItem.DataDec = Int16.Parse(rd.Fields["iDataDec"].Value.ToString());
						wgItem.EleType =  Int16.Parse(rd.Fields["iEleType"].Value.ToString());
						wgItem.RefObject = rd.Fields["cRefObject"].Value.ToString();
						wgItem.Memo = rd.Fields["cmemo"].Value.ToString();
						wgItem.Precision = rd.Fields["cprecision"].Value.ToString();
						
						// The bit column's ToString gives "True" or "False"; any other text maps
						// to 0.
						if(rd.Fields["bIsSys"].Value.ToString() == "True")
						{
							wgItem.IsSys = 1;
						}
						else
						{
							wgItem.IsSys = 0;
						}
					
						wgItem.DisplayOrder = Int32.Parse(rd.Fields["iDisplayOrder"].Value.ToString());
						// Every loaded item is marked as used, with AssID -1.
						wgItem.IsUsed = 1;
						wgItem.AssID = -1;
						items.Add(wgItem);

						rd.MoveNext();
					}
				}
				rd.Close();
				return items;
			}
			catch(Exception exp)
			{
				throw exp;
			}
		}

		#endregion

		#region 保存

		public override Result SavePRField(PRFields items)
		{
			Result rs = new Result();
		
			try 
			{
				// The transaction opens before any item is handled. If it cannot start, the method
				// returns without touching the items.
				MngDataAccess.U8Cnn.BeginTrans();
			}
			catch (Exception e)
			{
				rs.Success = false;
				rs.ExceptionMsg = "启动事务时出错 SavePRElement，" + e.Message;
				return rs;
			}

			foreach(WGItem itm in items)
			{
				switch(itm.Operate)
				{
					case OperateType.Add:
						rs = SaveAddItem(itm);
						if(rs.Success)
						{
							// AssignItem adds the column to _tableWGAssignResult and then, only if
							// that succeeded, to _tableAmount. AssignVari adds it only to
							// _tableWGAssignProcess. Other element types change no table.
							switch(itm.EleType)
							{
								case (int)ElementType.AssignItem:
									rs = base._hrXTGL.AddField(itm,_tableWGAssignResult);
									if(rs.Success) rs = base._hrXTGL.AddField(itm,_tableAmount);
									break;
								case (int)ElementType.AssignVari:
									rs = base._hrXTGL.AddField(itm,_tableWGAssignProcess);
									break;
							}
							InitFieldColWidth(itm);
						}
						break;

					case OperateType.Modify:
						rs = SaveModifyItem(itm);
						if(rs.Success)
						{
							switch(itm.EleType)
							{
								case (int)ElementType.AssignItem:
									rs = base._hrXTGL.ModifyField(itm,_tableWGAssignResult);
									if (rs.Success) rs = base._hrXTGL.ModifyField(itm,_tableAmount);
									break;
								case (int)ElementType.AssignVari:
									rs = base._hrXTGL.ModifyField(itm,_tableWGAssignProcess);
									break;
							}
							InitFieldColWidth(itm);
						}
						break;

					case OperateType.Del:
						rs = SaveDelItem(itm);
						if(rs.Success)
						{
							switch(itm.EleType)
							{
								case (int)ElementType.AssignItem:
									rs = base._hrXTGL.DeleteField(itm,_tableWGAssignResult);
									if (rs.Success) rs = base._hrXTGL.DeleteField(itm,_tableAmount);
									break;
								case (int)ElementType.AssignVari:
									rs = base._hrXTGL.DeleteField(itm,_tableWGAssignProcess);
									break;
							}
						}
						break;

					// Items with no add, modify or delete operation count as successful.
					default:
						rs.Success = true;
						break;
				}

				// The first failing item rolls back the whole transaction and stops the loop, so
				// later items are not processed.
				if(rs.Success == false)
				{
					MngDataAccess.U8Cnn.RollbackTrans();
					return rs;
				}
			}

			// SaveExecute(true) runs once after all items, and its result alone decides between
			// commit and rollback.
			rs = SaveExecute(true);

			if(rs.Success == false)
			{
				MngDataAccess.U8Cnn.RollbackTrans();
			}
			else
			{
				MngDataAccess.U8Cnn.CommitTrans();
			}

			return rs;
		}

		private Result SaveAddItem(WGItem wgitem)
		{
			// New rows always get an empty cmanufacture, bissys 0 and bisused 1.
			_strSaveSql = _strSaveSql + " insert into  wa_prelement(celeitemcode,celeitemname,idatatype,idatalength,";
			_strSaveSql = _strSaveSql + "idatadec,ieletype,crefobject,cmanufacture,bissys,bisused,idisplayorder,cmemo,cPrecision) ";
			_strSaveSql = _strSaveSql + "values('" + EscapeSql(wgitem.Code) + "',N'" + EscapeSql(wgitem.Name) + "'," + wgitem.DataType.ToString() + ",";
			_strSaveSql = _strSaveSql + wgitem.DataLength.ToString()  +"," + wgitem.DataDec.ToString()  +","+ wgitem.EleType.ToString();
			_strSaveSql = _strSaveSql + ",'" + EscapeSql(wgitem.RefObject) + "',N'',0,1," + wgitem.DisplayOrder.ToString() + ",N'" + EscapeSql(wgitem.Memo) + "',N'"+EscapeSql(wgitem.Precision)+"' );\n\r";

			return SaveExecute(false);
		}

		private Result SaveDelItem(WGItem wgitem)
		{
			_strSaveSql = _strSaveSql + " Delete wa_prelement ";
			// The bissys = 0 condition leaves system rows in place, but the column-setting deletes
			// below are still appended for them.
			_strSaveSql = _strSaveSql + "where celeitemcode = '" + EscapeSql(wgitem.Code) + "' and bissys = 0; \n\r";
	
			if(wgitem.EleType == (int)ElementType.AssignItem) _strSaveSql = _strSaveSql + " delete aa_columnset_base where ckey = 'wa_prassignresult' and cfld = '" + EscapeSql(wgitem.Code) + "' ;";
			else if (wgitem.EleType == (int)ElementType.AssignVari) _strSaveSql = _strSaveSql + " delete aa_columnset_base where ckey = 'wa_prassignprocess' and cfld = '" + EscapeSql(wgitem.Code) + "' ;";
			// The amount-total column setting is removed for every element type, not only assign
			// items.
			_strSaveSql = _strSaveSql + " delete aa_columnset_base where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(wgitem.Code) + "' ;";
			
			return SaveExecute(false);
		}

		private Result SaveModifyItem(WGItem wgitem)
		{
			// The code and iDataType are not updated; the code is used only to find the row.
			_strSaveSql = _strSaveSql + " update wa_prelement set celeitemname = N'" + EscapeSql(wgitem.Name) + "',";
			_strSaveSql = _strSaveSql + "idatalength = " + wgitem.DataLength.ToString() + ",";
			_strSaveSql = _strSaveSql + "idatadec = " + wgitem.DataDec.ToString() + ",ieletype = "+wgitem.EleType.ToString() + "," ;
			_strSaveSql = _strSaveSql + "crefobject = '" + EscapeSql(wgitem.RefObject) + "',cmanufacture = N'',";
			_strSaveSql = _strSaveSql + "bisused = 1,idisplayorder = " + wgitem.DisplayOrder.ToString() + ", " ;
			_strSaveSql = _strSaveSql + "cmemo = N'" + EscapeSql(wgitem.Memo) + "', " ;
			_strSaveSql = _strSaveSql + "cPrecision = N'" + EscapeSql(wgitem.Precision) + "' ";
			_strSaveSql = _strSaveSql + "where celeitemcode = '" + EscapeSql(wgitem.Code) + "' ; \n\r";

			// Modify clears settings in aa_columnset, while delete clears aa_columnset_base.
			if(wgitem.EleType == (int)ElementType.AssignItem) _strSaveSql = _strSaveSql + " delete aa_columnset where ckey = 'wa_prassignresult' and cfld = '" + EscapeSql(wgitem.Code) + "' ;";
			else if (wgitem.EleType == (int)ElementType.AssignVari) _strSaveSql = _strSaveSql + " delete aa_columnset where ckey = 'wa_prassignprocess' and cfld = '" + EscapeSql(wgitem.Code) + "' ;";
			_strSaveSql = _strSaveSql + " delete aa_columnset where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(wgitem.Code) + "' ;";

			return SaveExecute(false);
		}
		#endregion
		/// <summary>
		/// Returns true when the code appears as citemname in wa_prassignstep. A failed query also
		/// returns true, so callers treat the item as in use.
		/// </summary>
		public bool CheckItemIsBeUsedByAssignProject(WGItem wgItem)
		{
			string strSql = " select 1 from wa_prassignstep where citemname = '"+EscapeSql(wgItem.Code)+"'";
			try
			{
				if(MngDataAccess.ExecuteReadRow(strSql) > 0) return true;
				return false;
			}
			catch (Exception)
			{
				return true;
			}
		}
	}
}

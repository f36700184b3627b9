/*
 * Serves as the abstract data-access base for payroll detail tables: it reads a table's field
 * definitions from the item dictionary, caching them per table code, builds a select with left
 * joins for reference fields, and turns the reader into PRTableData rows. Saving runs the other
 * way: each changed row appends insert, upsert or delete text to the shared _strSaveSql buffer and
 * numeric parameters to _saveCmd, and SaveExecute sends the batch when it grows large or when
 * asked. Nothing in this class assigns _PRTableCode or _keyCode, yet almost every query uses them,
 * so they must be set before use. Other helpers check month-close state, list accounting months,
 * salary categories and departments, refresh associated items, and store per-user import settings
 * XML.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using EVVOLIN.HR.PR.Model;
using EVVOLIN.HR.PR.CalcOrder;
using EVVOLIN.HR.PR.Reflection;
using EVVOLIN.HR.PR.MultiLan;
using System.Runtime.InteropServices;
namespace EVVOLIN.HR.PR.DAL
{
	/// <summary>
	/// DAPRBaseClass 的摘要说明。
	/// </summary>
	/// 
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public abstract class DAPRBaseClass
	{


		/// <summary>
		/// Table name placed into every generated statement. Its value also picks special cases:
		/// wa_prdetail and wa_prwgdetail get irecordid numbering on insert, wa_prprice skips it,
		/// and GetXmlSetType maps these three to 0, 1 and 2.
		/// </summary>
		protected string _PRTableCode;
		/// <summary>
		/// Key column name. It is read from each result row, used in the WHERE of updates and
		/// deletes, passed as the paging key, used as the default ORDER BY and used as the temp
		/// table's only column.
		/// </summary>
		protected string _keyCode;
		protected string _strSaveSql = "";
		protected SqlCommand _saveCmd = new SqlCommand(); //_strSaveSql中数值的参数
		/// <summary>
		/// Used only by RefreshAssociateItem to turn a copied reference value into its code and
		/// display text.
		/// </summary>
		protected DARef _daRef = new DARef();
		#region Internal classes

		/// <summary>
		/// Maps a table code to its PRFields, filled by LoadPRFields. Entries are only added here,
		/// so later changes to the item dictionary are not seen by this instance.
		/// </summary>
		private Hashtable _fldsCache = new Hashtable();
		/// <summary>
		/// This map and the next are filled in pairs by GetRefObjectKeyCode. For a reference table
		/// code, they hold the key column and the display column read from hr_sys_setdict.
		/// </summary>
		private Hashtable _refObjectKey = new Hashtable();
		private Hashtable _refObjectName = new Hashtable();
		
		#endregion

		public DAPRBaseClass()
		{
		}

        public string PRTableCode
        {
            get { return _PRTableCode;}
        }

        public string KeyCode
        {
            get { return _keyCode; }
        }

        /// <summary>
        /// The result is matched against wa_prqueryresult.cqueryclass in LoadPRFields. Overriding
        /// it selects which query-result settings are joined onto the field definitions.
        /// </summary>
        protected virtual string GetQueryClass()
        {
            return "";
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a '...' literal, and turns null into an
        /// empty string; for example a'b becomes a''b.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 把值作为参数加到命令中，返回在语句中引用它的参数名
        /// </summary>
        protected static string AddSqlParam(SqlCommand cmd, object value)
        {
            // The name comes from the current parameter count, so names stay unique within one
            // command: the first call yields @p0, the next @p1, and so on.
            string name = "@p" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(name, value);
            return name;
        }

        /// <summary>
        /// 检验当前月的薪资方案是否已经月结,若上月未月结,则提示信息,并返回
        /// </summary>
        public Result CheckWALastMonthIsOff(Month m, string cGZGradeNum)
        {
            // Succeeds only when the previous month is already closed. It fails with a message
            // when that month is still open, or when the login year differs from m.AccYear. An
            // error inside the close check itself is passed through unchanged.
            Result r = new Result();
            Month mLast = new Month();
            ReflectionBinding rb = new ReflectionBinding("U8login.clsLogin", false);
            rb.ClassValue = MngDataAccess.U8Login;
            mLast.AccYear = m.AccYear;
            // The previous month is the month number minus one within the same year, with no zero
            // padding. For example, "05" gives "4", and "01" gives "0" with the year unchanged.
            mLast.AccMonth = Convert.ToString(Convert.ToInt16(m.AccMonth) - 1);
            // The login object's current year is read through reflection and compared as text with
            // m.AccYear, before any database work is done.
            if (Convert.ToString(rb.GetProperty("ciyear", null)) != m.AccYear)
            {
                r.Success = false;
                r.ErrMsg = MultiLan.MngMultiLan.LoadID("U8.HR.WA.DAL.daprbaseclass.00054");

                return r;
            }

            //检验上月月结状态
            r = CheckWAAccMonthIsOff(mLast, cGZGradeNum);
            // A failure that carries ExceptionMsg comes from the check erroring, not from a closed
            // month. It is returned as is, so an error is not mistaken for a closed month.
            if (!r.Success && r.ExceptionMsg != "") //检查本身出错，不当作已月结
                return r;
            // CheckWAAccMonthIsOff reports "closed" as a failure. The meaning is therefore
            // inverted here: closed last month becomes success, and open last month becomes a
            // failure with message 00055.
            if (!r.Success)
            {
                r.Success = true;
                r.ErrMsg = "";
            }
            else
            {
                r.Success = false;
                r.ErrMsg = MultiLan.MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprbaseclass.00055"
                    , new string[] { mLast.AccMonth });
            }

            return r;
        }

		#region 工资明细表操作

		/// <summary>
		/// 帐套月结状态
		/// </summary>
		public Result CheckWAAccMonthIsOff(Month m, string cGZGradeNum)
		{
			// A failure with ErrMsg set means the month is closed. That is the case when
			// wa_account.iLastMonth for the category in that year is at least m.AccMonth. For
			// example, iLastMonth 3 makes month "03" closed and month "04" open. When there is no
			// account row for that category and year, the month counts as open.
			Result r = new Result();
			
			string strSql = "";
			string cGZGradeName = "";
			string curMonth = "";
			//帐套
			strSql = "select iLastMonth,cgzgradename from wa_account where cgzgradenum = '" + EscapeSql(cGZGradeNum) + "' and ilastyear = " + m.AccYear;
            try
            {
                ADODB.Recordset rs = MngDataAccess.ExecuteReader(strSql);
                if (!rs.EOF &&!rs.BOF)
                {
                    rs.MoveFirst();
                    curMonth = rs.Fields[0].Value.ToString();
                    cGZGradeName = rs.Fields[1].Value.ToString();
                }
                else
                {
                    r.Success = true;
                    return r;
                }

                // Both sides are compared as numbers, so "03" and "3" count as equal.
                if (Convert.ToInt16(curMonth) >= Convert.ToInt16(m.AccMonth))
                {
                    r.ErrMsg = cGZGradeName +
                        "(" + cGZGradeNum + ")" + MultiLan.MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprbaseclass.00017"
                        , new string[] { cGZGradeNum });
                    r.Success = false;
                }
                else
                    r.Success = true;
            }
            catch (Exception e)
            {
                // The SQL text is kept in ExceptionMsg and ErrMsg is left empty. Callers such as
                // CheckWALastMonthIsOff tell an error apart from a closed month this way.
                r.ExceptionMsg = "CheckWAAccMonthIsOff " + e.Message + " 脚本：" + strSql;
                r.ErrMsg = "";
                r.Success = false;
            }
            return r;
		}

        /// <summary>
        /// 执行GetRefObjectKeyCode
        /// </summary>
        public void GetRefObjectKeyCode(string refObject, ref string strCode, ref string strName)
        {
            // Leaves strCode and strName untouched when refObject is empty, or when hr_sys_setdict
            // has no row for it. A miss is not cached, so the next call queries again. Hits are
            // served from the two maps.
            string strSql = "";
            if (refObject.Length > 0)
            {
                // Only the key map is tested, which is enough because both maps are always filled
                // together.
                if (_refObjectKey[refObject] == null)
                {
                    try
                    {
                        strSql = "select vMainKey,vDisplayItem from hr_sys_setdict where ctablecode ='" + EscapeSql(refObject) + "'";
                        ADODB.Recordset rs = MngDataAccess.ExecuteReader(strSql);
                        if (!rs.BOF && !rs.EOF)
                        {
                            rs.MoveFirst();
                            strCode = rs.Fields["vmainkey"].Value.ToString();
                            strName = rs.Fields["vDisplayItem"].Value.ToString();
                            _refObjectKey.Add(refObject, strCode);
                            _refObjectName.Add(refObject, strName);
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                else
                {
                    strCode = _refObjectKey[refObject].ToString();
                    strName = _refObjectName[refObject].ToString();
                }
            }
        }

        protected string GetTmpTableName(ref string tableName, short qtyTmp)
        {
            // Appends qtyTmp random byte values, written as decimal text, to tableName. It both
            // changes the ref argument and returns it. For example, bytes 7 and 200 append "7200".
            // Each byte adds one to three digits, so the name length varies.
            Random rnd = new Random();
            byte[] b = new byte[qtyTmp];
            rnd.NextBytes(b);
            for (int i = 0; i < qtyTmp; i++)
            {
                tableName += b[i].ToString();
            }
            return tableName;
        }
		#endregion

		#region 帐套/部门/核算月份/人员类型

		/// <summary>
		/// 取得从上个月月结至当前年、月的月份数据集
		/// 取得核算月份的过程中，上个月月结的所属年月处理，取得核算月份集合数据！
		/// </summary>
		public PRTableData GetAccMonth(string cGZGradeNum)
		{
			// Reads the WA subsystem start date for the current account (the iyear 9999 row). It
			// then lists the login year's periods whose end is on or after that date and on or
			// after the category's dstart_time, in iid order. January and February of the next
			// year are always added at the end.
			string mySql = "";
			string endDate = "";
			ReflectionBinding rb = new ReflectionBinding("U8login.clsLogin", false);
			rb.ClassValue = MngDataAccess.U8Login;			
			PRTableData pm = new PRTableData();
			try
			{
                //1、取得月结的最小日期。20050914。补上核算日子查询时，要和上个月月结月份关联去除的功能
                mySql = " select convert(nvarchar(10),dsuboridate,21) from ufsystem..ua_account_sub where cacc_id='" +
                    Convert.ToString(rb.GetProperty("cAcc_Id", null)) + "' and csub_id = 'WA' and iyear = '9999'";

                // Style 21 cut to 10 characters gives yyyy-mm-dd. The period end, formatted with
                // style 120, starts with the same pattern, so the text comparison below orders the
                // two correctly.
                endDate = MngDataAccess.ExecuteScalarByDotNetAdo(mySql).ToString();

                mySql = "Select * from ufsystem..ua_period where Convert(nvarchar(19),dEnd,120)>= '" +
                    endDate + "' and iyear = " + Convert.ToString(rb.GetProperty("cIYear", null)) +
                    " and cacc_id = '" + Convert.ToString(rb.GetProperty("cAcc_Id", null)) + "'" +
                    " and Convert(nvarchar(19),dEnd,120)>= (select dstart_time from wa_account where cgzgradenum = '" + EscapeSql(cGZGradeNum) + "' )" +
                    " order by iid";
				ADODB.Recordset rs = MngDataAccess.ExecuteReader(mySql);
				Month m;
				if(!rs.EOF)
				{
					rs.MoveFirst();
					while(!rs.EOF&&!rs.BOF)
					{
						m = new Month();
						m.AccYear = rs.Fields["iyear"].Value.ToString();
						m.AccMonth = rs.Fields["iid"].Value.ToString();
						// Month numbers are padded to two digits, so iid 3 is stored as "03".
						if(m.AccMonth.Length == 1)
							m.AccMonth = "0" + m.AccMonth;
						pm.Add(m);
						rs.MoveNext();
					}
				}
				
				//20060522 增加计算下个年度的1月,2月
				m = new Month();
				// The next year is the login year plus one, so login year Y always ends the list
				// with Y+1/01 and Y+1/02, whatever the period table holds.
				m.AccYear = Convert.ToString(Convert.ToInt16(Convert.ToString(rb.GetProperty("cIYear", null)))+1);//当前年度的下个年度
				m.AccMonth = "01";
				pm.Add(m);
				m = new Month();
				m.AccYear = Convert.ToString(Convert.ToInt16(Convert.ToString(rb.GetProperty("cIYear", null)))+1);//当前年度的下个年度
				m.AccMonth = "02";
				pm.Add(m);
				return pm;
			}
			catch(Exception e)
			{
				throw e;
			}
		}
		/// <summary>
		/// 取得年月对应的日期开始和结束
		/// </summary>
		public void GetAccMonthDate(string sYear,string sMonth,out string startDate,out string endDate)
		{
			// Looks up the period row for sYear and sMonth in the current account. Start and end
			// are formatted as year-month-day with no zero padding, so month 3 day 1 gives
			// "Y-3-1". When there is no row, both outputs stay empty. sYear and sMonth are placed
			// into the SQL as numbers.
			string mySql = "";
			startDate = "";
			endDate = "";
			ReflectionBinding rb = new ReflectionBinding("U8login.clsLogin", false);
			rb.ClassValue = MngDataAccess.U8Login;	
			try
			{
				mySql = "Select * from ufsystem..ua_period where iyear = " + sYear + 
					" and cacc_id = '" + Convert.ToString(rb.GetProperty("cAcc_Id", null)) + "'" +
					" and iid = " + sMonth + " ";
				ADODB.Recordset rs = MngDataAccess.ExecuteReader(mySql);
				if(!rs.EOF)
				{
					startDate =Convert.ToDateTime(rs.Fields["dbegin"].Value.ToString()).Year + "-" + 
						Convert.ToDateTime(rs.Fields["dbegin"].Value.ToString()).Month + "-" +
						Convert.ToDateTime(rs.Fields["dbegin"].Value.ToString()).Day;
					if(startDate=="")
						startDate = sYear + "01-01";

					endDate = Convert.ToDateTime(rs.Fields["dend"].Value.ToString()).Year + "-" + 
						Convert.ToDateTime(rs.Fields["dend"].Value.ToString()).Month + "-" +
						Convert.ToDateTime(rs.Fields["dend"].Value.ToString()).Day;
					if(endDate=="")
						endDate = sYear + "12-31";
				}
				rs.Close();
			}
			catch(Exception e)
			{
				throw e;
			}
		}
		/// <summary>
		/// 取得现有工资类别
		/// </summary>
		public PRTableData GetGZNum()
		{
			// Lists salary categories with bprcal = 1, leaving out codes 000 and 998, in code
			// order.
			string mySql = "";
			PRTableData pm = new PRTableData();
			mySql = "select cgzgradenum,cgzgradename from WA_Account";
			mySql += " where cgzgradenum not in('000','998') and bprcal = 1 ";//临时处理20051105
			mySql += " order by cgzgradenum";
			try
			{
				ADODB.Recordset rs = MngDataAccess.ExecuteReader(mySql);
				GZNum gzNum;
				if(!rs.EOF)
				{
					rs.MoveFirst();
					while(!rs.EOF&&!rs.BOF)
					{
						gzNum = new GZNum();
						gzNum.GZCode = rs.Fields["cgzgradenum"].Value.ToString();
						gzNum.GZName = rs.Fields["cgzgradename"].Value.ToString();
						pm.Add(gzNum);
						rs.MoveNext();
					}
				}
				return pm;
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// 取得符合条件的部门记录集
		/// </summary>
		public PRTableData GetDepartment(string sqlWhere)
		{
			// sqlWhere is appended as raw SQL after "where", and an empty string returns every
			// department. bdepend must convert through its text form to a boolean, such as True or
			// False.
			string mySql = "";
			PRTableData td = new PRTableData();
			mySql = "select cdepcode,cdepname,bdepend from department";
			if(sqlWhere.Length > 0)
				mySql = mySql + " where " + sqlWhere;
			mySql += " order by cdepcode";
			try
			{
				ADODB.Recordset rs = MngDataAccess.ExecuteReader(mySql);
				Department dep;
				if(!rs.EOF)
				{
					rs.MoveFirst();
					while(!rs.EOF&&!rs.BOF)
					{
						dep = new Department();
						dep.DepCode = rs.Fields["cdepcode"].Value.ToString();
						dep.DepName = rs.Fields["cdepname"].Value.ToString();
						dep.DepEnd = Convert.ToBoolean(rs.Fields["bdepend"].Value.ToString());
						td.Add(dep);
						rs.MoveNext();
					}
				}
				return td;
			}
			catch(Exception e)
			{
				throw e;
			}
		}
		#endregion
		#region

        /// <summary>
        /// Runs the query without any filter or order. Paging still applies when both numbers are
        /// at least 1.
        /// </summary>
        public virtual Result GetPRData(out PRTableData td, int pageSize, int pageIndex)
        {
            return GetPRData(out td, "", "", pageSize, pageIndex);
        }

        /// <summary>
        /// Loads the field list, and lets GetSelectSql build the column list and the FROM clause
        /// with joins, filling defaults for sqlWhere and sqlOrder. When pageSize or pageIndex is
        /// below 1, it runs a plain select. Otherwise it calls hr_sp_GetPageRecords. On error it
        /// returns Success false with the SQL text in ExceptionMsg, and td stays null.
        /// </summary>
        public virtual Result GetPRData(out PRTableData td, string sqlWhere, string sqlOrder, int pageSize, int pageIndex)
		{
            
            Result r = new Result();
			string strSql;
			string strField="";
			string fromStr="";
			strSql = "select ";
			td = null;
			PRFields fields = LoadPRFields(_PRTableCode);

            GetSelectSql(fields, _PRTableCode, out strField, out fromStr, ref sqlWhere, ref sqlOrder);

			System.Data.SqlClient.SqlDataReader rs;

            //若分页数小于１或页码小于1或读取全部（页码为0），不启用分页功能
            if (pageSize < 1 || pageIndex < 1)
            {
                strSql = "select " + strField + " from " + fromStr +
                    " where " + sqlWhere + " order by " + sqlOrder + " ";
            }
            else
            {
                // Every text argument has its quotes doubled because it is passed inside a '...'
                // literal. The key is passed qualified with the table name. Trailing values
                // follow: for example, pageSize 20 and pageIndex 3 send "20, 3,0".
                strSql = "exec hr_sp_GetPageRecords N'" + fromStr.Replace("'", "''") + "', '" + sqlOrder.Replace("'", "''") +
                    "', '" + strField.Replace("'", "''") + "', '" + sqlWhere.Replace("'", "''") + "', '" +
                    _PRTableCode + "." + _keyCode.Replace("'", "''") + "', " + pageSize.ToString() + ", " + pageIndex.ToString() + ",0 ";
            }
			try
			{
                // The read runs under READ UNCOMMITTED, matching the NOLOCK hints placed in the
                // FROM clause.
                rs=MngDataAccess.ExecuteReaderByDotNetAdo("SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; " + strSql);
				td = FillPRTableData(rs,fields);
				r.Success = true;
				return r;
			}
			catch(Exception e)
			{
				fields = null;
				r.ExceptionMsg = "执行sql语句：" + strSql + "时出错,错误信息：" + e.Message;
				r.Success = false;
				return r;
			}
		}
        /// <summary>
        /// 获取单据语句
        /// </summary>
        protected void GetSelectSql(PRFields fields, string tableCode, out string strField, out string fromStr,ref string sqlWhere,ref string sqlOrder)
        {
            // Builds one output column per field. Numeric fields become isnull(...,0), and plain
            // fields become isnull(...,''). A reference field also left-joins its RefObject table,
            // aliased refobject_code, and selects the display column. Ordinary reference fields
            // additionally expose the raw value as code_code. In sqlOrder, "code asc/desc" is
            // qualified with the table name so the joined tables cannot make it ambiguous.
            // sqlOrder is lowercased along the way.
            string refCode = "";
            string refName = "";
            strField = "";
            fromStr = "";
            foreach (PRFieldBaseClass f in fields)
            {
                if (f.DataType == (int)PRFieldType.Integer || f.DataType == (int)PRFieldType.UserDefNumeric)
                {
                    sqlOrder = sqlOrder.ToLower().Replace(f.Code + " desc", _PRTableCode + "." + f.Code + " desc");
                    sqlOrder = sqlOrder.ToLower().Replace(f.Code + " asc", _PRTableCode + "." + f.Code + " asc");
                    strField += " isnull(" + tableCode + "." + f.Code + ",0) as " + f.Code + ",";
                }
                else if (f.Code == "cpsn_name")
                {
                    refCode = "";
                    refName = "";
                    sqlOrder = sqlOrder.ToLower().Replace(f.Code + " desc", tableCode + "." + f.Code + " desc");
                    sqlOrder = sqlOrder.ToLower().Replace(f.Code + " asc", tableCode + "." + f.Code + " asc");
                    GetRefObjectKeyCode(f.RefObject, ref refCode, ref refName);
                    // cpsn_name gets only the display column, joined through its reference table.
                    // FillPRTableData takes the matching code from the cpsn_num column instead.
                    strField += " isnull(" + f.RefObject + "_" + f.Code + "." + refName + ",'') as " + f.Code + ",";
                    fromStr += " left join " + f.RefObject.ToLower() + " as " + f.RefObject.ToLower() + "_" + f.Code + " on " +
                        tableCode + "." + f.Code + " = cast(" + f.RefObject + "_" + f.Code + "." + refCode + " as nvarchar(40)) ";
                }
                else if (f.DataType == (int)PRFieldType.Reference) //参照型
                {
                    refCode = "";
                    refName = "";
                    GetRefObjectKeyCode(f.RefObject, ref refCode, ref refName);
                    // For a field cdept with key column cdepcode and display column cdepname, this
                    // produces "isnull(t.cdept,'') as cdept_code" and
                    // "isnull(department_cdept.cdepname,'') as cdept". The join casts the key to
                    // nvarchar(40) to match the stored text.
                    strField += " isnull(" + tableCode + "." + f.Code + ",'') as " + f.Code + "_code,";
                    // Ordering by the code column refers to the select alias. This replaces it
                    // with the underlying isnull expression, which the paging procedure can also
                    // use.
                    sqlOrder = sqlOrder.ToLower().Replace(f.Code + "_code", " isnull(" + tableCode + "." + f.Code + ",'') ");
                    strField += " isnull(" + f.RefObject + "_" + f.Code + "." + refName + ",'') as " + f.Code + ",";
                    fromStr += " left join " + f.RefObject.ToLower() + " as " + f.RefObject.ToLower() + "_" + f.Code + " on " +
                        tableCode + "." + f.Code + " = cast(" + f.RefObject + "_" + f.Code + "." + refCode + " as nvarchar(40)) ";
                }
                else
                {
                    sqlOrder = sqlOrder.ToLower().Replace(f.Code + " desc", tableCode + "." + f.Code + " desc");
                    sqlOrder = sqlOrder.ToLower().Replace(f.Code + " asc", tableCode + "." + f.Code + " asc");
                    strField += " isnull(" + tableCode + "." + f.Code + ",'') as " + f.Code + ",";
                }
            }
            // Removes the trailing comma. With an empty field list the Substring call throws.
            strField = strField.Substring(0, strField.Length - 1);
            // The base table comes first with NOLOCK, followed by the joins accumulated above.
            fromStr = tableCode + " WITH (NOLOCK) " + fromStr;
            // Defaults keep the generated statement valid: order falls back to the key column, and
            // the WHERE clause falls back to 1=1.
            if (sqlOrder.Trim().Length == 0)
                sqlOrder = tableCode + "." + _keyCode;

            if (sqlWhere.Length == 0)
                sqlWhere = " 1=1 ";
        }

        /// <summary>
        /// 获取数据数，带条件
        /// </summary>
        /// <param name="sqlWhere">查询条件</param>
        /// <returns></returns>
		public virtual int GetPRDataCount(string sqlWhere)
		{
			// Counts rows in the base table only, with no joins. sqlWhere must therefore refer
			// only to that table's own columns, and it must not be empty.
			try
			{
                return (int)MngDataAccess.ExecuteScalarByDotNetAdo("SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; "
                    + "\n"+ "\r"+"select count(0) from " + _PRTableCode + " WITH (NOLOCK) where " + sqlWhere);
			}
			catch(Exception e)
			{
				throw e;
			}

		}

		#endregion

		#region 从工资明细表保存数据
		/// <summary>
		/// Handles rows in order according to Operate, and ignores rows that were not changed. Each
		/// save method appends to the batch and may send it. The first failure is returned at once;
		/// earlier sent batches stay applied, and statements still pending remain in _strSaveSql.
		/// Whatever is left is sent at the end.
		/// </summary>
		public virtual Result SavePRData(PRTableData td)
		{
            Result r = new Result();

            foreach (PRRowData row in td) {
                switch (row.Operate) {
                    case OperateType.Add:
                        r = SaveAddData(row, td.ColFields, false);
                        break;
                    case OperateType.Modify:
                        r = SaveModifyData(row, td.ColFields);
                        break;
                    case OperateType.Del:
                        r = SaveDelData(row, td.ColFields);
                        break;
                    default:
                        r.Success = true;
                        break;
                }

                if (!r.Success) {
                    return r;
                }
            }

            r = SaveExecute(true);

			return r;
		}
		/// <summary>
		/// 只是做批量执行
		/// </summary>
		protected Result SaveExecute(bool executeAtOnce)
		{
            // Sends the batch when the text passes 50000 characters, when the parameter count
            // passes 2000, or when executeAtOnce is set, but only if the text is non-empty. For
            // example, rows adding two parameters each trigger a send after row 1001 (2002 >
            // 2000). The batch is discarded after a send whether it succeeds or fails.
            Result r = new Result();
			//SQL Server 一条命令最多2100个参数
			if((_strSaveSql.Length > 50000 || _saveCmd.Parameters.Count > 2000 || executeAtOnce)&&_strSaveSql.Length > 0)
			{
				try
				{
					_saveCmd.CommandText = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; "
                        + "\n" + "\r" + _strSaveSql;
					MngDataAccess.ExecuteByDotNetAdo(_saveCmd);
					// The reset text declares @i so that the first detail-table insert of the next
					// batch can assign it.
					_strSaveSql = "declare @i int ; set @i = 0; ";
					_saveCmd = new SqlCommand();
					r.Success = true;
					return r;
				}
				catch(Exception e)
				{
					r.ExceptionMsg = "执行sql语句：" + _strSaveSql + "时出错,错误信息：" + e.Message;
					r.Success = false;
					_strSaveSql = "declare @i int ; set @i = 0; ";
					_saveCmd = new SqlCommand();
					return r;
				}
			}
			else
			{
				r.Success = true;
				return r;
			}
		}
		protected PRTableData FillPRTableData(System.Data.SqlClient.SqlDataReader rd,PRFields fields)
		{
			// Turns each record into a PRRowData marked UnOperate. The row key has its braces
			// stripped, so GUID text "{...}" is stored bare. Values are stored under lowercased
			// field codes. The reader is closed and the shared connection is closed afterwards.
			PRTableData td = new PRTableData(_keyCode);
			PRRowData row;
			decimal newValue;
			PRValue prv;

			while(rd.Read())
			{
				row = new PRRowData();
				row.Key = rd[_keyCode].ToString().Replace("{","").Replace("}","");
				row.Operate = OperateType.UnOperate;
				foreach (PRFieldBaseClass field in fields)
				{
					if(field.DataType == (int)PRFieldType.UserDefNumeric)//数值型
					{
						// The select wraps numerics in isnull(...,0), so the text always converts.
						// Math.Round rounds half to even, and "n" adds group separators: with
						// DataDec 2, 1234.567 becomes "1,234.57" and 0.125 becomes "0.12".
						// SaveAddData strips the commas again before saving.
						newValue = System.Math.Round(Convert.ToDecimal(rd[field.Code].ToString()), field.DataDec);
						row.Add(field.Code.ToLower(),
							String.Format("{0:n" + (field.DataDec) + "}", newValue));
					}						
					else if(field.Code == "cpsn_name")//增加参照型.WA_DATA的人员姓名
					{
						prv = new PRValue();
						// The person field keeps the code from cpsn_num as Value and the joined
						// name as Display.
						prv.Value = rd["cpsn_num"].ToString();
						prv.Display = rd[field.Code].ToString();
						row.Add(field.Code.ToLower(),prv);
					}
					else if(field.DataType == (int)PRFieldType.Reference)//参照型
					{
						prv = new PRValue();
						prv.Value = rd[field.Code + "_code"].ToString();
						prv.Display = rd[field.Code].ToString();
						row.Add(field.Code.ToLower(),prv);
					}
					else if (field.DataType == (int)PRDataType.uf_auto)
					{
						row.Add(field.Code.ToLower(),rd[field.Code].ToString().Replace("{","").Replace("}",""));
					}
					else
					{
						row.Add(field.Code.ToLower(),rd[field.Code]);
					}
				}
				td.Add(row);
			}
			td.ColFields = fields;
			rd.Close();
			// The reader comes from the shared connection, which is closed here once the reader
			// has been consumed.
			if(MngDataAccess.GetCnn().State == System.Data.ConnectionState.Open)
				MngDataAccess.GetCnn().Close();
			return(td);
		}
		protected Result SaveAddData(PRRowData rd,PRFields fields, bool isModify)
		{
			string dbValue;
			// Builds one INSERT and appends it to the batch. ckey is quoted with braces removed,
			// blastflag is always 1, bisaudit becomes 1 or 0, and irecordid takes @i. Other fields
			// follow their data type. Types not listed are written as null.
			string sqlPostFix = "insert into " + _PRTableCode + " WITH (ROWLOCK) (";
			dbValue = "values( ";
			string sqlHand = "";
			if(_PRTableCode.ToLower() == "wa_prdetail" || _PRTableCode.ToLower() == "wa_prwgdetail")
			{
				if(_PRTableCode.ToLower() == "wa_prdetail")
					sqlHand = "set @i = 0; set @i = (select isnull(max(irecordid),1) from " + _PRTableCode + " WITH (NoLOCK) ) + 1; ";
				else
					sqlHand = "set @i = 0; set @i = (select isnull(max(irecordid),1) from " + _PRTableCode + " WITH (NoLOCK) ) + 1; ";
			}

			foreach (PRFieldBaseClass field in fields)
			{
				switch(field.Code.ToLower())
				{
					case "ckey":
						sqlPostFix = sqlPostFix + field.Code + ",";
						dbValue = dbValue + "'" + EscapeSql(rd[field.Code].ToString().Replace("{","").Replace("}","")) +"',";
						continue;
					case "blastflag":
						sqlPostFix = sqlPostFix + field.Code + "," ;
						dbValue = dbValue + 1 + ",";
						continue;
					case "bisaudit":
						sqlPostFix = sqlPostFix + field.Code + ",";

						if(rd[field.Code].ToString().ToLower() == "true")
						{
							dbValue = dbValue +  1 + ",";
						}
						else
						{
							dbValue = dbValue +  0 + ",";					
						}
						continue;
					case "irecordid":
						sqlPostFix = sqlPostFix + field.Code  + ",";
						dbValue = dbValue + "@i" +",";
						continue;
					default:
						break;
				}
				sqlPostFix = sqlPostFix + field.Code  + ",";
				switch(field.DataType)
				{
					case (int)PRFieldType.String:
						dbValue = dbValue + "N'" + EscapeSql(Convert.ToString(rd[field.Code])) + "'" + ",";
						break;
					case (int)PRFieldType.Reference:
						dbValue = dbValue + "N'" + EscapeSql(((PRValue)rd[field.Code]).Value.ToString().Replace("{","").Replace("}","")) +"',";
						break;
					case (int)PRFieldType.Integer:
						if(rd[field.Code].ToString() == "" || rd[field.Code].ToString().Replace(",","") == null)
							dbValue = dbValue + 0 + ",";
						else
							dbValue = dbValue + AddSqlParam(_saveCmd, rd[field.Code].ToString().Replace(",","")) +",";
						break;
					case (int)PRFieldType.UserDefNumeric:
						if(rd[field.Code].ToString() == "" || rd[field.Code].ToString().Replace(",","") == null)
							dbValue = dbValue + 0 + ",";
						else
							dbValue = dbValue + AddSqlParam(_saveCmd, rd[field.Code].ToString().Replace(",","")) +",";
						break;
					case (int)PRFieldType.Date:
						//增加日期的格式处理
						//DateTime.ToString(),当为时间格式后20051015

						try	
						{
							// Valid dates are rewritten as zero-padded yyyy-MM-dd, so month 3 day
							// 7 becomes "-03-07". Text that does not parse is stored quoted as it
							// was.
							string mon = Convert.ToDateTime(rd[field.Code].ToString()).Month.ToString();
							if(mon.Length == 1)
								mon = "0" + mon;
							string day = Convert.ToDateTime(rd[field.Code].ToString()).Day.ToString();
							if(day.Length == 1)
								day = "0" + day;
							dbValue = dbValue + "N'" + Convert.ToDateTime(rd[field.Code].ToString()).Year +"-"+ mon + "-" + day + "',";
						}
						catch
						{
                            dbValue = dbValue + "N'" + EscapeSql(rd[field.Code].ToString()) +"',";
						}

						break;
					case (int)PRFieldType.Boolean:
						if(rd[field.Code].ToString().ToLower() == "true")
							dbValue = dbValue + 1 + ",";
						else
							dbValue = dbValue + 0 + ",";
						break;
					default:
						dbValue = dbValue + "null,";
						break;
				}
			}
            sqlPostFix = sqlPostFix.Substring(0, sqlPostFix.Length - 1) + ") ";

            // wa_prprice inserts skip the @i setup, because that prefix is built only for the two
            // detail tables.
            if (_PRTableCode != "wa_prprice")
                _strSaveSql += sqlHand + sqlPostFix + dbValue.Substring(0,dbValue.Length-1) + ");\r\n ";
            else
                _strSaveSql += sqlPostFix + dbValue.Substring(0, dbValue.Length - 1) + ");\r\n ";


            // When isModify is set, the statement is embedded in SaveModifyData's else block.
            // Sending the batch here could split it from its "if exists", so the send is left to
            // the caller.
            if (!isModify) {
                return SaveExecute(false);
            }else{
                Result r = new Result();
                r.Success = true;
                return r;
            }
		}
		protected Result SaveModifyData(PRRowData rd, PRFields fields)
		{
            // Produces "if exists(key) update … else begin insert … end", so a modified row whose
            // record is gone is inserted instead. On update, the key, blastflag and irecordid are
            // left unchanged.
            _strSaveSql = _strSaveSql + "if exists (select 0 from " + _PRTableCode + " WITH (NOLOCK) where " + _keyCode + " = '" + EscapeSql(rd[_keyCode].ToString().Replace("{", "").Replace("}", "")) + "') update " + _PRTableCode + " WITH (ROWLOCK) set ";
			string mon,day;
			foreach (PRFieldBaseClass field in fields)
			{
				if(field.Code.ToLower() != _keyCode.ToLower())
				{
					switch(field.Code.ToLower())
					{
						case "blastflag":
							continue;
						case "irecordid":
							continue;
						default:
							break;
					}
					_strSaveSql = _strSaveSql + field.Code + " = ";
					switch(field.DataType)
					{
						case (int)PRFieldType.Boolean:
							if(rd[field.Code].ToString().ToLower() == "true")
								_strSaveSql = _strSaveSql + "1,";
							else
								_strSaveSql = _strSaveSql + "0,";
							break;
						case (int)PRFieldType.Reference:
							_strSaveSql = _strSaveSql + "N'" + EscapeSql(((PRValue)rd[field.Code]).Value.ToString().Replace("{","").Replace("}","")) +"',";
							break;
						case (int)PRFieldType.Integer:
							if(rd[field.Code].ToString() == "" || rd[field.Code].ToString() == null)
								_strSaveSql = _strSaveSql + "0,";
							else
								_strSaveSql = _strSaveSql + AddSqlParam(_saveCmd, rd[field.Code].ToString().Replace(",","")) + ",";
							break;
						case (int)PRFieldType.UserDefNumeric:
							if(rd[field.Code].ToString() == "" || rd[field.Code].ToString() == null)
								_strSaveSql = _strSaveSql + "0,";
							else
								_strSaveSql = _strSaveSql + AddSqlParam(_saveCmd, rd[field.Code].ToString().Replace(",","")) +",";
							break;
						case (int)PRFieldType.Date:
							//增加日期的格式处理DateTime,ToString(),当为时间格式后20051015
							try
							{
								mon = Convert.ToDateTime(rd[field.Code].ToString()).Month.ToString();
								if(mon.Length == 1)
									mon = "0" + mon;
								day = Convert.ToDateTime(rd[field.Code].ToString()).Day.ToString();
								if(day.Length == 1)
									day = "0" + day;
								// The normalized date text is written back into the caller's row.
								// The insert branch built later by SaveAddData reads that same
								// value.
								rd[field.Code] = Convert.ToDateTime(rd[field.Code].ToString()).Year + 
									"-" + mon + "-" + day;
							}
							catch
							{
								rd[field.Code] = rd[field.Code].ToString();
							}

							_strSaveSql = _strSaveSql + "N'" + EscapeSql(Convert.ToString(rd[field.Code])) +"',";
							break;
						case (int)PRFieldType.String:
							_strSaveSql = _strSaveSql + "N'" + EscapeSql(Convert.ToString(rd[field.Code])) +"',";
							break;
						default:
							_strSaveSql = _strSaveSql + "null,";
							break;
					}
				}
			}
            // Removes the trailing comma from the SET list.
            _strSaveSql = _strSaveSql.Substring(0, _strSaveSql.Length - 1) + "  ";
            _strSaveSql = _strSaveSql + " where " + _keyCode + " = '" + EscapeSql(rd[_keyCode].ToString().Replace("{", "").Replace("}", "")) + "';" + "\n" + "\r" + " ";
            _strSaveSql = _strSaveSql + " else " + "\n" + "\r" + " ";
            _strSaveSql = _strSaveSql + " begin " + "\n" + "\r" + " ";
            // Uses isModify true so the insert stays inside the begin/end block. The batch is sent
            // only after "end" has been appended.
            SaveAddData(rd, fields, true);
            _strSaveSql = _strSaveSql + " end " + "\n" + "\r" + " ";

			return SaveExecute(false);
		}
		protected Result SaveDelData(PRRowData rd,PRFields fields)
		{
			// The fields argument is not needed for a delete. Only the row's key value is used.
			_strSaveSql = _strSaveSql + GetDelSql(_PRTableCode,_keyCode,rd[_keyCode].ToString());
			return SaveExecute(false);
		}

		protected string GetDelSql(string tableCode,string keyCode,string keyValue)
		{
			string sql = "";
            // Builds a single delete by key with braces stripped and quotes doubled. For example,
            // "{A1}" becomes where key = 'A1'.
            sql = "delete " + tableCode + " WITH (ROWLOCK) ";
            sql = sql + " where " + keyCode +" = '" +
                EscapeSql(keyValue.Replace("{", "").Replace("}", "")) + "';" + "\n"+ "\r"+" ";
			return sql;
		}
		#endregion

		/// <summary>
		/// 此种做法是处理网速不好的情况，例如远程登陆的情况
		/// 若数据单量大，需要缓存一下，提升下查询速度
		/// </summary>
		protected virtual PRFields LoadPRFields(string tableCode)
        {
            try
            {
                // A cache hit returns the same PRFields instance, so changes a caller makes to it
                // are seen by later calls for that table.
                if (_fldsCache[tableCode] != null)
                    return (PRFields)_fldsCache[tableCode];
                string strSql = "select cTableCode,cItemCode,vItemName,iItemType,vReferenceObj,iItemLen,iItemDec,iShowOrder,";
                strSql += " isnull(iEletype,0) as iEleType,isnull(cManufacture,'') as cManufacture,";
                // Missing settings fall back to fixed defaults: bIsSys and bIsUsed to 1, numeric
                // options to 0, text to empty, and iassid to -1 when no associate is configured.
                strSql += " isnull(bIsSys,1) as bIsSys,isnull(bIsUsed,1) as bIsUsed,isnull(wa_prqueryresult.iCalculateOrder,0) as iCalculateOrder,";
                strSql += " isnull(wa_prqueryresult.iJoinmethod,0) as iJoinmethod,isnull(wa_prqueryresult.bRepeat,0) as bRepeat,isnull(wa_prqueryresult.iStatWay,0) as iStatWay,";
                strSql += " isnull(wa_prqueryresult.nContent,'') as nContent,isnull(wa_prqueryresult.iXmlID,0) as iXmlID,isnull(cmanufacturefld,'') as cmanufacturefld,";
                strSql += " isnull(iassid,-1) as iassid,isnull(wa_prassociate.casstable,'') as cAssTable,isnull(wa_prassociate.cassitem,'') as cAssItem,isnull(wa_prassociate.cAssSql,'') as cAssSql,isnull(wa_prassociate.cassele,'') as cAssEle from hr_sys_itemdict ";
                strSql += " left join wa_prelement on hr_sys_itemdict.citemCode = wa_prelement.celeitemcode ";
                strSql = strSql + " left join wa_prqueryresult on wa_prelement.celeitemcode = wa_prqueryresult.ckey and wa_prqueryresult.cqueryclass = '" + this.GetQueryClass() + "'";
                strSql += " left join wa_prassociate on wa_prelement.iassid = wa_prassociate.id ";
                // Only items in use with the listed item types are loaded, in display order.
                // tableCode is placed into the literal as is.
                strSql = strSql + " where ctablecode = '" + tableCode + "' and isnull(bIsUsed,1) = 1 and hr_sys_itemdict.iitemtype in(2,3,4,5,6,9,13) order by iShowOrder ";
                PRFields fields = new PRFields();
                SqlDataReader rd = MngDataAccess.ExecuteReaderByDotNetAdo(strSql);
                while (rd.Read())
                {
                    PRField field = new PRField();
                    // Codes are lowercased here. FillPRTableData and the refresh methods use them
                    // as row keys in that form.
                    field.Code = rd["cItemCode"].ToString().ToLower();
                    field.Name = rd["vItemName"].ToString();
                    field.DataType = Convert.ToInt16(rd["iItemType"].ToString());
                    field.DataLength = Convert.ToInt16(rd["iItemLen"].ToString());
                    field.DataDec = Convert.ToInt16(rd["iItemDec"].ToString());
                    field.RefObject = rd["vReferenceObj"].ToString();
                    field.DisplayOrder = Convert.ToInt16(rd["ishoworder"].ToString());
                    field.EleType = Convert.ToInt16(rd["iEleType"].ToString());
                    field.Manufacture = rd["cManufacture"].ToString();
                    if (Convert.ToBoolean(rd["bIsSys"].ToString())) field.IsSys = 1; else field.IsSys = 0;
                    if (Convert.ToBoolean(rd["bIsUsed"].ToString())) field.IsUsed = 1; else field.IsUsed = 0;
                    field.ManufactureFld = rd["cmanufacturefld"].ToString();
                    field.JoinMethod = Convert.ToInt16(rd["iJoinMethod"].ToString());
                    field.Repeat = Convert.ToBoolean(rd["bRepeat"].ToString());
                    field.StatWay = Convert.ToInt16(rd["iStatWay"].ToString());
                    field.Content = rd["ncontent"].ToString();
                    field.XmlID = Convert.ToInt32(rd["iXmlID"].ToString());
                    field.AssID = Convert.ToInt16(rd["iAssID"].ToString());
                    field.AssTable = rd["cAssTable"].ToString();
                    field.AssItem = rd["cAssItem"].ToString();
                    field.AssSql = rd["cAssSql"].ToString();
                    field.AssEle = rd["cAssEle"].ToString();
                    fields.Add(field);
                }
                rd.Close();
                if (MngDataAccess.GetCnn().State == System.Data.ConnectionState.Open)
                    MngDataAccess.GetCnn().Close();
                _fldsCache.Add(tableCode, fields);
                return fields;
            }
            catch (Exception e)
            {
                // Closes the shared connection before rethrowing, so a failed load does not leave
                // it open.
                if (MngDataAccess.GetCnn().State == System.Data.ConnectionState.Open)
                    MngDataAccess.GetCnn().Close();
                throw e;
            }
		}

		#region 操作表 和 关联项目
		public void RefreshAssociateItem(PRFields flds, ref PRRowData rd, PRField fldChg)
		{
			//增加DA的实现方法
            string tableCode = "";
            // Refreshes one row after fldChg changes. For each associate field whose AssEle names
            // fldChg, it queries AssTable by its key column for fldChg's value and copies AssItem
            // into the row. When no row matches, the field is cleared to "", an empty reference or
            // 0.
            string strSql = "";
            string refKeyCode = "";
            string refDisplayField = "";
            string strTemp = "";
            SqlDataReader rs;
            foreach (PRFieldBaseClass field in flds)
            {
                if (field.EleType == (int)ElementType.Associate && ((PRField)field).AssEle.ToLower() == fldChg.Code.ToLower())
                {
                    tableCode = field.AssTable;
                    GetRefObjectKeyCode(tableCode, ref refKeyCode, ref refDisplayField);
                    strSql = "select * from " + tableCode + " where ";
                    SqlCommand cmd = new SqlCommand();
                    if (fldChg.DataType == (int)PRFieldType.String)
                    {
                        strSql = strSql + refKeyCode + " ='" + EscapeSql(rd[fldChg.Code].ToString()) + "' ";
                    }
                    else if (fldChg.DataType == (int)PRFieldType.Integer || fldChg.DataType == (int)PRFieldType.UserDefNumeric)
                    {
                        // Numeric source values are passed as a decimal parameter rather than as
                        // text.
                        strSql = strSql + refKeyCode + " =" + AddSqlParam(cmd, Convert.ToDecimal(rd[fldChg.Code].ToString())) + " ";
                    }
                    else if (fldChg.DataType == (int)PRFieldType.Reference)
                    {
                        PRValue prv = (PRValue)rd[fldChg.Code];
                        strSql = strSql + refKeyCode + " ='" + EscapeSql(prv.Value) + "' ";
                    }
                    cmd.CommandText = strSql;
                    rs = MngDataAccess.ExecuteReaderByDotNetAdo(cmd);

                    if (rs.Read())
                    {
                        if (field.DataType == (int)PRFieldType.String)
                        {
                            rd[field.Code] = rs[((PRField)field).AssItem].ToString();
                        }
                        else if (field.DataType != (int)PRFieldType.Reference)
                        {
                            // Any type other than string or reference is stored as a decimal, so
                            // "12.50" becomes 12.50m.
                            rd[field.Code] = Convert.ToDecimal(rs[((PRField)field).AssItem].ToString());
                        }
                        else if (field.DataType == (int)PRFieldType.Reference)
                        {
                            PRValue prv = (PRValue)rd[field.Code];
                            prv.Value = rs[((PRField)field).AssItem].ToString();
                            strTemp = prv.Value;
                            // The copied value goes in through strTemp. Afterwards, the returned
                            // key becomes Value and the returned text becomes Display.
                            _daRef.CheckRefContent(field.RefObject, ref strTemp, out refKeyCode, "", false);
                            prv.Value = refKeyCode;
                            prv.Display = strTemp;
                        }
                    }
                    else
                    {
                        if (field.DataType == (int)PRFieldType.String)
                        {
                            rd[field.Code] = "";
                        }
                        else if (field.DataType == (int)PRFieldType.Reference)
                        {
                            PRValue prv = (PRValue)rd[field.Code];
                            prv.Value = "";
                            prv.Display = "";
                        }
                        else
                        {
                            rd[field.Code] = 0;
                        }
                    }
                    if (!rs.IsClosed)
                        rs.Close();
                }
            }
		}

		//规定配置工资要素的过程中，所有其他关联属性只能是与自己最近的项目属性
		public void RefreshAssociateItem(PRFields flds,ref PRTableData td,PRField fldChg)
		{ 
			//增加DA的实现方法
			string tableCode = "";
			// Applies the same lookup-and-copy as the single-row overload to every row of td. It
			// issues one query per row for each matching field. Every entry in flds must be a
			// PRField because of the cast in the inner loop.
			string strSql = "";
			string refKeyCode = "";
			string refDisplayField = "";
			string strTemp = "";
            SqlDataReader rs;
			foreach (PRRowData row in td)
			{
				foreach (PRField field in flds)
				{
					if(field.EleType == (int)ElementType.Associate && 
						field.AssEle.ToLower() == fldChg.Code.ToLower())
					{
						tableCode = field.AssTable;
						GetRefObjectKeyCode(tableCode,ref refKeyCode,ref refDisplayField);
						strSql = "select * from " + tableCode + " where ";
						SqlCommand cmd = new SqlCommand();
						if(fldChg.DataType == (int)PRFieldType.String)
						{
							strSql = strSql + refKeyCode +" ='" + EscapeSql(Convert.ToString(row[fldChg.Code])) + "' ";
						}
						else if(fldChg.DataType == (int)PRFieldType.Integer || fldChg.DataType == (int)PRFieldType.UserDefNumeric)
						{
							strSql = strSql + refKeyCode +" =" + AddSqlParam(cmd, Convert.ToDecimal(Convert.ToString(row[fldChg.Code]))) + " ";
						}
						else if(fldChg.DataType == (int)PRFieldType.Reference)
						{
							PRValue prv = (PRValue)row[fldChg.Code];
							strSql = strSql + refKeyCode +" ='" + EscapeSql(prv.Value) + "' ";
						}
						
						cmd.CommandText = strSql;
						rs = MngDataAccess.ExecuteReaderByDotNetAdo(cmd);
						if(rs.Read())
						{
							if(field.DataType == (int)PRFieldType.String)
							{
								row[field.Code] = rs[field.AssItem].ToString();
							}
							else if(field.DataType != (int)PRFieldType.Reference)
							{
								row[field.Code] = Convert.ToDecimal(rs[field.AssItem].ToString());
							}
							else if(field.DataType == (int)PRFieldType.Reference)
							{
								PRValue prv = (PRValue)row[field.Code];
								prv.Value = rs[field.AssItem].ToString();
								strTemp = prv.Value;
								_daRef.CheckRefContent(field.RefObject,ref strTemp, out refKeyCode, "", false);
								prv.Value = refKeyCode;
								prv.Display = strTemp;
							}
						}
						else
						{
							if(field.DataType == (int)PRFieldType.String)
							{
								row[field.Code] = "";
							}
							else if(field.DataType == (int)PRFieldType.Reference)
							{
								PRValue prv = (PRValue)row[field.Code];
								prv.Value = "";
								prv.Display = "";
							}
							else
							{
								row[field.Code] = 0;
							}
						}
						if(!rs.IsClosed)
							rs.Close();
					}
				}
			}
		}
		/// <summary>
		/// Treats each field in turn as the changed field, in flds order. A value filled by one
		/// pass feeds a later pass only when that field comes later in flds.
		/// </summary>
		public void RefreshAssociateItem(PRFields flds,ref PRTableData td)
		{
			//先循环列，再进行关联项，指关联数据
			foreach (PRField field in flds) 
			{
				RefreshAssociateItem(flds,ref td,field);
			}
		}
        #endregion

        #region setxml
        /// <summary>
        /// 获取是从语句还是从vba对应的类型
        /// </summary>
        /// <returns></returns>
        private int GetXmlSetType()
        {
            // wa_prdetail maps to 0, wa_prwgdetail to 1 and wa_prprice to 2. Any other table also
            // maps to 0 and shares wa_prdetail's slot.
            int type = 0;
            if (_PRTableCode.ToLower() == "wa_prdetail") type = 0;
            else if (_PRTableCode.ToLower() == "wa_prwgdetail") type = 1;
            else if (_PRTableCode.ToLower() == "wa_prprice") type = 2;

            return type;
        }

        /// <summary>
        /// 获取从从语言获取的结果
        /// </summary>
        public string GetXmlSetFromSql(string cGZGradeNum, string cUser)
        {
            // Reads the stored XML for this category, user and table type.
            return (string)MngDataAccess.ExecuteScalar("select nxml from wa_importexcelset where cgzgradenum ='"+EscapeSql(cGZGradeNum)
                +"' and cuserid = '"+EscapeSql(cUser)+"' and iprtype = "+GetXmlSetType().ToString());
        }

        /// <summary>
        /// 将xml文件保存朝数据库
        /// </summary>
        public void SetXmlSetToSql(string cGZGradeNum, string cUser, string nXml)
        {
            // Deletes and then inserts, so the new XML replaces any earlier setting for that
            // category, user and type.
            MngDataAccess.ExecuteByVBADO("delete wa_importexcelset where cgzgradenum ='" + EscapeSql(cGZGradeNum) 
                + "' and cuserid = '" + EscapeSql(cUser) + "' and iprtype = "+GetXmlSetType().ToString());

            MngDataAccess.ExecuteByVBADO("insert into wa_importexcelset(cgzgradenum,cuserid,nxml,iprtype) values('"
                + EscapeSql(cGZGradeNum) + "','" + EscapeSql(cUser) + "',N'" + nXml.Replace("'", "''") + "'," 
                + GetXmlSetType().ToString() + ")");

        }
        #endregion

        protected void CreateTmpByTableData(PRTableData td, out string tmpTableCode)
        {
            //build2009-05-18添加临时表删除机制
            //创建临时表
            tmpTableCode = "WA_PRCalculateTempKey";
            // The name is WA_PRCalculateTempKey plus ten random byte values, as produced by
            // GetTmpTableName.
            GetTmpTableName(ref tmpTableCode, 10);

            MngDataAccess.ExecuteByDotNetAdo("if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].["
                + tmpTableCode + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].["+tmpTableCode+"]");

            // The single nvarchar(36) column holds a GUID without braces.
            MngDataAccess.ExecuteByDotNetAdo("create table " + tmpTableCode + " (" + _keyCode + " nvarchar(36))");

            Result r;
            // Only unchanged or modified rows are recorded; added and deleted rows are skipped.
            // The inserts go through the shared save batch, so statements already pending in
            // _strSaveSql are sent with them. Any failure throws with ExceptionMsg.
            foreach (PRRowData row in td)
            {
                if (row.Operate == OperateType.UnOperate || row.Operate == OperateType.Modify)
                {
                    _strSaveSql = _strSaveSql + "insert into " + tmpTableCode + "(" + _keyCode +
                        ") values('" + EscapeSql(row.Key.Replace("{", "").Replace("}", "")) + "')";
                    r = SaveExecute(false);
                    if (!r.Success)
                        throw new Exception(r.ExceptionMsg);
                }
            }
            r = SaveExecute(true);
            if (!r.Success)
                throw new Exception(r.ExceptionMsg);
        }

        protected void DropTmpByTableData(string tmpTableCode)
        {
            // Drops the table only if it exists, so it can be called with a name whose table was
            // never created.
            MngDataAccess.ExecuteByDotNetAdo("if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].["
                + tmpTableCode + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableCode + "]");
        }
    }
}

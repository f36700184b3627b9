/*
 * Shared data-access helpers for piece-rate element classes: checking an element name for
 * duplicates, finding the highest existing element code, testing whether an element's column
 * already holds data, and batching write SQL. Writes build up in the protected _strSaveSql string,
 * for example through InitFieldColWidth. SaveExecute sends that batch through MngDataAccess once
 * it grows past 5000 characters or when forced, then empties it. Queries are built as text, with
 * names escaped by doubling single quotes. Results come back in a Result whose Success flag means
 * "no conflict found" for the check methods and "ran without error" for the others.
 */
using System;
using System.Data.SqlClient;
using ADODB;
using EVVOLIN.HR.PR.Model;
using EVVOLIN.HR.PR.MultiLan;

namespace EVVOLIN.HR.PR.DAL
{
    /// <summary>
    /// Abstract base for piece-rate element data access; the AutoDual attribute gives COM clients a
    /// dual interface generated from its public members.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public abstract class DAPRFieldBaseClass
    {
        /// <summary>
        ///计件要素
        /// </summary>
        protected const string _vchIDElement = "WA02";
        /// <summary>
        ///个人
        /// </summary>
        protected const string _vchIDPerson = "WA01";
        protected const string _vchIDMix = "WA03";
        protected const string _vchIDWGElement = "WA06";
        /// <summary>
        ///个人
        /// </summary>
        protected const string _vchIDWGPerson = "WA05";
        protected const string _vchIDWGMix = "WA07";


        protected const string _tablePrice = "wa_prprice";
        protected const string _tableDetail = "wa_prdetail";
        protected const string _tableAmount = "wa_pramounttotal";

        protected const string _tableWGDetail = "wa_prwgdetail";
        protected const string _tableWGAmount = "wa_prwgamount";

        protected const string _tableWGAssignResult = "wa_prassignresult";
        protected const string _tableWGAssignProcess = "wa_prassignprocess";
        /// <summary>
        /// 重新生成模板标志
        /// </summary>
        protected bool _isRebuildVoucher = false;
        /// <summary>
        /// Pending batch of SQL statements; InitFieldColWidth appends to it and SaveExecute runs
        /// and resets it.
        /// </summary>
        protected string _strSaveSql = "";
        protected DAHRXTGL _hrXTGL = new DAHRXTGL();
        public DAPRFieldBaseClass()
        {

        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. it's becomes
        /// it''s; null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 校验计件要素重名
        /// </summary>
        /// <param name="fld">计件要素</param>
        /// <returns></returns>
        public Result  CheckFieldNameIsRepeat(PRFieldBaseClass fld)
        {

            Result result = new Result();


            // The ieletype test appended below depends on the element's type: ordinary items are
            // compared with every name whose type is not 4, assignment items and variables with
            // types 1 to 5, and anything else with types 4, 6 and 7.
            string sqlSelect = "select celeitemcode from wa_prelement where celeitemname = N'" + EscapeSql(fld.Name) + "' and ieletype";
            if (fld.EleType == (int)ElementType.Item)
                sqlSelect += " <> 4 ";
            else if (fld.EleType == (int)ElementType.AssignItem || fld.EleType == (int)ElementType.AssignVari)
                sqlSelect += " in (1,2,3,4,5) ";
            else
                sqlSelect += " in (4,6,7) ";
            // Any matching row means the name is taken, which is reported as Success = false, so
            // callers must read false as "duplicate" rather than as an error.
            long iCnt = MngDataAccess.ExecuteReadRow(sqlSelect);
            if (iCnt > 0)
            {
                result.Success = false;
                
            }
            else
                result.Success = true;
            return result;

        }
        /// <summary>
        /// 取得插入计件要素时的编码
        /// </summary>
        /// <param name="sqlWhere">sql where條件</param>
        /// <returns></returns>
        public Result GetPRFieldCode(string sqlWhere, out string val)
        {
            string sqlString;
            Result result = new Result();
            // Takes the largest four-character suffix of codes that start with 'ele', skipping the
            // listed built-in codes; sqlWhere is appended after AND and must be a complete
            // condition. The maximum is a string comparison, so e.g. '0009' and '0012' give
            // '0012', which matches numeric order only while suffixes are zero-padded to four
            // characters.
            sqlString = "select max(right(celeitemcode,4)) from wa_prelement where celeitemcode not in ('cinvcode','cpoid','cProcedureID','iwpid','iPORowID','cEQCode') and celeitemcode like 'ele%' and " + sqlWhere;
            try
            {
                // Only SqlException is caught below; any other exception from this line reaches
                // the caller.
                val = MngDataAccess.ExecuteScalar(sqlString).ToString();
                result.Success = true;
                return result;
            }
            catch (System.Data.SqlClient.SqlException e)
            {

                // The out value must be assigned on every path, so the failure path sets it to an
                // empty string.
                val = "";
                result.ExceptionMsg = "执行sql语句：" + sqlString + "时出错,错误信息：" + e.Message;
                result.Success = false;
                return result;
            }
        }
        public virtual Result GetPRField(out PRFields fields)
        {
            fields = null;
            
            return null;
        }
        public virtual Result GetPRField(string sqlWhere,out PRFields fields)
        {
            fields = null;
            
            return null;
        }
        public virtual Result SavePRField(PRFields pRElements)
        {

            return null;
        }

        /// <summary>
        /// Runs the batch only when it is non-empty and either longer than 5000 characters or
        /// executeAtOnce is true; otherwise it reports success without touching the database. For
        /// example, a 3000-character batch stays pending when executeAtOnce is false and runs when
        /// it is true.
        /// </summary>
        protected Result SaveExecute(bool executeAtOnce)
        {
            Result result = new Result();
            if ((_strSaveSql.Length > 5000 || executeAtOnce) && _strSaveSql.Length > 0)
            {
                try
                {
                    MngDataAccess.ExecuteByVBADO(_strSaveSql);
                    _strSaveSql = "";
                    result.Success = true;
                    return result;
                }
                catch (System.Exception ex)
                {
                    result.Success = false;
                    // The message is built before the batch is cleared so it still contains the
                    // failed SQL. Clearing it afterwards stops those statements from being sent
                    // again on the next call.
                    result.ExceptionMsg = "执行sql语句：" + _strSaveSql + "时出错,错误信息：" + ex.Message;
                    _strSaveSql = "";
                    return result;
                }
            }
            else
            {
                result.Success = true;
                return result;
            }


        }

        /// <summary>
        /// 判断项目是否在明细表使用
        /// </summary>
        /// <param name="fld"></param>
        /// <returns></returns>
        public virtual Result FieldUsedInDetail(PRFieldBaseClass fld)
        {
            // Success = true means the element's column is empty in every table that holds it;
            // false means some row has data or the query failed.
            Result result = new Result();

            string sql = "";
            // Ordinary elements are columns in both detail tables, so the UNION checks both.
            // Assignment items are checked in the assign result table and assignment variables in
            // the assign process table.
            if (fld.EleType != (int)ElementType.AssignItem && fld.EleType != (int)ElementType.AssignVari)
            {
                switch (fld.DataType)
                {
                    // String and reference columns count as used when not null and not empty.
                    // Other types count as used when non-zero, with null treated as 0.
                    case (int)PRFieldType.String:
                    case (int)PRFieldType.Reference:
                        sql = "select 1 from wa_prdetail where isnull(" + fld.Code + ",'') <> ''";
                        sql = sql + "union select 1 from wa_prwgdetail where isnull(" + fld.Code + ",'') <> ''";
                        break;
                    default:
                        sql = "select 1 from wa_prdetail where isnull(" + fld.Code + ",0) <> 0";
                        sql = sql + "union select 1 from wa_prwgdetail where isnull(" + fld.Code + ",0) <> 0";
                        break;
                }
            }
            else
            {
                if (fld.EleType == (int)ElementType.AssignItem)
                {

                    switch (fld.DataType)
                    {
                        // In the assignment branches only String uses the text test; Reference
                        // falls into the numeric default.
                        case (int)PRFieldType.String:
                            sql = "select 1 from wa_prassignresult where isnull(" + fld.Code + ",'') <> ''";
                            break;
                        default:
                            sql = "select 1 from wa_prassignresult where isnull(" + fld.Code + ",0) <> 0";
                            break;
                    }
                }
                else if (fld.EleType == (int)ElementType.AssignVari)
                {
                    switch (fld.DataType)
                    {
                        case (int)PRFieldType.String:
                            sql = "select 1 from wa_prassignprocess where isnull(" + fld.Code + ",'') <> ''";
                            break;
                        default:
                            sql = "select 1 from wa_prassignprocess where isnull(" + fld.Code + ",0) <> 0 ";
                            break;
                    }
                }
            }

            try
            {
                // Any returned row is enough to mark the element as in use.
                if (MngDataAccess.ExecuteReadRow(sql) > 0) result.Success = false;
                else result.Success = true;
                return result;


            }
            catch (System.Data.SqlClient.SqlException e)
            {

                result.Success = false;
                result.ExceptionMsg = "执行sql语句：" + sql + "时出错,错误信息：" + e.Message;
                return result;

            }

        }
        /// <summary>
        /// 根据行从RecordSet构建PR要素对象
        /// </summary>
        /// <param name="rd"></param>
        /// <returns></returns>
        protected virtual PRFields FillFieldHashTable(Recordset rd)
        {
            return null;
        }
        /// <summary>
        /// init field colwidth
        /// </summary>
        /// <param name="fld"></param>
        protected void InitFieldColWidth(PRFieldBaseClass fld)
        {

            // Queues column-dictionary updates instead of running them, so the caller must still
            // call SaveExecute. The offset added to DisplayOrder depends on the type: ordinary
            // items get +5000, other non-assignment elements +10, and assignment types +10 in the
            // assign tables and +6000 in the amount total. The sum is done by SQL, e.g.
            // DisplayOrder 3 becomes "3 + 5000", which is stored as 5003.
            if (fld.EleType == (int)ElementType.Item)
            {
                _strSaveSql = _strSaveSql + " update aa_columndic_base set icolpos = " + fld.DisplayOrder + " + 5000, icolwidth = 1000,bdisp = 1 where ckey in('wa_pramounttotal','wa_prdetail','wa_prprice','wa_prwgdetail','wa_prwgamount') and cfld = '" + fld.Code + "'; ";
            }
            else if (fld.EleType != (int)ElementType.AssignItem && fld.EleType != (int)ElementType.AssignVari)
            {
                _strSaveSql = _strSaveSql + " update aa_columndic_base set icolpos = " + fld.DisplayOrder + " + 10, icolwidth = 1000,bdisp = 1 where ckey in('wa_pramounttotal','wa_prdetail','wa_prprice','wa_prwgdetail','wa_prwgamount') and cfld = '" + fld.Code + "'; ";
            }
            else
            {
                _strSaveSql = _strSaveSql + " update aa_columndic_base set icolpos = " + fld.DisplayOrder + " + 10, icolwidth = 1000,bdisp = 1 where ckey in('wa_prassignprocess','wa_prassignresult') and cfld = '" + fld.Code + "'; ";
                _strSaveSql = _strSaveSql + " update aa_columndic_base set icolpos = " + fld.DisplayOrder + " + 6000, icolwidth = 1000,bdisp = 1 where ckey in('wa_pramounttotal') and cfld = '" + fld.Code + "'; ";
            }

        }


    }

}

/*
 * Reads and writes piece-rate detail rows for either individual people or work groups, choosing
 * the detail table and query class from the type given to the constructor. GetPrice matches one
 * row against the price table, and GetBatchDetailData calls it for each generated row. Calculate
 * runs each formula item as generated SQL into a uniquely named scratch table and copies the
 * results back onto unaudited detail rows, caching the generated SQL through DAHRQuery so later
 * runs can reuse it. GetDataFromManufacture stages production reports through three scratch tables
 * derived from one caller-chosen name, which DropTmpTableFromManufacture removes afterwards. Most
 * SQL is assembled as text, with quoted values passed through EscapeSql.
 */
using System;
using HRQuery;
using HRQueryDefine;
using EVVOLIN.HR.PR.Model;
using EVVOLIN.HR.PR.Reflection;
using EVVOLIN.HR.PR.CalcOrder;
using EVVOLIN.HR.PR.MultiLan;

using System.Data.SqlClient;
using System.Text.RegularExpressions;

using ADODB;

using System.Runtime.InteropServices;
using System.Data.SqlTypes;

namespace EVVOLIN.HR.PR.DAL
{
    /// <summary>
    /// AutoDual makes the runtime generate a dual COM class interface for this class, so its public
    /// members are reachable from COM clients both early- and late-bound.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DAPRDetail : DAPRBaseClass
    {
        /// <summary>
        /// Fixed at construction; it decides the table name, the query class and every
        /// individual/group branch below.
        /// </summary>
        private PRType _prDetailType;

        /// <summary>
        /// Supplies formula item definitions and reads and saves the cached calculation SQL used by
        /// Calculate.
        /// </summary>
        private DAHRQuery _daHRQuery; //操作信息元素表的DA

        /// <summary>
        /// Reads the price-rule rows that GetPrice matches against.
        /// </summary>
        private DAPRPrice _daPrice = new DAPRPrice();

        /// <summary>
        /// ORDER BY text for price lookups; empty means not loaded yet, and once GetPrice fetches
        /// it the same text is reused for the life of this instance.
        /// </summary>
        private string _getPriceOrder = string.Empty;

        public DAPRDetail(PRType prDetailType)
        {
            _prDetailType = prDetailType;
            // Every detail row is identified by this column: Calculate joins scratch results back
            // on it and GetBatchDetailData fills it with newid().
            _keyCode = "ckey";
            // Individual rows live in WA_PRDetail and group rows in WA_PRWGDetail; both branches
            // create the same kind of DAHRQuery.
            if (prDetailType == PRType.Individual)
            {
                _PRTableCode = "WA_PRDetail";
                _daHRQuery = new DAHRQuery();
            }
            else
            {
                _PRTableCode = "WA_PRWGDetail";
                _daHRQuery = new DAHRQuery();
            }
            // Seeds the inherited save script with a declared integer @i set to zero, so
            // statements appended to this script can refer to it.
            _strSaveSql = "declare @i int ; set @i = 0; ";
        }

        ///////////////////////////////////////////////public///////////////////////////////////////////////////
        public PRType PRDetailType
        {
            get { return _prDetailType; }
        }

        /// <summary>
        /// Query class name used as the key prefix for formula items, as the class under which
        /// calculation SQL is cached, and as the value GetQueryClass returns.
        /// </summary>
        public string QueryClassDetail
        {
            get {
                if (PRDetailType == PRType.Individual)
                    return QueryClass.IndividualDetail;
                else
                    return QueryClass.CollectivityDetail;
            }
        }

        /// <summary>
        /// 审核或者弃审
        /// </summary>
        /// <param name="strWhere"></param>
        public void Audit(bool isAudit, string strWhere)
        {
            // Sets bisaudit to 1 (audit) or 0 (unaudit) on every row matched by strWhere, which is
            // appended as raw SQL and so must be a non-empty condition; Calculate only writes rows
            // whose flag is 0, so audited rows keep their computed values.
            string strSql;
            if (isAudit)
                strSql = " update " + PRTableCode + " set bisaudit = 1 where " + strWhere;
            else
                strSql = " update " + PRTableCode + " set bisaudit = 0 where " + strWhere;

            try
            {
                MngDataAccess.ExecuteByDotNetAdo(strSql);
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// 获取单价
        /// </summary>
        /// <param name="rd"></param>
        /// <param name="flds"></param>
        /// <returns></returns>
        public Result GetPrice(ref PRRowData rd, PRFields flds)
        {
            // Builds a WHERE in which each Element field either matches the row's value or is
            // blank or zero in the price rule, so a rule that leaves a field empty acts as a
            // wildcard for it; the price fields of rd are then overwritten with the chosen rule's
            // prices.
            Result result = new Result();
            // Starts with an always-true clause so each condition can be appended with a leading
            // "and".
            string strWhere = " 1=1 ";
            foreach (PRField fld in flds)
            {
                // Only Element fields take part in matching; other element types, and data types
                // not listed in the switch, add no condition.
                if (fld.EleType == (int)ElementType.Element)
                {
                    switch (fld.DataType)
                    {
                        case (int)HRRptDBWrap.eumFieldDataTypes.CharType :
                            // Example: code cinvcode with row value A01 adds
                            // "(isnull(wa_prprice.cinvcode,'') = N'A01' or
                            // isnull(wa_prprice.cinvcode,'') = '')", so rules for A01 and rules
                            // with no product both match.
                            strWhere += " and (isnull(wa_prprice." + fld.Code + ",'') = N'" + EscapeSql(rd[fld.Code].ToString()) +
                                        "' or isnull(wa_prprice." + fld.Code + ",'') = '') ";
                            break;
                        case (int)HRRptDBWrap.eumFieldDataTypes.IntType:
                            // An empty row value matches only rules whose field is null or 0; a
                            // number matches rules with that value or with 0, and is written in
                            // invariant culture so the SQL always gets a dot as decimal separator,
                            // e.g. 2.5 stays 2.5 under any current culture.
                            if (rd[fld.Code].ToString() == "")
                            {
                                strWhere += " and isnull(wa_prprice." + fld.Code + ",0) = 0 ";
                            }
                            else
                            {
                                strWhere += " and (isnull(wa_prprice." + fld.Code + ",0) = " + Convert.ToDecimal(rd[fld.Code].ToString()).ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                        "  or isnull(wa_prprice." + fld.Code + ",0) = 0)  ";
                            }
                            
                            break;
                        case (int)HRRptDBWrap.eumFieldDataTypes.NumType:
                            // Same rule as the integer case: empty matches only zero rules, a
                            // value matches itself or zero.
                            if (rd[fld.Code].ToString() == "")
                            {
                                strWhere += " and isnull(wa_prprice." + fld.Code + ",0) = 0 ";
                            }
                            else
                            {
                                strWhere += " and (isnull(wa_prprice." + fld.Code + ",0) = " + Convert.ToDecimal(rd[fld.Code].ToString()).ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                        "  or isnull(wa_prprice." + fld.Code + ",0) = 0)  ";
                            }
                            
                            break;
                        case (int)HRRptDBWrap.eumFieldDataTypes.ReferenceType:
                            // Reference fields hold a PRValue; its stored key (Value), not the
                            // display text, is compared, and an empty key in the rule is the
                            // wildcard.
                            strWhere += " and (isnull(wa_prprice." + fld.Code + ",'') = '" + EscapeSql(((PRValue)rd[fld.Code]).Value.ToString()) + 
                                        "'  or isnull(wa_prprice." + fld.Code + ",'') = '') ";
                            break;
                    }
                }
            }

            PRTableData td;
            PRRowData tmpRowData;

            DAPRElement daEle = new DAPRElement();

            // Fetched only on the first call of this instance.
            if (_getPriceOrder == string.Empty)
                _getPriceOrder = daEle.GetElementStantardOrder(); //GetPRData 自己给数值、文本要素加表名，这里再加会成为 wa_prprice.wa_prprice.<编码>
            // The matching rules come back in that order and only the first row is used, so when
            // several rules match (say one naming the product and one leaving it blank) the order
            // decides which price applies.
            result = _daPrice.GetPRData(out td, strWhere, _getPriceOrder);
            // No rule matched: the message names the person number (or the group's display name)
            // and the date, every price field becomes a formatted zero such as "0.00" for two
            // decimals, and Success is false.
            if (td.Count < 1)
            {
                if (PRDetailType == PRType.Individual)
                    result.ErrMsg = MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprdetail.00019", rd["cpsn_num"].ToString(), rd["cprdate"].ToString());
                else
                    result.ErrMsg = MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprdetail.00056", ((PRValue)rd["cwgname"]).Display, rd["cprdate"].ToString());
                foreach (PRField fld in flds)
                {
                    if (fld.EleType == (int)ElementType.Price)
                    {
                        //根据不同信息项的精度来格式化数据，保留需要的小数后几位
                        rd[fld.Code] = string.Format("{0:n" + fld.DataDec + "}", 0);
                    }
                }
                result.Success = false;
                return result;
            }
            else
            {
                // The first rule in the standard order is the one applied to every price field.
                tmpRowData = (PRRowData)td[0];
                foreach (PRField fld in flds)
                {
                    if (fld.EleType == (int)ElementType.Price)
                    {
                        //根据不同信息项的精度来格式化数据，保留需要的小数后几位
                        decimal conDec = Math.Round(Convert.ToDecimal(tmpRowData[fld.Code].ToString()), fld.DataDec);//保留小数,进行四舍五入
                        // Prices go back into the row as formatted strings, not numbers; the "n"
                        // format adds the current culture's group separator, e.g. 1234.5 with
                        // DataDec 2 gives "1,234.50" where that separator is a comma.
                        rd[fld.Code] = string.Format("{0:n" + fld.DataDec + "}", conDec);
                    }
                }
                result.Success = true;
                return result;
            }
        }

        /// <summary>
        /// Recalculates exactly the rows in td: their keys go into a scratch table, the string
        /// overload runs with a key filter, and td is replaced by a fresh read of the same rows so
        /// it shows the values now stored in the database.
        /// </summary>
        public Result Calculate(PRFields flds, ref PRTableData td)
        {
            Result result;
            string tmpTableName;
            CreateTmpByTableData(td, out tmpTableName);
            string strWhere;

            // Gives e.g. "WA_PRDetail.ckey in (select ckey from <scratch table>)", qualified with
            // the detail table name because the formula's FROM clause can contain other tables.
            strWhere = " " + _PRTableCode + "." + _keyCode + " in (select " + _keyCode + " from " + tmpTableName + ")";

            result = Calculate(flds, strWhere);

            //取数据, 连人员基本信息及检查人员有没有被更新
            GetPRData(out td, strWhere, "", -1, -1);


            // Dropped only after the reread, since strWhere still refers to the scratch table.
            DropTmpByTableData(tmpTableName);

            return result;
        }

        /// <summary>
        /// For each formula Item in flds, gets the formula's SQL from the cache or by parsing the
        /// query item, runs it against the rows matching sqlWhere and writes the result column
        /// back; failures are collected in result and the loop carries on with the next item.
        /// </summary>
        public Result Calculate(PRFields flds, string sqlWhere)
        {
            Result result = new Result();
            string sql = "", tmpTableName="";

            PRCalculateCache prCalcCache;


            result.Success = true;
            foreach (PRItem prItem in flds)
            {
                // Every field gets its key as query class followed by field code before
                // GetQueryItem is asked for any of them.
                prItem.Key = QueryClassDetail + prItem.Code;
            }

            tmpTableName = "WA_PRCalculateTmp";
            // Takes a generated name based on WA_PRCalculateTmp; the literal name stays in the
            // generated SQL, cached SQL included, and is swapped for this name just before each
            // execution.
            GetTmpTableName(ref tmpTableName, 10);

            foreach (PRItem prItem in flds)
            {

                // Only Item fields are calculated; every other element type is skipped.
                if (prItem.EleType == (int)ElementType.Item)
                {
                    try
                    {
                        HRQueryDefine._clsSqlPart iSqlPart;
                        PRItem queryItem = prItem;

                        // The cache is looked up by query class and item code; null means no SQL
                        // has been stored yet for this formula.
                        _daHRQuery.GetCalSqlCache(QueryClassDetail, queryItem.Code, out prCalcCache);
                        if (prCalcCache == null)
                        {
                            // GetQueryItem supplies the formula's select, from and where parts,
                            // read from SqlPart on the next line.
                            _daHRQuery.GetQueryItem(ref queryItem);
                            iSqlPart = ((HRQueryDefine._clsSqlPart)(prItem).SqlPart);
                            // A formula with no select expression produces no SQL, no cache entry
                            // and no change to any row.
                            if (iSqlPart != null && iSqlPart.strSelect.Length > 0)
                            {

                                // Produces "select <table>.ckey, <expr> as vCalculate into
                                // WA_PRCalculateTmp from ...", and a plain text replace adds a
                                // rowlock hint wherever the detail table name appears in the FROM
                                // text.
                                sql = "select " + _PRTableCode + "." + _keyCode + "," + iSqlPart.strSelect + " as vCalculate into WA_PRCalculateTmp from " + iSqlPart.strFrom.Replace(_PRTableCode, _PRTableCode + " WITH (rowlock) ");
                                // Audited rows (bisaudit = 1) are excluded here, which is how
                                // Audit freezes their values.
                                sql += " where " + _PRTableCode + ".bisaudit = 0 ";

                                if (iSqlPart.strWhere.Length > 0)
                                    sql += " and " + iSqlPart.strWhere;

                                // The cache holds the SQL before the caller's filter is appended,
                                // so it can be reused with any sqlWhere; the GROUP BY is stored
                                // separately because it has to follow that filter.
                                prCalcCache = new PRCalculateCache();
                                prCalcCache.KeyCode = prItem.Code;
                                prCalcCache.StrSql = sql;
                                prCalcCache.QueryClass = QueryClassDetail;

                                if (sqlWhere.Length > 0)
                                    sql = sql + " and " + sqlWhere;
                                // No GROUP BY only when the item is a detail-level statistic and
                                // its lower-cased select contains none of sum(, avg(, count(, max(
                                // or min(; otherwise rows are grouped by key so an aggregate
                                // yields one value per detail row.
                                if (iSqlPart.iStatWay == HRRptDBWrap.eumRptGatherDataType.DetailItems &&
                                        System.Text.RegularExpressions.Regex.Match(iSqlPart.strSelect.ToLower(), "sum[\\(]").Length == 0 &&
                                        System.Text.RegularExpressions.Regex.Match(iSqlPart.strSelect.ToLower(), "avg[\\(]").Length == 0 &&
                                        System.Text.RegularExpressions.Regex.Match(iSqlPart.strSelect.ToLower(), "count[\\(]").Length == 0 &&
                                        System.Text.RegularExpressions.Regex.Match(iSqlPart.strSelect.ToLower(), "max[\\(]").Length == 0 &&
                                        System.Text.RegularExpressions.Regex.Match(iSqlPart.strSelect.ToLower(), "min[\\(]").Length == 0
                                    )
                                {
                                    prCalcCache.StrGroup = "";
                                }
                                else
                                {
                                    sql = sql + " group by " + _PRTableCode + "." + _keyCode;
                                    prCalcCache.StrGroup = " group by " + _PRTableCode + "." + _keyCode;

                                }

                                try
                                {
                                    // One batch under serializable isolation inside a transaction:
                                    // drop any leftover scratch table, select into it, update the
                                    // item column from vCalculate joined on key, drop it and
                                    // commit; detail rows without a result row in the scratch
                                    // table are not touched by the update and keep their old
                                    // value.
                                    string calcSql = "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE" + "\n\r" + "begin tran" + "\n\r" +
                                            "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tmpTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableName + "];" +
                                            sql.Replace("WA_PRCalculateTmp", tmpTableName) +
                                            ";update " + _PRTableCode + " WITH (ROWLOCK) set " + prItem.Code + " = " + tmpTableName + ".vCalculate from " + tmpTableName + "  where " + tmpTableName + "." + _keyCode + " = " + _PRTableCode + "." + _keyCode + ";if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tmpTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableName + "]" + "commit tran" + "\n\r"; //加上“commit tran”后才会真正改变服务器内容。

                                    MngDataAccess.ExecuteByDotNetAdo(calcSql);
                                }
                                catch (Exception err)
                                {
                                    // The scratch table is dropped again outside the batch, since
                                    // a failed batch can leave it behind.
                                    string dropSql = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tmpTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableName + "]";
                                    MngDataAccess.ExecuteByDotNetAdo(dropSql);
                                    result.ExceptionMsg += "\n\rCalculate 执行sql语句" + sql + "时出错" + err.Message;

                                    // Error number 1205 gets a fixed "a user is saving, please try
                                    // again later" message that replaces any earlier ErrMsg; any
                                    // other error appends a formula-parse message naming the item.
                                    if (err is SqlException && ((SqlException)err).Number.ToString() == "1205")
                                        result.ErrMsg = "有用户正在执行保存，请稍候再试!";
                                    else
                                        result.ErrMsg += "\n\r解析公式" + MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprdetail.00026", prItem.Name) + MngMultiLan.LoadID("U8.WA.GZSQL.jk_mdl.00826");
                                    result.Success = false;
                                }

                                // Caches only after the run succeeded; because result is shared
                                // across items, once an earlier item has failed in this call no
                                // further new formula is cached, and on success result becomes
                                // whatever the save returns.
                                if (result.Success)
                                {
                                    //中间计算过程和SQL语句保存到缓存表
                                    result = _daHRQuery.SaveCalSqlCache(prCalcCache);
                                }
                            }
                        }
                        else
                        {
                            // Cached SQL already carries the audit filter and the formula's own
                            // WHERE, so only the caller's filter and then the stored GROUP BY are
                            // added, in that order; an entry with empty SQL does nothing.
                            if (prCalcCache.StrSql != "")
                            {
                                sql = prCalcCache.StrSql;
                                if (sqlWhere.Length > 0)
                                    sql = sql + " and " + sqlWhere; 

                                sql += prCalcCache.StrGroup;
                                
                                try
                                {
                                    // Same transaction batch as for a freshly parsed formula,
                                    // built from the cached text.
                                    string calcSql = "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE" + "\n\r" + "begin tran" + "\n\r" +
                                        "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tmpTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableName + "];" +
                                        sql.Replace("WA_PRCalculateTmp", tmpTableName) +
                                        ";update " + _PRTableCode + " WITH (ROWLOCK) set " + prItem.Code + " = " + tmpTableName + ".vCalculate from " + tmpTableName + "  where " + tmpTableName + "." + _keyCode + " = " + _PRTableCode + "." + _keyCode + ";if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tmpTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableName + "]" + "commit tran" + "\n\r"; //加上“commit tran”后才会真正改变服务器内容。

                                    MngDataAccess.ExecuteByDotNetAdo(calcSql);
                                }
                                catch (Exception err)
                                {
                                    string dropSql = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tmpTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableName + "]";
                                    MngDataAccess.ExecuteByDotNetAdo(dropSql);
                                    result.ExceptionMsg += "\n\rCalculate 执行sql语句" + sql + "时出错" + err.Message;

                                    // Same deadlock-style message as above; otherwise the appended
                                    // message marks that the failing SQL came from the cache.
                                    if (err is SqlException && ((SqlException)err).Number.ToString() == "1205")
                                        result.ErrMsg = "有用户正在执行保存，请稍候再试!";
                                    else
                                        result.ErrMsg += "\n\r读缓存" + MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprdetail.00026", prItem.Name) + MngMultiLan.LoadID("U8.WA.GZSQL.jk_mdl.00826");
                                    result.Success = false;
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // Catches failures outside the execution blocks, such as the cache lookup,
                        // formula parsing or the cleanup drop; sql may still hold the previous
                        // item's text at this point because it is only reassigned when new SQL is
                        // built.
                        result.ExceptionMsg += "\n\rCalculate 执行sql语句" + sql + "时出错" + err.Message;
                        result.ErrMsg += "\n\r" + MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprdetail.00026", prItem.Name);
                        result.Success = false;
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// 取得小组部门下的所有人员
        /// </summary>
        /// <param name="cGZGradeNum"></param>
        /// <param name="cDepCode"></param>
        /// <returns></returns>
        public PRTableData GetPayDepPsn(string cGZGradeNum, string cDepCode)
        {
            // Returns persons (Individual) or work groups of the given grade and department as
            // rows of code and name, or an empty table when none match; persons must also have
            // bprcal = 1 in wa_psn, and their names come from hr_hi_person.
            PRTableData tableData = new PRTableData();
            try
            {
                if (PRDetailType == PRType.Individual)
                {
                    Recordset rs = MngDataAccess.ExecuteReader("select cpsn_num,cpsn_name from hr_hi_person where  cpsn_num in(select cpsn_num from wa_psn where cgzgradenum = '" + EscapeSql(cGZGradeNum) + "' and cdept_num = N'" + EscapeSql(cDepCode) + "' and bprcal = 1 )");
                    // On an ADO Recordset, EOF straight after opening means no rows; the loop then
                    // walks forward until EOF.
                    if (!rs.EOF)
                    {
                        rs.MoveFirst();
                        while (!rs.EOF && !rs.BOF)
                        {
                            PRRowData rowData = new PRRowData();
                            rowData.Add("cpsn_num", rs.Fields["cpsn_num"].Value.ToString());
                            rowData.Add("cpsn_name", rs.Fields["cpsn_name"].Value.ToString());
                            tableData.Add(rowData);
                            rs.MoveNext();
                        }
                    }
                    rs.Close();
                }
                else
                {
                    // Work groups are filtered on their own department column cdepcode, not
                    // through wa_psn.
                    Recordset rs = MngDataAccess.ExecuteReader("select cwgcode,cwgname from wa_prworkgroup where cgzgradenum = '" + EscapeSql(cGZGradeNum) + "' and cdepcode = N'" + EscapeSql(cDepCode) + "' ");
                    if (!rs.EOF)
                    {
                        rs.MoveFirst();
                        while (!rs.EOF && !rs.BOF)
                        {
                            PRRowData rowData = new PRRowData();
                            rowData.Add("cwgcode", rs.Fields["cwgcode"].Value.ToString());
                            rowData.Add("cwgname", rs.Fields["cwgname"].Value.ToString());
                            tableData.Add(rowData);
                            rs.MoveNext();
                        }
                    }
                    rs.Close();
                }
                return tableData;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// 从生产获取数据，以供报工
        /// </summary>
        /// <param name="flds"></param>
        /// <param name="cGZGradeNum"></param>
        /// <param name="sYear"></param>
        /// <param name="sMonth"></param>
        /// <param name="depAuth"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public Recordset GetDataFromManufacture(PRFields flds, string cGZGradeNum, string sYear, string sMonth, string depAuth,string param, string sTableName)
        {
            // Pulls production reports for the range in param into sTableName, then reshapes them
            // through sTableName+"2" and sTableName+"3" into one row per date, person, department,
            // order, order line, operation sequence, product, operation and equipment, with one
            // quantity column per Quantity field mapped to production. The returned Recordset
            // reads the third table; the three tables stay in place until
            // DropTmpTableFromManufacture removes them.
            string sql = "";
            string sql2 = "";
            string sql3 = "";
            string sql4 = "";
            Recordset rs;

            //先删除临时表，以保证临时表内根本就没有数据，防止后面用临时表处理数据的时候，发生表中数据错误的问题。

            sql = "if exists (select 1 from  sysobjects where  id = object_id('" + sTableName + "') and   type = 'U') drop table " + sTableName + " ;";
            // Removes any earlier table of that name before the fetch fills it again.
            MngDataAccess.ExecuteByDotNetAdo(sql);

            //从生产获取数据
            GetDataFromU8MCosSrv(param, sTableName);
            // Table 2 turns each source row into three rows, one each for the qualified, refused
            // and scrap quantity with its reason code, so quantities can later be summed by reason
            // code alone; e.g. 8 qualified, 1 refused and 1 scrap become three rows with Qty 8, 1
            // and 1.
            sql = "if exists (select 1 from  sysobjects where  id = object_id('" + sTableName + "2') and   type = 'U') drop table " + sTableName + "2 ;";
            // Nulls in department, product, operation and equipment become '' so the later joins
            // compare them as equal.
            sql += " select docdate,employcode,isnull(mdeptcode,'') as mdeptcode,mocode,moseq,opseq,isnull(invcode,'') as invcode,isnull(opcode,'') as opcode,isnull(cEQCode,'') as ceqcode,description,QualifiedQty as Qty,QualifiedReasonCode as ReasonCode into " + sTableName + "2 from " + sTableName + ";";

            sql += " insert into " + sTableName + "2(docdate,employcode,mdeptcode,mocode,moseq,opseq,invcode,opcode,ceqcode,description,Qty,ReasonCode) select docdate,employcode,isnull(mdeptcode,'') as mdeptcode,mocode,moseq,opseq,isnull(invcode,'') as invcode,isnull(opcode,'') as opcode,isnull(cEQCode,'') as ceqcode,description,RefusedQty,RefusedReasonCode from " + sTableName + "; ";
            sql += " insert into " + sTableName + "2(docdate,employcode,mdeptcode,mocode,moseq,opseq,invcode,opcode,ceqcode,description,Qty,ReasonCode) select docdate,employcode,isnull(mdeptcode,'') as mdeptcode,mocode,moseq,opseq,isnull(invcode,'') as invcode,isnull(opcode,'') as opcode,isnull(cEQCode,'') as ceqcode,description,ScrapQty,ScrapReasonCode from " + sTableName + "; ";

            MngDataAccess.ExecuteByDotNetAdo(sql);
  
            //此处新建一临时表，以供后面操作，最后产生的结果到最终临时表
            sql = "if exists (select 1 from  sysobjects where  id = object_id('" + sTableName + "3') and   type = 'U') drop table " + sTableName + "3 ;";
            // Table 3 starts as the distinct combinations of report keys with department, product
            // and equipment names looked up; the column list always ends with a comma, trimmed
            // once the quantity columns are in.
            sql += " select distinct " + sTableName + "2.docdate as cprdate,";
            sql += sTableName + "2.employcode as cpsn_num,wa_psn.cpsn_name as cpsn_name, isnull(" + sTableName + "2.mdeptcode,'') as cdeptcode_code,isnull(department.cdepname,'') as cdeptcode,";
            sql += sTableName + "2.mocode as cpoid," + sTableName + "2.moseq as iporowid, " + sTableName + "2.opseq as iwpid,";
            sql += sTableName + "2.invcode as cinvcode_code,inventory.cinvname as cinvcode,";
            sql += sTableName + "2.opcode as cProcedureID_code," + sTableName + "2.description as cprocedureid,";
            sql += sTableName + "2.cEQCode as ceqcode_code,eq_eqdata.ceqname as ceqcode,";

            // The final select returns '' or 0 in place of nulls for every column.
            sql2 = "select isnull(cprdate,'') as cprdate, isnull(cpsn_num,'') as cpsn_num,isnull(cpsn_name,'') as cpsn_name,isnull(cdeptcode_code,'') as cdeptcode_code,isnull(cdeptcode,'') as cdeptcode,  isnull(cpoid,'') as cpoid,isnull(iporowid,'') as iporowid,isnull(iwpid,'') as iwpid,isnull(cinvcode_code,'') as cinvcode_code,isnull(cinvcode,'') as cinvcode,isnull(cprocedureid_code,'') as cprocedureid_code,isnull(cprocedureid,'') as cprocedureid,isnull(ceqcode_code,'') as ceqcode_code,isnull(ceqcode,'') as ceqcode,";
            foreach (PRField fld in flds)
            {
                // Only Quantity fields with a reason-code list (Manufacture) or a source column
                // (ManufactureFld) get a column, created as a decimal zero for the updates below
                // to fill; the reason-code list wins when both are set.
                if (fld.EleType == (int)ElementType.Quantity && (fld.Manufacture != "" || fld.ManufactureFld != ""))
                {
                    sql = sql + "cast(0 as decimal(26,6)) as " + fld.Code + ",";
                    sql2 = sql2 + " isnull(" + fld.Code + ",0) as " + fld.Code + ",";
                    if (fld.Manufacture != "")
                    {
                        // Sums table-2 quantities whose reason code is in the field's list, where
                        // "A;B" becomes in(N'A',N'B'); the left join plus isnull sets rows without
                        // a matching group to 0.
                        sql3 = sql3 + " update " + sTableName + "3 set " + fld.Code + " = isnull(wa_prtmp2Group.qty,0) from " + sTableName + "3  left join (select docdate,employcode,mdeptcode,mocode,moseq,opseq,invcode,opcode,description,ceqcode, sum(qty) as qty from " + sTableName + "2 where ReasonCode in(N'" + EscapeSql(fld.Manufacture).Replace(";", "',N'") + "')  group by docdate,employcode,mdeptcode,mocode,moseq,opseq,invcode,opcode,description,ceqcode) as wa_prtmp2Group  on wa_prtmp2Group.docdate = " + sTableName + "3.cprdate and wa_prtmp2Group.employcode = " + sTableName + "3.cpsn_num" +
                                    "  and wa_prtmp2Group.mocode = " + sTableName + "3.cpoid and isnull(wa_prtmp2Group.mdeptcode,'') = isnull(" + sTableName + "3.cdeptcode_code,'')" +
                                    "  and wa_prtmp2Group.moseq = " + sTableName + "3.iporowid and wa_prtmp2Group.opseq = " + sTableName + "3.iwpid" +
                                    "  and wa_prtmp2Group.invcode = " + sTableName + "3.cinvcode_code and wa_prtmp2Group.opcode = " + sTableName + "3.cProcedureID_code and isnull(wa_prtmp2Group.ceqcode,'') = isnull(" + sTableName + "3.ceqcode_code,'');";
                    }
                    else
                    {
                        // Sums the named column straight from the raw fetched table, grouped by
                        // the same keys that table 3 is matched on.
                        sql3 = sql3 + " update " + sTableName + "3 set " + fld.Code + " = isnull(wa_prtmp2Group.qty,0) from " + sTableName + "3  left join (select docdate,employcode,mdeptcode,mocode,moseq,opseq,invcode,opcode,description,ceqcode, sum(" + fld.ManufactureFld + ") as qty from " + sTableName + "  group by docdate,employcode,mdeptcode,mocode,moseq,opseq,invcode,opcode,description,ceqcode) as wa_prtmp2Group  on wa_prtmp2Group.docdate = " + sTableName + "3.cprdate and wa_prtmp2Group.employcode = " + sTableName + "3.cpsn_num" +
                            "  and wa_prtmp2Group.mocode = " + sTableName + "3.cpoid and isnull(wa_prtmp2Group.mdeptcode,'') = isnull(" + sTableName + "3.cdeptcode_code,'')" +
                            "  and wa_prtmp2Group.moseq = " + sTableName + "3.iporowid and wa_prtmp2Group.opseq = " + sTableName + "3.iwpid" +
                            "  and wa_prtmp2Group.invcode = " + sTableName + "3.cinvcode_code and wa_prtmp2Group.opcode = " + sTableName + "3.cProcedureID_code and isnull(wa_prtmp2Group.ceqcode,'') = isnull(" + sTableName + "3.ceqcode_code,'');";
                    }
                }
            }
            sql = sql.Substring(0, sql.Length - 1); //去除最后一个逗号
            // The inner join to wa_psn keeps only people of the grade with bprcal = 1, and the
            // condition inventory.bPiece = 1 drops reports whose product lacks that flag,
            // including reports with no inventory match, since a WHERE on the left-joined table
            // filters those rows out.
            sql = sql + " into " + sTableName + "3 from wa_psn inner join (select distinct docdate,employcode,mdeptcode,mocode,moseq,opseq,invcode,opcode,cEQCode,description from " + sTableName + "2) as " + sTableName + "2 on wa_psn.cpsn_num = " + sTableName + "2.employcode" +
                "  left join department on " + sTableName + "2.mdeptcode = department.cdepcode" +
                "  left join inventory on inventory.cinvcode = " + sTableName + "2.invcode" +
                "  left join eq_eqdata on eq_eqdata.ceqcode = " + sTableName + "2.ceqcode" +
                "  where wa_psn.cgzgradenum = '" + EscapeSql(cGZGradeNum) + "' and bprcal = 1 and inventory.bPiece = 1; ";
            // Runs after the quantity updates, which match on the production department; a row
            // whose production department is not among the grade's departments in wa_dept then
            // takes the person's own department from wa_psn.
            sql4 = " update " + sTableName + "3 set cdeptcode_code = wa_psn.cdept_num,cdeptcode = department.cdepname from " + sTableName + "3 left join wa_psn on " + sTableName + "3.cpsn_num = wa_psn.cpsn_num left join department on department.cdepcode = wa_psn.cdept_num where wa_psn.cgzgradenum = '" + EscapeSql(cGZGradeNum) + "' and wa_psn.bprcal = 1 and " + sTableName + "3.cdeptcode_code not in(select cdept_num from wa_dept where cgzgradenum = '" + EscapeSql(cGZGradeNum) + "');";
            // depAuth is a condition fragment appended directly after "cdeptcode_code"; rows whose
            // department does not pass it are deleted.
            sql4 += " delete " + sTableName + "3 where cdeptcode_code not in(select cdeptcode_code from " + sTableName + "3 where cdeptcode_code " + depAuth + ")";
            // Drops the trailing comma left by the last quantity column.
            sql2 = sql2.Substring(0, sql2.Length - 1);
            sql2 = sql2 + " from " + sTableName + "3";
            // Order matters: create table 3, fill the quantities, then fix departments and filter.
            MngDataAccess.ExecuteByDotNetAdo(sql);
            // sql3 is empty when no field is mapped to production, so no update runs.
            if (sql3.Length > 0)
                MngDataAccess.ExecuteByDotNetAdo(sql3); //把工序相关项目放到临时表
            MngDataAccess.ExecuteByDotNetAdo(sql4);

            //开始从临时表中取数
            rs = MngDataAccess.ExecuteReader(sql2);
            // The caller gets the open Recordset over table 3.
            return rs;
        }

        /// <summary>
        /// Each drop has an existence check, so this works whether or not each stage managed to
        /// create its table.
        /// </summary>
        public void DropTmpTableFromManufacture(string sTableName)
        {
            string sql = "";
            sql = "if exists (select 1 from  sysobjects where  id = object_id('" + sTableName + "') and   type = 'U') drop table " + sTableName + " ;";
            sql += "if exists (select 1 from  sysobjects where  id = object_id('" + sTableName + "2') and   type = 'U') drop table " + sTableName + "2 ;";
            sql += "if exists (select 1 from  sysobjects where  id = object_id('" + sTableName + "3') and   type = 'U') drop table " + sTableName + "3 ;";
            MngDataAccess.ExecuteByDotNetAdo(sql);
        }

        /// <summary>
        /// 从生产接口返回数据(临时开发该函数)
        /// </summary>
        /// <param name="param">param="<Root><Naming Tag="生产订单"><Item Name="取数从" Code="StartMOCode" Type="4" Mode="" Required="True" Value="" /><Item Name="到" Code="EndMOCode" Type="4" Mode="" Required="True" Value="" />
        ///              </Naming><Naming Tag="选择日期"><Item Name="取数从" Code="StartPrDate" Type="EnDate" Mode="" Required="True" Value="" /><Item Name="到" Code="EndPrDate" Type="EnDate" Mode="" Required="True" Value="" />
        ///               </Naming></Root>"</param>
        /// <param name="sTableName">临时表名</param>
        private void GetDataFromU8MCosSrv(string param, string sTableName)
        {
            // Reads the date and production-order range from param, formats both dates as
            // year-month-day and calls GetMOMroutingStatistic on a COM class created through
            // ReflectionBinding, passing the shared connection and sTableName;
            // GetDataFromManufacture reads that table straight afterwards.
            ReflectionBinding reflectionBinding = new ReflectionBinding("UFU8MCOSSrv.clsCos", true);
            // Both dates default to today when param has no date item.
            DateTime tempStartDate = System.DateTime.Today;
            DateTime tempEndDate = System.DateTime.Today;
            string tempStartMO = "";
            string tempEndMO = "";

            string tempStartMonth;
            string tempEndMonth;
            string tempStartDay;
            string tempEndDay;

            Object[] argArray;

            //取出传进来的参数
            MSXML2.DOMDocument paramDoc = new MSXML2.DOMDocument();
            // Turns off resolving external references while the XML is loaded.
            paramDoc.resolveExternals = false;
            paramDoc.loadXML(param);

            // The root element's roottag attribute names the child node whose children are the
            // items; each item is matched on its Code attribute ignoring case, and unknown codes
            // are ignored.
            foreach (MSXML2.IXMLDOMElement item in paramDoc.documentElement.selectSingleNode(paramDoc.documentElement.getAttribute("roottag").ToString()).childNodes)
            {
                switch (item.getAttribute("Code").ToString().ToLower())
                {
                    case "startprdate":
                        // An empty start date becomes a fixed early date, opening the range; a
                        // non-empty value is parsed by Convert.ToDateTime under the current
                        // culture.
                        if (item.getAttribute("Value").ToString() == "")
                        {
                            tempStartDate = System.Convert.ToDateTime("1900-01-01");
                        }
                        else
                        {
                            tempStartDate = System.Convert.ToDateTime(item.getAttribute("Value").ToString());
                        }
                        break;
                    case "endprdate":
                        // An empty end date becomes a fixed late date, so the range is open at
                        // that end too.
                        if (item.getAttribute("Value").ToString() == "")
                        {
                            tempEndDate = System.Convert.ToDateTime("2099-12-31");
                        }
                        else
                        {
                            tempEndDate = System.Convert.ToDateTime(item.getAttribute("Value").ToString());
                        }
                        break;
                    case "startmocode":
                        // Order codes go through as given; empty strings are passed on unchanged.
                        tempStartMO = item.getAttribute("Value").ToString();
                        break;
                    case "endmocode":
                        tempEndMO = item.getAttribute("Value").ToString();
                        break;
                }
            }

            // Month and day are padded to two digits, e.g. month 3 and day 5 give "-03-05" after
            // the year.
            tempStartMonth = tempStartDate.Date.Month.ToString();
            if (tempStartMonth.Length == 1)
                tempStartMonth = "0" + tempStartMonth;

            tempEndMonth = tempEndDate.Date.Month.ToString();
            if (tempEndMonth.Length == 1)
                tempEndMonth = "0" + tempEndMonth;

            tempStartDay = tempStartDate.Date.Day.ToString();
            if (tempStartDay.Length == 1)
                tempStartDay = "0" + tempStartDay;

            tempEndDay = tempEndDate.Date.Day.ToString();
            if (tempEndDay.Length == 1)
                tempEndDay = "0" + tempEndDay;

            // Hands over the data layer's shared ADO connection so the COM method works on the
            // same database.
            Connection U8CosM_Connection = MngDataAccess.U8Cnn;
            // Argument order: connection, table name, start date, end date, an empty string, start
            // order, end order.
            argArray = new Object[] {U8CosM_Connection, sTableName, tempStartDate.Date.Year + "-" + tempStartMonth + "-" + tempStartDay, tempEndDate.Date.Year + "-" + tempEndMonth + "-" + tempEndDay, "",
            tempStartMO,tempEndMO};

            // Invoked by name with no return value; the result is the filled table.
            reflectionBinding.InvokeMethodVoid("GetMOMroutingStatistic", argArray);
        }

        /// <summary>
        /// Gives the base class the detail query class matching this instance's type.
        /// </summary>
        protected override string GetQueryClass()
        {
            return QueryClassDetail;
        }

        /// <summary>
        /// Builds new detail rows for batch entry: one per person or work group of the grade,
        /// crossed with every selected reference entry (byPrice false) or every matching price rule
        /// (byPrice true), each with a fresh key and the fields' default values, all marked as
        /// additions. Fails without reading rows when the estimated count exceeds 500.
        /// </summary>
        public Result GetBatchDetailData(PRFields eles, out PRTableData td, bool byPrice, string cGZGradeNum, string sYear, string sMonth)
        {
            Result result = new Result();
            PRField fld;
            long recordQty = 0;
            string sql;
            string strTmp = "";
            string thisTable;
            string priceWhere = "";

            string fromStr = "", keyStr = "";

            string fromSql = "";
            string wherSql = "";
            string pWhere = "";
            string inList;
            // Numeric defaults are bound as parameters on this one command; the count query and
            // the main query both run through it, so every parameter added stays on it for both.
            SqlCommand cmd = new SqlCommand();

            // td stays null when the count check or an SqlException ends the method.
            td = null;

            // newid() gives every generated row its own key.
            sql = "select newid() as " + _keyCode + ",";

            if (PRDetailType == PRType.Individual)
            {
                // FROM is a comma list, that is a cross join, kept with a trailing comma so more
                // tables can be appended; wherSql holds the join and filter conditions.
                fromSql = " from wa_psn,department,";
                wherSql = " where wa_psn.cdept_num = department.cdepcode and wa_psn.cgzgradenum='" + EscapeSql(cGZGradeNum) + "' and wa_psn.bprcal = 1 ";
                // eles has to contain cpsn_name and cdeptcode (cwgname and cdeptcode for groups),
                // since their DefaultValue is read without a null check; a semicolon-separated
                // default limits the persons or departments, e.g. "A;B" gives in (N'A',N'B').
                fld = (PRField)eles["cpsn_name"];
                sql += " wa_psn.cpsn_num as cpsn_num,";
                sql += " wa_psn.cpsn_name as cpsn_name,";
                if (fld.DefaultValue != "" && fld.DefaultValue != null)
                    wherSql = wherSql + " and wa_psn.cpsn_num in (N'" + EscapeSql(fld.DefaultValue).Replace(";", "',N'") + "') ";
                fld = (PRField)eles["cdeptcode"];
                sql += " wa_psn.cdept_num as cdeptcode_code,";
                sql += " department.cdepname as cdeptcode,";
                if (fld.DefaultValue != "" && fld.DefaultValue != null)
                {
                    wherSql = wherSql + " and wa_psn.cdept_num in (N'" + EscapeSql(fld.DefaultValue).Replace(";", "',N'") + "') ";
                }
            }
            else
            {
                fromSql = " from wa_prworkgroup,department,";
                wherSql = " where wa_prworkgroup.cdepcode = department.cdepcode and wa_prworkgroup.cgzgradenum='" + EscapeSql(cGZGradeNum) + "' ";
                fld = (PRField)eles["cwgname"];
                sql += " wa_prworkgroup.cwgcode as cwgname_code,";
                sql += " wa_prworkgroup.cwgname as cwgname,";
                if (fld.DefaultValue != "" && fld.DefaultValue != null)
                    wherSql = wherSql + " and wa_prworkgroup.cwgcode in (N'" + EscapeSql(fld.DefaultValue).Replace(";", "',N'") + "') ";
                fld = (PRField)eles["cdeptcode"];
                sql += " wa_prworkgroup.cdepcode as cdeptcode_code,";
                sql += " department.cdepname as cdeptcode,";
                if (fld.DefaultValue != "" && fld.DefaultValue != null)
                {
                    wherSql = wherSql + " and wa_prworkgroup.cdepcode in (N'" + EscapeSql(fld.DefaultValue).Replace(";", "',N'") + "') ";
                }
            }

            // recordQty starts as the number of persons or groups left after those filters; the
            // count query trims the trailing comma of the FROM list.
            recordQty = Convert.ToInt64(MngDataAccess.ExecuteScalarByDotNetAdo("select count(0) " + fromSql.Substring(0, fromSql.Length - 1) + wherSql));
            // Year and month are written into the select as literal text.
            sql = sql + " " + sYear + " as iyear,";
            sql = sql + " " + sMonth + " as imonth,";
            sql = sql + " '" + EscapeSql(cGZGradeNum) + "' as cgzgradenum,";
            fld = (PRField)eles["cprdate"];
            // The date column is added as a constant only when a default date is set.
            if (fld.DefaultValue != "" && fld.DefaultValue != null)
                sql = sql + " '" + EscapeSql(fld.DefaultValue) + "' as cprdate,";

            PRFields Flds;
            if (!byPrice)
            {
                foreach (PRField prField in eles)
                {
                    fld = prField;
                    if (fld.DefaultValue == null) fld.DefaultValue = "";
                    // A field contributes its default when it is a used Element or Quantity, or an
                    // Item with empty Content, and is marked SelByImport; other fields get
                    // placeholder columns further down.
                    if (((fld.EleType == (int)ElementType.Element || fld.EleType == (int)ElementType.Quantity) && fld.IsUsed == 1 || (fld.EleType == (int)ElementType.Item && fld.Content == "")) && fld.SelByImport)
                    {

                        switch (fld.DataType)
                        {
                            case (int)HRRptDBWrap.eumFieldDataTypes.ReferenceType:
                                // A reference field joins its reference table under the alias
                                // <RefObject>_<code>, returns code and name columns and multiplies
                                // the estimate by that table's row count; e.g. 20 persons and a
                                // reference table with 30 entries give 600, which exceeds 500 and
                                // fails.
                                if (fld.RefObject != "")
                                {
                                    //处理关联外键后参考档案内容为空这个问题，要同时更换前端的逻辑才行
                                    string refKeyCode = "";
                                    string refContentCode = "";
                                    // Gets the reference table's key and content column names.
                                    GetRefObjectKeyCode(fld.RefObject, ref refKeyCode, ref refContentCode);
                                    sql = sql + fld.RefObject + "_" + fld.Code + "." + refKeyCode + " as " + fld.Code + "_code,";
                                    sql = sql + " isnull(" + fld.RefObject + "_" + fld.Code + "." + refContentCode + ",'') as " + fld.Code + ",";

                                    fromSql = fromSql + fld.RefObject.ToLower() + " as " + fld.RefObject + "_" + fld.Code + ",";
                                    if (fld.DefaultValue != "" && fld.DefaultValue != null)
                                    {
                                        wherSql = wherSql + " and " + fld.RefObject + "_" + fld.Code + "." + refKeyCode + " in (N'" + EscapeSql(fld.DefaultValue).Replace(";", "',N'") + "') ";
                                        // With a default list, only the listed entries are counted
                                        // and joined.
                                        recordQty = recordQty * Convert.ToInt64(MngDataAccess.ExecuteScalarByDotNetAdo("select count(0) from " + fld.RefObject + " where " + refKeyCode + " in (N'" + EscapeSql(fld.DefaultValue).Replace(";", "',N'") + "')"));
                                    }
                                    else
                                    {
                                        recordQty = recordQty * Convert.ToInt64(MngDataAccess.ExecuteScalarByDotNetAdo("select count(0) from " + fld.RefObject + " "));
                                    }
                                }
                                else
                                {
                                    // A reference field without a reference table just carries its
                                    // default as a constant.
                                    sql = sql + "'" + EscapeSql(fld.DefaultValue) + "' as " + fld.Code + ",";
                                }
                                break;
                            case (int)HRRptDBWrap.eumFieldDataTypes.CharType:
                                sql = sql + "'" + EscapeSql(fld.DefaultValue) + "' as " + fld.Code + ",";
                                break;
                            case (int)HRRptDBWrap.eumFieldDataTypes.IntType:
                                if (fld.DefaultValue == "" || fld.DefaultValue == null)
                                    sql = sql + " 0 as " + fld.Code + ",";
                                else
                                {
                                    // Numeric defaults go in as command parameters rather than
                                    // text.
                                    sql = sql + AddSqlParam(cmd, fld.DefaultValue) + " as " + fld.Code + ",";
                                }
                                break;
                            case (int)HRRptDBWrap.eumFieldDataTypes.NumType:
                                if (fld.DefaultValue == "" || fld.DefaultValue == null)
                                    sql = sql + " 0 as " + fld.Code + ",";
                                else
                                {
                                    sql = sql + AddSqlParam(cmd, fld.DefaultValue) + " as " + fld.Code + ",";
                                }
                                break;
                        }
                    }
                    else
                    {
                        //2010-09-20 因为配置方案发生改变后，读取tmp数据无法判别是否被选中，因为针对没有选中的字段需要置null处理
                        if (fld.Code.ToLower() != _keyCode.ToLower() && fld.Code.ToLower() != "cwgname" && fld.Code.ToLower() != "cpsn_num" && fld.Code.ToLower() != "cpsn_name" && fld.Code.ToLower() != "cdeptcode" && fld.Code.ToLower() != "cdeptcode_code" && fld.Code.ToLower() != "iyear" && fld.Code.ToLower() != "imonth" && fld.Code.ToLower() != "cgzgradenum"
                            && fld.Code.ToLower() != "cprdate")
                        {
                            switch (fld.DataType)
                            {
                                case (int)HRRptDBWrap.eumFieldDataTypes.IntType:
                                    sql = sql + " 0 as " + fld.Code + ",";
                                    break;
                                case (int)HRRptDBWrap.eumFieldDataTypes.NumType:
                                    sql = sql + " 0 as " + fld.Code + ",";
                                    break;
                                case (int)HRRptDBWrap.eumFieldDataTypes.ReferenceType:
                                    sql = sql + "'' as " + fld.Code + "_code,";
                                    sql = sql + "'' as " + fld.Code + ",";
                                    break;
                                //增加逻辑型的处理 2012/10/01
                                case (int)HRRptDBWrap.eumFieldDataTypes.LogicalType:
                                    sql = sql + "0 as " + fld.Code + ",";
                                    break;
                                default:
                                    sql = sql + "'' as " + fld.Code + ",";
                                    break;
                            }
                        }
                    }
                }
                // Trims the trailing comma of the select and, when FROM holds tables, of the FROM
                // list before appending FROM and WHERE.
                if (!(fromSql.Length > 6))
                    sql = sql.Substring(0, sql.Length - 1);
                else
                {
                    fromSql = fromSql.Substring(0, fromSql.Length - 1);
                    sql = sql.Substring(0, sql.Length - 1) + fromSql + wherSql;
                }
            }
            else
            {
                // Price mode: the price table's own field definitions decide which fields filter
                // rules, and GetSelectSql supplies its select list, FROM text and join conditions.
                Flds = LoadPRFields("wa_prprice");
                GetSelectSql(Flds, "wa_prprice", out keyStr, out fromStr, ref priceWhere, ref strTmp);
                foreach (PRField prField in eles)
                {
                    fld = prField;

                    if (fld.DefaultValue == null) fld.DefaultValue = "";

                    // Fields that are columns of the price table only filter the rules, both in
                    // the main query and in pWhere, which counts rules; they get no column here.
                    if (Flds[fld.Code] != null)
                    {
                        if (fld.SelByImport)
                        {
                            if (fld.DataType == (int)HRRptDBWrap.eumFieldDataTypes.IntType || fld.DataType == (int)HRRptDBWrap.eumFieldDataTypes.NumType)
                            {
                                if (fld.DefaultValue != "" && fld.DefaultValue != null)
                                {
                                    //以分号或逗号分隔的多个数值，各作为一个参数
                                    inList = "";
                                    // Example: a default "1;2,3" becomes three parameters in one
                                    // IN list.
                                    foreach (string v in fld.DefaultValue.Split(';', ','))
                                        inList = inList + AddSqlParam(cmd, v) + ",";
                                    inList = inList.Substring(0, inList.Length - 1);
                                    wherSql = wherSql + " and wa_prprice." + fld.Code + " in (" + inList + ") ";
                                    pWhere = pWhere + " and wa_prprice." + fld.Code + " in(" + inList + ") ";
                                }
                            }
                            else
                            {
                                if (fld.DefaultValue != "" && fld.DefaultValue != null)
                                {
                                    // Text defaults become a quoted IN list, split on semicolons
                                    // only.
                                    wherSql = wherSql + " and wa_prprice." + fld.Code + " in (N'" + EscapeSql(fld.DefaultValue).Replace(";", "',N'") + "') ";
                                    pWhere = pWhere + " and wa_prprice." + fld.Code + " in (N'" + EscapeSql(fld.DefaultValue).Replace(";", "',N'") + "') ";
                                }
                            }
                        }
                    }
                    else if (Flds[fld.Code] == null)
                    {
                        // Fields outside the price table get their default as a constant, with the
                        // same identity-column exclusions as above.
                        if (fld.Code.ToLower() != _keyCode.ToLower() && fld.Code.ToLower() != "cpsn_num" &&
                            fld.Code.ToLower() != "cwgname" && fld.Code.ToLower() != "cpsn_name" && fld.Code.ToLower() != "cdeptcode" && fld.Code.ToLower() != "cdeptcode_code" &&
                            fld.Code.ToLower() != "iyear" && fld.Code.ToLower() != "imonth" && fld.Code.ToLower() != "cgzgradenum" && fld.Code.ToLower() != "cprdate")
                        {
                            switch (fld.DataType)
                            {
                                case (int)HRRptDBWrap.eumFieldDataTypes.IntType:
                                    if (fld.DefaultValue == "" || fld.DefaultValue == null)
                                        sql = sql + " 0 as " + fld.Code + ",";
                                    else
                                    {
                                        sql = sql + AddSqlParam(cmd, fld.DefaultValue) + " as " + fld.Code + ",";
                                    }
                                    break;
                                case (int)HRRptDBWrap.eumFieldDataTypes.NumType:
                                    if (fld.DefaultValue == "" || fld.DefaultValue == null)
                                        sql = sql + " 0 as " + fld.Code + ",";
                                    else
                                    {
                                        sql = sql + AddSqlParam(cmd, fld.DefaultValue) + " as " + fld.Code + ",";
                                    }
                                    break;
                                case (int)HRRptDBWrap.eumFieldDataTypes.ReferenceType:
                                    if (fld.DefaultValue == "" || fld.DefaultValue == null)
                                    {
                                        //处理关联外键后参考档案内容为空这个问题，要同时更换前端的逻辑才行
                                        sql = sql + " '' as " + fld.Code + "_code,";
                                        sql = sql + " '' as " + fld.Code + ",";
                                    }
                                    else
                                    {
                                        strTmp = fld.DefaultValue;
                                        thisTable = "";
                                        // strTmp, passed by ref, is what goes into the name column
                                        // after CheckRefContent, while the default itself fills
                                        // the code column.
                                        _daRef.CheckRefContent(fld.RefObject, ref strTmp, out thisTable, "", false);
                                        sql = sql + " '" + EscapeSql(fld.DefaultValue) + "' as " + fld.Code + "_code,";
                                        sql = sql + " '" + EscapeSql(strTmp) + "' as " + fld.Code + ",";
                                    }
                                    break;
                                    //增加逻辑型的处理 2012/10/01
                                case (int)HRRptDBWrap.eumFieldDataTypes.LogicalType:
                                    // A logical default of empty or "false" in any case gives 0;
                                    // any other text gives 1.
                                    if (fld.DefaultValue == "" || fld.DefaultValue == null || fld.DefaultValue.ToLower() == "false")
                                        sql = sql + "0 as " + fld.Code + ",";
                                    else
                                    {
                                        sql = sql + "1 as " + fld.Code + ",";
                                    }
                                    break;
                                default:
                                    if (fld.DefaultValue == "" || fld.DefaultValue == null)
                                        sql = sql + " '' as " + fld.Code + ",";
                                    else
                                    {
                                        sql = sql + "'" + EscapeSql(fld.DefaultValue) + "' as " + fld.Code + ",";
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Removes the price table's own ckey from its select list so the newid() ckey is
                // the only key column.
                sql = sql + keyStr.Replace("isnull(wa_prprice.ckey,'') as ckey,", "");
                fromSql = fromSql + fromStr;
                wherSql = wherSql + " and " + priceWhere;
                sql = sql + fromSql + wherSql;
                cmd.CommandText = "select count(0) from wa_prprice where 1=1 " + pWhere;
                // Multiplies by the number of rules matching pWhere, which uses the same
                // parameters as the main query.
                recordQty = recordQty * Convert.ToInt64(MngDataAccess.ExecuteScalarByDotNetAdo(cmd));
            }
            try
            {
                // Estimates above 500 rows fail before the row query runs, with the count in the
                // message.
                if (recordQty > 500)
                {
                    result.Success = false;
                    result.ErrMsg = MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprdetail.00027", recordQty.ToString());
                    // ExceptionMsg carries the bare count, e.g. "600".
                    result.ExceptionMsg = recordQty.ToString();
                    return result;
                }

                SqlDataReader sdr;
                cmd.CommandText = sql;
                sdr = MngDataAccess.ExecuteReaderByDotNetAdo(cmd);
                td = FillPRTableData(sdr, eles);

                if (!byPrice)
                {
                    //关键参数的临时表数据确定以后关联项的临时表数据就知道了
                    RefreshAssociateItem(eles, ref td);

                    foreach (PRRowData rd in td)
                    {
                        //获取单价,对于扩展项，因为单价已经通过前面的导入更新过了，就不用写回，因为这个函数在人员扩展项单价获取了以后
                        //就会将值写回扩展项中，这里导致了数据的不一致性问题，所以并入人员后的扩展项不再获取单价,要求服务端绝对不能改变
                        //扩展项单价的结果。
                        PRRowData tmpRd = rd;
                        GetPrice(ref tmpRd, eles);
                    }
                }
                foreach (PRRowData rd in td)
                {
                    // Every generated row is marked as an addition.
                    rd.Operate = OperateType.Add;
                }
                result.Success = true;
                return result;
            }
            catch (SqlException err)
            {
                // Only SqlException becomes a failed result; any other exception propagates to the
                // caller.
                result.ExceptionMsg = "执行sql语句：" + sql + "时出错,错误信息：" + err.Message;
                result.Success = false;
                return result;
            }

        }

        //获取小组的起止日期，没有则默认为最小，最大日期
        public void GetTeamStartEndDate(string cTeamCode, out string sStartDate, out string sEndDate)
        {
            // Reads the group's begin and end dates from its first matching row; a missing date
            // becomes a fixed early or late date, and an unknown group code gives empty strings
            // for both.
            SqlDataReader rs = MngDataAccess.ExecuteReaderByDotNetAdo("select isnull(cenddate,'') as cenddate,isnull(cbegindate,'') as cbegindate from wa_prworkgroup where cwgcode = N'" + EscapeSql(cTeamCode) + "'");
            if (rs.Read())
            {
                sStartDate = rs["cbegindate"].ToString();
                sEndDate = rs["cenddate"].ToString();
                if (sStartDate == string.Empty)
                    sStartDate = "1900-01-01";
                if (sEndDate == string.Empty)
                    sEndDate = "2099-12-31";
            }
            else
            {
                sStartDate = "";
                sEndDate = "";
            }
            // The reader is closed on both paths.
            rs.Close();
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}

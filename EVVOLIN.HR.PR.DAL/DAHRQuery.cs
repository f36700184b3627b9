/*
 * Builds the query definitions behind payroll field formulas, using the HR query components, and
 * caches the SQL they produce. Filter conditions are stored as XML rows identified by an integer
 * ID. GetQueryItem reads that XML back and maps a field's or formula's numeric statistic and join
 * codes onto a clsNormalQuery. The ref overloads pass that query through the HRQueryTrans
 * translator to get a clsSqlPart, and SetQueryValueToField maps a query back onto the formula's
 * numeric codes. Generated SQL sits in an in-memory cache that is filled from WA_PRQueryResult
 * whenever it is empty and written back one row at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ADODB;
using EVVOLIN.HR.PR.Reflection;
using EVVOLIN.HR.PR.Model;
namespace EVVOLIN.HR.PR.DAL
{
    using HRRptDBWrap;
    using HRQuery;
    using HRQueryDefine;
    using VBA;
    public class DAHRQuery
    {

        /// <summary>
        /// Reads, inserts and deletes filter XML rows by ID, and every call passes the shared
        /// connection by ref.
        /// </summary>
        private clsDB_QueryXMLClass _hrFilterXml = new clsDB_QueryXMLClass();
        private HRQueryXmlOperClass _hrOperXml = new HRQueryXmlOperClass();
        /// <summary>
        /// Late-bound translator that GetQueryItem(ref Formula) casts to HRQueryTrans; the
        /// constructor must initialise it with InitForWeb before any GetParameters or TranslateSql
        /// call.
        /// </summary>
        private ReflectionBinding _hrQueryTran = new ReflectionBinding("HRQueryDefine.HRQueryTrans", true);
        /// <summary>
        /// Connection taken from MngDataAccess once, at construction, and reused by every call to
        /// the XML store.
        /// </summary>
        private object _u8Cnn;
        /// <summary>
        /// Only the PRField overload of GetQueryItem copies this into vClsCode; the Formula
        /// overload uses the formula's own QueryClass.
        /// </summary>
        private string _queryClass;
        private PRType _prType;
        private Hashtable _queryCache;//保存取数Sql的缓存
        public DAHRQuery()
        {
            _queryClass = QueryClass.IndividualDetail;//用于暂时替换bh_hr_cls取错误功能0107

            object oU8Login = MngDataAccess.U8Login;
            _u8Cnn = MngDataAccess.U8Cnn;
            // Hands the login and connection to the translator, so building any SQL part depends
            // on this call having run.
            _hrQueryTran.InvokeMethodVoid("InitForWeb", oU8Login, _u8Cnn);

            // Keys compare ordinally and ignore case, so "X@@##$$k1" and "x@@##$$K1" hit the same
            // entry, and two such rows in the table make Add throw during loading.
            _queryCache = new Hashtable(StringComparer.OrdinalIgnoreCase);
        }       
        /// <summary>
        /// 设置取数类别
        /// </summary>
        public string SetQueryClass
        {
            // Write-only, and it only affects GetQueryItem(PRField) calls made after it is set.
            set { _queryClass = value; }
        }
        /// <summary>
        /// 获取过滤条件Xml
        /// </summary>
        /// <param name="xmlID"></param>
        /// <returns></returns>
        private string GetXmlFilter(int xmlID)
        {
            try
            {
                // Any exception from the lookup reaches GetQueryItem, which passes it on to its
                // own caller.
                return _hrFilterXml.GetXmlByID(ref _u8Cnn, xmlID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 保存过滤条件Xml
        /// </summary>
        /// <param name="xmlStr"></param>
        /// <returns></returns>
        public Result InsertXmlFilter(string xmlStr, out int xmlID)
        {
            Result _rs = new Result();
            // -1 is the value whenever nothing is stored, and DelXmlFilter later treats it as "no
            // filter" and skips it.
            xmlID = -1;
            // An empty string counts as "no filter" and succeeds without touching the store; a
            // null string is not equal to "" and goes on to Insert.
            if (xmlStr != "")
            {
                try
                {
                    // xmlID is passed by ref, so the store can hand back the new row's ID through
                    // it.
                    _rs.Success = _hrFilterXml.Insert(ref _u8Cnn, xmlStr, ref xmlID);
                    if (!_rs.Success)
                        _rs.ExceptionMsg = "保存查询条件Xml出错 SaveXmlFilter ";
                }
                catch (Exception ex)
                {
                    _rs.Success = false;
                    _rs.ExceptionMsg = "保存查询条件Xml出错 SaveXmlFilter " + ex.Message;
                }
                return _rs;
            }
            else
            {
                _rs.Success = true;
                return _rs;
            }
        }
        public Result DelXmlFilter(int xmlID)
        {
            Result _rs = new Result();
            // IDs of 0 or less, such as the -1 from InsertXmlFilter, mean there is no stored row,
            // and the method reports success without a call.
            if (xmlID > 0)
            {
                try
                {
                    _rs.Success = _hrFilterXml.DeleteByID(ref _u8Cnn, xmlID);
                    if (!_rs.Success)
                        _rs.ExceptionMsg = "删除查询条件Xml出错 DelXmlFilter ";
                }
                catch (Exception ex)
                {
                    _rs.Success = false;
                    _rs.ExceptionMsg = "删除查询条件Xml出错 DelXmlFilter " + ex.Message;
                }
                return _rs;
            }
            else
            {
                _rs.Success = true;
                return _rs;
            }
        }
        public Result ModifyXmlFilter(string xmlStr, ref int xmlID)
        {
            // Replaces the filter by deleting and then inserting, so it gets a new ID. For
            // example, with xmlID 12, row 12 is removed and xmlID becomes the inserted ID, or -1
            // if xmlStr is empty. If the delete fails, xmlID is unchanged; if the insert fails,
            // the old row is already gone.
            Result _rs = DelXmlFilter(xmlID);
            if (_rs.Success)
            {
                _rs = InsertXmlFilter(xmlStr, out xmlID);
            }
            return _rs;
        }
        /// <summary>
        /// 根据xml生成　ContentItems
        /// </summary>
        /// <param name="xmlStr"></param>
        /// <returns></returns>
        private clsCollectionClass GetContentItems(string xmlStr)
        {
            try
            {
                // xmlStr is passed by ref to the converter, and the result is cast to
                // clsCollectionClass, so a result of any other type throws.
                return (clsCollectionClass)_hrOperXml.Xml2CondItems(ref xmlStr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public clsNormalQuery GetQueryItem(PRItem fld)
        {
            // Goes through the item's Formula, so the formula's own QueryClass is used here, not
            // _queryClass.
            return GetQueryItem(fld.Formula);
        }
        public clsNormalQuery GetQueryItem(PRField fld)
        {
            try
            {
                clsNormalQuery _clsNormalQuery = new clsNormalQueryClass();
                // With no content, the result is an empty query with only the join method set, and
                // no filter XML is read.
                if (fld.Content == "" || fld.Content == null)
                {
                    _clsNormalQuery.iJoinMethod = eumQueryJoinMethod.eumJoinMethodNone;
                    return _clsNormalQuery;
                }
                _clsNormalQuery.vClsCode = _queryClass;//使用子集的　取数类别编码
                _clsNormalQuery.vStatContent = fld.Content;
                // Codes 0 to 5 mean sum, average, max, min, count and all; any other code leaves
                // iStatWay at its default. SetQueryValueToField applies the reverse mapping.
                switch (fld.StatWay)
                {
                    case 0:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManySum;
                        break;
                    case 1:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManyAvg;
                        break;
                    case 2:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManyMax;
                        break;
                    case 3:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManyMin;
                        break;
                    case 4:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManyCnt;
                        break;
                    case 5:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherAll;
                        break;
                }
                // The same XML is kept on vXml and also parsed into CondItems below, so both
                // always come from one stored ID.
                _clsNormalQuery.vXml = GetXmlFilter(fld.XmlID);
                // 0 means no join and 1 means the earlier join; any other code leaves the default
                // in place.
                switch (fld.JoinMethod)
                {
                    case 0:
                        _clsNormalQuery.iJoinMethod = eumQueryJoinMethod.eumJoinMethodNone;
                        break;
                    case 1:
                        _clsNormalQuery.iJoinMethod = eumQueryJoinMethod.eumJoinMethodEarlier;
                        break;
                }
                _clsNormalQuery.bRepeat = fld.Repeat;
                _clsNormalQuery.CondItems = GetContentItems(_clsNormalQuery.vXml);

                return _clsNormalQuery;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public clsNormalQuery GetQueryItem(Formula fml)
        {
            try
            {
                clsNormalQuery _clsNormalQuery = new clsNormalQueryClass();
                if (fml.Content == "" || fml.Content == null)
                {
                    _clsNormalQuery.iJoinMethod = eumQueryJoinMethod.eumJoinMethodNone;
                    return _clsNormalQuery;
                }
                // Unlike the PRField overload, the class code comes from the formula and not from
                // _queryClass.
                _clsNormalQuery.vClsCode = fml.QueryClass;//使用子集的　取数类别编码
                _clsNormalQuery.vStatContent = fml.Content;
                switch (fml.StatWay)
                {
                    case 0:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManySum;
                        break;
                    case 1:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManyAvg;
                        break;
                    case 2:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManyMax;
                        break;
                    case 3:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManyMin;
                        break;
                    case 4:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherManyCnt;
                        break;
                    case 5:
                        _clsNormalQuery.iStatWay = eumRptGatherDataType.eumGatherAll;
                        break;
                }
                _clsNormalQuery.vXml = GetXmlFilter(fml.XmlID);
                switch (fml.JoinMethod)
                {
                    case 0:
                        _clsNormalQuery.iJoinMethod = eumQueryJoinMethod.eumJoinMethodNone;
                        break;
                    case 1:
                        _clsNormalQuery.iJoinMethod = eumQueryJoinMethod.eumJoinMethodEarlier;
                        break;
                }
                _clsNormalQuery.bRepeat = fml.Repeat;
                _clsNormalQuery.CondItems = GetContentItems(_clsNormalQuery.vXml);

                return _clsNormalQuery;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public clsSqlPart GetQueryItem(ref PRItem fld)
        {
            Formula _fml = fld.Formula;
            return GetQueryItem(ref _fml);
        }
        public clsSqlPart GetQueryItem(ref Formula fld)
        {
            // Blank or whitespace-only content returns null without reaching the translator.
            if (fld.Content == null || fld.Content.Trim().Length == 0)
                return null;
            clsSqlPart _clsSqlPart = null;
            string sKey = "";
            bool bSucc = false;
            clsCollection _clsCollection = new clsCollectionClass();
            // fld is passed here without ref, so this resolves to GetQueryItem(Formula) and does
            // not recurse.
            clsNormalQuery _clsNormalQuery = GetQueryItem(fld);
            object _val = _clsNormalQuery;
            // The query becomes the only item of a collection, under an empty key, and that
            // collection is what GetParameters receives.
            _clsCollection.AddItem(ref _val, ref sKey);
            _hrQueryTran.InvokeMethod("GetParameters", _clsCollection);
            // This is the same translator object that has just received GetParameters, so the two
            // calls must stay in this order on one instance.
            HRQueryTrans _HRQryTran = (HRQueryTrans)_hrQueryTran.ClassValue;
            Collection _clsTableParmCols = null;
            clsAddTables _cTables = null;
            Collection _clsSqlPartCols = null;
            // The table-parameter, table and SQL-part collections are output slots for the
            // translator; only the single clsSqlPart is kept.
            bSucc = _HRQryTran.TranslateSql(ref _clsNormalQuery, ref _clsSqlPart, fld.QueryClass, ref _clsTableParmCols, null, ref _cTables, ref _clsSqlPartCols);
            if (bSucc)
            {
                // On success, the part is also stored on the formula, which the caller sees
                // through the ref parameter.
                fld.SqlPart = _clsSqlPart;
                return _clsSqlPart;
            }
            else
                return null;
        }
        public Result SetQueryValueToField(ref PRItem item)
        {
            Formula _newFml = item.Formula;
            return SetQueryValueToField(ref _newFml);
        }
        public Result SetQueryValueToField(ref Formula item)
        {
            Result _rs = new Result();
            try
            {
                // QueryItem must hold a clsNormalQuery; a null or differently typed value throws
                // here and comes back as a failed Result with the exception message.
                item.Content = ((clsNormalQuery)item.QueryItem).vStatContent;
                switch (((clsNormalQuery)item.QueryItem).iJoinMethod)
                {
                    case eumQueryJoinMethod.eumJoinMethodNone:
                        item.JoinMethod = 0;
                        break;
                    case eumQueryJoinMethod.eumJoinMethodEarlier:
                        item.JoinMethod = 1;
                        break;
                }
                // Reverse of the 0-to-5 mapping in GetQueryItem; enum values outside it leave
                // StatWay unchanged.
                switch (((clsNormalQuery)item.QueryItem).iStatWay)
                {
                    case eumRptGatherDataType.eumGatherManySum:
                        item.StatWay = 0;
                        break;
                    case eumRptGatherDataType.eumGatherManyAvg:
                        item.StatWay = 1;
                        break;
                    case eumRptGatherDataType.eumGatherManyMax:
                        item.StatWay = 2;
                        break;
                    case eumRptGatherDataType.eumGatherManyMin:
                        item.StatWay = 3;
                        break;
                    case eumRptGatherDataType.eumGatherManyCnt:
                        item.StatWay = 4;
                        break;
                    case eumRptGatherDataType.eumGatherAll:
                        item.StatWay = 5;
                        break;
                }
                item.Repeat = ((clsNormalQuery)item.QueryItem).bRepeat;
                _rs.Success = true;
                return _rs;
            }
            catch (Exception ex)
            {
                _rs.Success = false;
                _rs.ExceptionMsg = ex.Message;
                return _rs;
            }
        }
        public Result GetCalSqlCache(string queryClass, string keyCode, out PRCalculateCache prCC)
        {
            Result _rs = new Result();
            _rs.Success = true;

            // An empty cache triggers a full reload, so after a failed load, or when the table has
            // no usable rows, every call queries the database again.
            if (_queryCache.Count <= 0)//缓存只在生成时有用，每次重启权缓存
            {
                string sqlStr = "select ckey,csql,csqlgroup,cqueryclass from WA_PRQueryResult ";


                try
                {
                    Recordset rcrd = MngDataAccess.ExecuteReader(sqlStr);
                    while (!rcrd.EOF && !rcrd.BOF)
                    {
                        // Rows with empty csql are not cached, so looking up their key later
                        // yields null. A NULL column also reads as empty, because DBNull converts
                        // to an empty string.
                        if (rcrd.Fields["csql"].Value.ToString() != string.Empty)
                        {
                            PRCalculateCache _cache = new PRCalculateCache();
                            _cache.KeyCode = rcrd.Fields["ckey"].Value.ToString();
                            _cache.StrSql = rcrd.Fields["csql"].Value.ToString();
                            _cache.StrGroup = rcrd.Fields["csqlgroup"].Value.ToString();
                            _cache.QueryClass = rcrd.Fields["cqueryclass"].Value.ToString();
                            // The key is the query class, the separator, then the key code; for
                            // example, class "X" and key "K1" give "X@@##$$K1". Lookups and saves
                            // build the key the same way.
                            _queryCache.Add(_cache.QueryClass + "@@##$$" + _cache.KeyCode, _cache);
                        }
                        rcrd.MoveNext();
                    }
                    rcrd.Close();
                }
                catch (Exception ex)
                {
                    // Clearing the cache means the next call starts a fresh reload instead of
                    // working from a partial cache.
                    _queryCache.Clear(); //读了一部分的缓存不能留下，下次重新读取
                    _rs.Success = false;
                    _rs.ExceptionMsg = ex.Message;
                    _rs.ErrMsg = "取公式出错 GetCalSqlCache()";
                }
            }
            if (_rs.Success)
            {
                // A key that is not present gives a null prCC while Success stays true, so callers
                // must check prCC as well as the Result.
                prCC = (PRCalculateCache)_queryCache[queryClass + "@@##$$" + keyCode];
            }
            else
            {
                prCC = null;
            }
            return _rs;
        }
        public Result SaveCalSqlCache(PRCalculateCache prCC)
        {
            Result _rs = new Result();
            _rs.Success = true;

            if (_queryCache[prCC.KeyCode] == null)
                _queryCache.Remove(prCC.QueryClass + "@@##$$" + prCC.KeyCode);
            _queryCache.Add(prCC.QueryClass + "@@##$$" + prCC.KeyCode, prCC);

            // Updates only an existing row that matches both key and class, with single quotes
            // doubled in every value; when no row matches, nothing is inserted.
            string sqlStr = "update WA_PRQueryResult set csql = '" + prCC.StrSql.Replace("'", "''") + "', csqlgroup = '" +
                             prCC.StrGroup.Replace("'", "''") + "' where ckey = '" + (prCC.KeyCode ?? "").Replace("'", "''") + "' and cqueryclass ='" +
                             (prCC.QueryClass ?? "").Replace("'", "''") + "' ";
            try
            {
                MngDataAccess.ExecuteByDotNetAdo(sqlStr);
            }
            catch (Exception ex)
            {
                _rs.Success = false;
                _rs.ExceptionMsg = ex.Message;
                _rs.ErrMsg = "保存公式出错 SaveCalSqlCache()";
            }
            return _rs;
        }

        /// <summary>
        /// Has the same shape that GetQueryItem returns for blank content: no join and nothing else
        /// set.
        /// </summary>
        public clsNormalQuery GetNewClsNormalQuery()
        {
            clsNormalQuery _clsNormalQuery = new clsNormalQueryClass();
            _clsNormalQuery.iJoinMethod = eumQueryJoinMethod.eumJoinMethodNone;
            return _clsNormalQuery;
        }
        /// <summary>
        /// 直接取值的方法
        /// </summary>
        /// <param name="strTable"></param>
        /// <param name="iDataType"></param>
        /// <param name="sFormula"></param>
        /// <param name="sQueryClass"></param>
        /// <returns></returns>
        public clsInterpreter GetFormula(string strTable, int iDataType, string sFormula, string sQueryClass)
        {
            string strText = "";
            // Each call builds and initialises a separate interpreter from the login, with a zero
            // second argument.
            ReflectionBinding oHRQuery = new ReflectionBinding("HRQuery.clsInterpreter", true);
            oHRQuery.InvokeMethodVoid("Init", MngDataAccess.U8Login, 0);
            clsInterpreter oInterpreter = (clsInterpreter)oHRQuery.ClassValue;
            // The data type is narrowed to short, and strText is filled through ref but not used
            // afterwards; the interpreter object itself is returned once the formula has run.
            oInterpreter.ExecFormula1(strTable, (short)iDataType, sFormula, ref strText, sQueryClass);
            return oInterpreter;
        }
    }
}

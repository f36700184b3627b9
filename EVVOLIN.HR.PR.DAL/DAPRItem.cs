/*
 * Loads and saves payroll item definitions, which are WA_PRElement rows with iEleType 4, together
 * with their formulas stored in WA_PRQueryResult, using ADODB recordsets and SQL text. GetPRField
 * runs the select and caches the result per where-clause text. FillFieldHashTable turns each row
 * into a PRItem and attaches a Formula for every matching query-result row. SavePRField opens a
 * transaction on MngDataAccess.U8Cnn and dispatches each item by its Operate value to SaveAddItem,
 * SaveModifyItem or SaveDelItem, which append statements to the inherited _strSaveSql buffer and
 * call SaveExecute. It then applies matching column changes through _hrXTGL, and finally commits
 * or rolls back. CheckQueryDataType checks formula result types against the item's data type
 * before saving.
 */
using ADODB;
using System;
using System.Collections;
using EVVOLIN.HR.PR.Reflection;
using EVVOLIN.HR.PR.Model;
using HRQueryDefine;
using HRRptDBWrap;
namespace EVVOLIN.HR.PR.DAL
{
    /// <summary>
    /// AutoDual makes COM interop generate a dual class interface from the public members, so COM
    /// callers can use these methods by name and by vtable.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class DAPRItem : DAPRFieldBaseClass
    {
        /// <summary>
        /// Shared helper for everything query-related: resolving a formula's QueryItem, storing and
        /// modifying xml filters, and building SqlPart for type checks.
        /// </summary>
        DAHRQuery _dAHRQuery = new DAHRQuery();
        /// <summary>
        /// Keyed by the exact sqlWhere text, so strings that differ only in spacing get separate
        /// entries; values are PRFields copies. Only a committed SavePRField clears it.
        /// </summary>
        System.Collections.Hashtable _fldsCache = new System.Collections.Hashtable();
        public DAPRItem()
        {
        }
       
        /// <summary>
        /// The default ordering string doubles as the cache key, so repeated parameterless calls
        /// hit the same cache entry.
        /// </summary>
        public override Result GetPRField(out PRFields fields)
        {
            return GetPRField(" order by iDisPlayOrder ", out fields);
        }
        /// <summary>
        /// sqlWhere is appended right after "where iEleType = 4", so it must begin with " and ..."
        /// or " order by ...". For example, " and bIsSys = 0 " yields "... where iEleType = 4  and
        /// bIsSys = 0 ".
        /// </summary>
        public override Result GetPRField(string sqlWhere, out PRFields fields)
        {
            Result rs = new Result();
            // sqlWhere must not be null, because Hashtable's indexer throws on a null key and this
            // lookup sits outside the try block. A hit returns a MemberDeepClone of the stored
            // entry without touching the database.
            if (_fldsCache[sqlWhere] != null)
            {
                fields = ((PRFields)_fldsCache[sqlWhere]).MemberDeepClone();
                rs.Success = true;
                return rs;
            }
            string strSql = "";
            strSql = "select cEleItemCode,cEleItemName,iDataType,iDataLength,iDataDec,iEleType,";
            strSql += "cRefObject,bIsSys,iDisplayOrder from WA_PRElement where iEleType = 4 " + sqlWhere;
            try
            {
                ADODB.Recordset rd = MngDataAccess.ExecuteReader(strSql);
                fields = FillFieldHashTable(rd);
                // The stored entry is a separate MemberDeepClone, not the object handed back in
                // fields. Any exception here, including from Add, is turned into a failed Result
                // below.
                _fldsCache.Add(sqlWhere, fields.MemberDeepClone());
                rs.Success = true;
                return rs;
            }
            catch (Exception e)
            {
                // On failure fields is null, so callers must test Success before touching fields;
                // ExceptionMsg carries the full SQL text and the exception message.
                fields = null;
                rs.ExceptionMsg = "执行sql语句：" + strSql + "时出错,错误信息：" + e.Message;
                rs.Success = false;
                return rs;
            }
        }

        /// <summary>
        /// Takes an open recordset of element rows and returns one PRItem per row, in recordset
        /// order. Exceptions from parsing or from the second query are rethrown to the caller.
        /// </summary>
        protected override PRFields FillFieldHashTable(Recordset rd)
        {
            try
            {
                PRFields flds = new PRFields();
                string strFilter;
                // The derived table pairs each of the two query classes, IndividualDetail and
                // CollectivityDetail, with every distinct type-4 item code. The left join
                // therefore gives up to two rows per item even when no formula is saved; those
                // rows carry database nulls in the WA_PRQueryResult columns.
                strFilter = "select queryclsitem.vclscode as cQueryClass,queryclsitem.celeitemcode as ckey,WA_PRQueryResult.iCalculateOrder,WA_PRQueryResult.iJoinMethod,WA_PRQueryResult.bRepeat,WA_PRQueryResult.iStatWay,WA_PRQueryResult.nContent,WA_PRQueryResult.iXmlID from (select distinct vclscode,celeitemcode from hr_bd_queryclass,wa_prelement where hr_bd_queryclass.vclscode  in('";
                strFilter += QueryClass.IndividualDetail + "','";
                strFilter += QueryClass.CollectivityDetail + "') and wa_prelement.ieletype = 4 ) as queryclsitem left join WA_PRQueryResult on queryclsitem.celeitemcode = WA_PRQueryResult.ckey and WA_PRQueryResult.cqueryclass = queryclsitem.vclscode ";
                // This second recordset is loaded once and rescanned from the start for every
                // item, so the work grows as items times filter rows.
                Recordset rdf = MngDataAccess.ExecuteReader(strFilter);
                // With an empty recordset the loop is skipped and an empty PRFields is returned.
                if (rd.EOF == false && rd.BOF == false)
                {
                    rd.MoveFirst();
                    while (rd.EOF == false)
                    {
                        PRItem item = new PRItem();

                        // The code is lowercased here, and the formula match below lowercases both
                        // sides, so matching ignores case.
                        item.Code = rd.Fields["cEleItemCode"].Value.ToString().ToLower();
                        item.Name = rd.Fields["cEleItemName"].Value.ToString();
                        // A database null reads as an empty string through ToString and becomes 0.
                        // Any other text goes through Int16.Parse, which throws on non-numeric
                        // text or values outside -32768..32767.
                        if (rd.Fields["iDataType"].Value.ToString() == "" || rd.Fields["iDataType"].Value.ToString() == null)
                            item.DataType = 0;
                        else
                            item.DataType = Int16.Parse(rd.Fields["iDataType"].Value.ToString());
                        if (rd.Fields["iDataLength"].Value.ToString() == "" || rd.Fields["iDataLength"].Value.ToString() == null)
                            item.DataLength = 0;
                        else
                            item.DataLength = Int16.Parse(rd.Fields["iDataLength"].Value.ToString());
                        if (rd.Fields["iDataDec"].Value.ToString() == "" || rd.Fields["iDataDec"].Value.ToString() == null)
                            item.DataDec = 0;
                        else
                            item.DataDec = Int16.Parse(rd.Fields["iDataDec"].Value.ToString());
                        if (rd.Fields["iEleType"].Value.ToString() == "" || rd.Fields["iEleType"].Value.ToString() == null)
                            item.EleType = 0;
                        else
                            item.EleType = Int16.Parse(rd.Fields["iEleType"].Value.ToString());
                        item.RefObject = rd.Fields["cRefObject"].Value.ToString();
                        // A true boolean field prints as "True", so only that text gives IsSys =
                        // 1; false, null or anything else gives 0.
                        if (rd.Fields["bIsSys"].Value.ToString() == "True")
                            item.IsSys = 1;
                        else
                            item.IsSys = 0;
                        if (rd.Fields["iDisplayOrder"].Value.ToString() == "" || rd.Fields["iDisplayOrder"].Value.ToString() == null)
                            item.DisplayOrder = 0;
                        else
                            item.DisplayOrder = int.Parse(rd.Fields["iDisplayOrder"].Value.ToString());
                        // IsUsed is always set to 1 here; no column of the select is read for it.
                        item.IsUsed = 1;

                        //设置公式
                        rdf.MoveFirst();
                        // The MoveFirst just above rewinds the shared filter recordset, so each
                        // item scans every filter row rather than continuing from the previous
                        // item's position.
                        while (rdf.EOF == false)
                        {
                            // Each item can collect one formula per query class, so at most two,
                            // one for each row of the left join that carries its code.
                            if (rdf.Fields["ckey"].Value.ToString().ToLower() == item.Code.ToLower())
                            {
                                Formula fml = new Formula(item.Code);
                                fml.QueryClass = rdf.Fields["cQueryClass"].Value.ToString();
                                if (rdf.Fields["iCalculateOrder"].Value.ToString() == "" || rdf.Fields["iCalculateOrder"].Value.ToString() == null)
                                    fml.CalculateOrder = 0;
                                else
                                    fml.CalculateOrder = Convert.ToInt32(rdf.Fields["iCalculateOrder"].Value.ToString());
                                if (rdf.Fields["iJoinMethod"].Value.ToString() == "" || rdf.Fields["iJoinMethod"].Value.ToString() == null)
                                    fml.JoinMethod = 0;
                                else
                                    fml.JoinMethod = Convert.ToInt32(rdf.Fields["iJoinMethod"].Value.ToString());
                                // bRepeat follows the same "True" text test as bIsSys; a null from
                                // the left join gives false.
                                if (rdf.Fields["bRepeat"].Value.ToString() == "True")
                                    fml.Repeat = true;
                                else
                                    fml.Repeat = false;
                                if (rdf.Fields["iStatWay"].Value.ToString() == "" || rdf.Fields["iStatWay"].Value.ToString() == null)
                                    fml.StatWay = 0;
                                else
                                    fml.StatWay = Convert.ToInt32(rdf.Fields["iStatWay"].Value.ToString());
                                if (rdf.Fields["nContent"].Value.ToString() == "" || rdf.Fields["nContent"].Value.ToString() == null)
                                    fml.Content = "";
                                else
                                    fml.Content = rdf.Fields["nContent"].Value.ToString();
                                if (rdf.Fields["iXmlID"].Value.ToString() == "" || rdf.Fields["iXmlID"].Value.ToString() == null)
                                    fml.XmlID = 0;
                                else
                                    fml.XmlID = Convert.ToInt32(rdf.Fields["iXmlID"].Value.ToString());
                                // Key joins query class and item code without a separator; a class
                                // value "C1" with code "sal" gives "C1sal".
                                fml.Key = fml.QueryClass + item.Code;
                                // GetQueryItem receives the whole formula, so it runs only after
                                // every field above, including XmlID, has been set.
                                fml.QueryItem = _dAHRQuery.GetQueryItem(fml);
                                item.SetFormula(fml);
                            }
                            rdf.MoveNext();
                        }
                        flds.Add(item);
                        rd.MoveNext();
                    }
                }
                rd.Close();
                // Both recordsets are closed before returning.
                rdf.Close();
                return flds;
            }
            catch (Exception e)
            {
                // The exception is rethrown so GetPRField's catch can turn it into a failed Result
                // with the SQL text.
                throw e;
            }
        }

        /// <summary>
        /// 开启Connection的事物处理
        /// 逐项循环保存属性
        /// </summary>
        public override Result SavePRField(PRFields pRItems)
        {
            // Starts the transaction before any per-item work. If it cannot start, the method
            // returns at once and no item is processed.
            Result rs = new Result();
            try
            {
                MngDataAccess.U8Cnn.BeginTrans();
            }
            catch (Exception e)
            {
                rs.Success = false;
                rs.ExceptionMsg = "启动事务时出错 SavePRElement，" + e.Message;
                return rs;
            }
            // Items are handled in list order. The first failed Result rolls back and is returned
            // immediately, so later items are never reached.
            foreach (PRItem item in pRItems)
            {
                switch (item.Operate)
                {
                    // The row SQL goes first; columns are then added to the detail and WG detail
                    // tables. Only Integer or UserDefNumeric items also get columns in the two
                    // amount tables. Each step runs only if the one before succeeded.
                    case OperateType.Add:
                        //保存  表wa_prElement和表wa_prqueryresult，并进行相关处理
                        rs = SaveAddItem(item);
                        if (rs.Success == true)
                        {
                            rs = _hrXTGL.AddField(item, _tableDetail);
                            if (rs.Success == true)
                                rs = _hrXTGL.AddField(item, _tableWGDetail);
                            if (rs.Success == true && (item.DataType == (int)PRFieldType.Integer || item.DataType == (int)PRFieldType.UserDefNumeric))
                                rs = _hrXTGL.AddField(item, _tableAmount);
                            if (rs.Success == true && (item.DataType == (int)PRFieldType.Integer || item.DataType == (int)PRFieldType.UserDefNumeric))
                                rs = _hrXTGL.AddField(item, _tableWGAmount);
                            // InitFieldColWidth runs whenever SaveAddItem succeeded, whatever the
                            // AddField results were, and its outcome does not feed rs.
                            InitFieldColWidth(item);
                        }
                        break;
                    // Follows the same sequence as Add, with ModifyField on the same tables and
                    // the same numeric-only condition for the amount tables.
                    case OperateType.Modify:
                        rs = SaveModifyItem(item);
                        if (rs.Success == true)
                        {
                            rs = _hrXTGL.ModifyField(item, _tableDetail);
                            if (rs.Success == true)
                                rs = _hrXTGL.ModifyField(item, _tableWGDetail);
                            if (rs.Success == true && (item.DataType == (int)PRFieldType.Integer || item.DataType == (int)PRFieldType.UserDefNumeric))
                                rs = _hrXTGL.ModifyField(item, _tableAmount);
                            if (rs.Success == true && (item.DataType == (int)PRFieldType.Integer || item.DataType == (int)PRFieldType.UserDefNumeric))
                                rs = _hrXTGL.ModifyField(item, _tableWGAmount);
                            InitFieldColWidth(item);
                        }
                        break;
                    // Deletion drops the same set of columns but does not call InitFieldColWidth.
                    case OperateType.Del:
                        rs = SaveDelItem(item);
                        if (rs.Success == true)
                        {
                            rs = _hrXTGL.DeleteField(item, _tableDetail);
                            if (rs.Success == true)
                                rs = _hrXTGL.DeleteField(item, _tableWGDetail);
                            if (rs.Success == true && (item.DataType == (int)PRFieldType.Integer || item.DataType == (int)PRFieldType.UserDefNumeric))
                                rs = _hrXTGL.DeleteField(item, _tableAmount);
                            if (rs.Success == true && (item.DataType == (int)PRFieldType.Integer || item.DataType == (int)PRFieldType.UserDefNumeric))
                                rs = _hrXTGL.DeleteField(item, _tableWGAmount);
                        }
                        break;
                    // Items whose Operate is none of the three cases count as success and change
                    // nothing.
                    default:
                        rs.Success = true;
                        break;
                }
                if (rs.Success == false)
                {
                    MngDataAccess.U8Cnn.RollbackTrans();
                    return rs;
                }
            }

            //事物执行
            rs = SaveExecute(true);
            // SaveExecute(true) runs once after all items, still inside the transaction; if it
            // fails, the whole transaction is rolled back.
            if (!rs.Success)
            {
                MngDataAccess.U8Cnn.RollbackTrans();
            }
            else
            {
                MngDataAccess.U8Cnn.CommitTrans();
                // The cache is cleared only after a successful commit, so a rolled-back save
                // leaves cached lists in place.
                _fldsCache.Clear(); //项目已改变，下次取项目时重新读取
            }
            if (rs.Success == true)//修改提交后修改工资单状态表
            {
                // This runs after the commit, outside the transaction. Its Result becomes the
                // return value, so a failure here is reported even though the item changes are
                // already committed.
                rs = _hrXTGL.UpdateHRVoucher(_vchIDElement);
            }
            return rs;
        }
        /// <summary>
        /// 保存新增项
        /// </summary>
        private Result SaveAddItem(PRItem item)
        {
            // Each formula's xml filter is inserted first so that its new id is in XmlID before
            // SaveFormulaSql writes it into wa_prqueryresult. QueryItem must be a clsNormalQuery,
            // or the cast throws and the catch returns a failed Result.
            Result rs = new Result();
            try
            {
                int FilterID;
                foreach (Formula _formula in item.Formulas)
                {
                    Formula queryFormula = _formula;
                    rs = _dAHRQuery.SetQueryValueToField(ref queryFormula);
                    if (rs.Success == false) return rs;
                    rs = _dAHRQuery.InsertXmlFilter(((clsNormalQuery)_formula.QueryItem).vXml, out FilterID);
                    if (rs.Success == false) return rs;
                    _formula.XmlID = FilterID;
                }

                // The statements are appended to the inherited _strSaveSql buffer rather than run
                // one by one; SaveExecute at the end acts on that buffer.
                _strSaveSql += " insert into  wa_prelement(celeitemcode,celeitemname,idatatype,idatalength,";
                _strSaveSql += "idatadec,ieletype,crefobject,bissys,bisused,idisplayorder";
                _strSaveSql += ") ";

                // The name uses an N'' literal so non-ASCII text keeps its characters. Quotes are
                // doubled by EscapeSql, so a name O'Neil becomes 'O''Neil'. Numeric fields are
                // concatenated as plain numbers.
                _strSaveSql = _strSaveSql + "values('" + EscapeSql(item.Code) + "',N'" + EscapeSql(item.Name) + "'," + item.DataType.ToString() + ",";
                _strSaveSql = _strSaveSql + item.DataLength.ToString() + "," + item.DataDec.ToString() + "," + (int)ElementType.Item + ",'";
                // bisused is always written as 1, and ieletype above comes from ElementType.Item
                // rather than from the item.
                _strSaveSql = _strSaveSql + EscapeSql(item.RefObject) + "'," + item.IsSys.ToString() + ",1," + item.DisplayOrder + " ";
                _strSaveSql = _strSaveSql + "); " + "\n" + "\r";

                foreach (Formula fml in item.Formulas)
                {
                    _strSaveSql += SaveFormulaSql(fml);
                }

                // One hr_bd_voucheritem row is written for each of the business ids WA02, WA01 and
                // WA03, all for table wa_prdetail with iItemState 4. SaveDelItem deletes rows for
                // these same three ids.
                _strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
                _strSaveSql = _strSaveSql + "values('WA02','wa_prdetail',NULL,'" + EscapeSql(item.Code) + "',4);" + "\n" + "\r";
                _strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
                _strSaveSql = _strSaveSql + "values('WA01','wa_prdetail',NULL,'" + EscapeSql(item.Code) + "',4);" + "\n" + "\r";
                _strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
                _strSaveSql = _strSaveSql + "values('WA03','wa_prdetail',NULL,'" + EscapeSql(item.Code) + "',4);" + "\n" + "\r";

                //副表中插入代码右邻名称元素
                if (item.DataType == (int)PRFieldType.Reference)
                {
                    // Reference items get an extra dictionary column "<code>_code" with width
                    // 1000, one row per LocaleID in U8LangDefine. Its caption is the item name
                    // followed by text loaded through MngMultiLan.LoadID.
                    _strSaveSql += " insert AA_Columndic_Base  (cKey,cFld,cCaption,iColPos,bMustSel,bdisp,iColWidth,LocaleID)";
                    _strSaveSql = _strSaveSql + " select 'wa_prdetail','" + EscapeSql(item.Code) + "_code','" + EscapeSql(item.Name) + "" + MultiLan.MngMultiLan.LoadID("U8.HR.WA.PRSql.frmprpricebatchsel.00001") + "',isnull(aa_columndic.iColPos,0) + 1,0,1,1000,U8LangDefine.LocaleID from U8LangDefine,aa_columndic";
                    // The position is one past the highest-positioned EleAmount% column of
                    // wa_prdetail. If no such column exists, the where clause matches nothing and
                    // no dictionary row is inserted.
                    _strSaveSql += " where ckey + cfld in(select top 1 ckey + cfld from aa_columndic where ckey = 'wa_prdetail' and cfld like 'EleAmount%' and iColPos = (select max(icolpos) from aa_columndic where ckey = 'wa_prdetail' and cfld like 'EleAmount%'));" + "\n" + "\r";
                }
                return SaveExecute(false);
            }
            catch (Exception e)
            {
                rs.Success = false;
                rs.ExceptionMsg = "保存新增项 SaveAddItem " + e.Message;
                return rs;
            }
        }
        /// <summary>
        /// 保存删除项
        /// </summary>
        private Result SaveDelItem(PRItem item)
        {
            // Each formula's xml filter is deleted by its XmlID. The Result returned by this
            // method comes from SaveExecute below, not from these calls.
            Result rs = new Result();
            foreach (Formula fml in item.Formulas)
            {
                rs = _dAHRQuery.DelXmlFilter(fml.XmlID);
            }

            _strSaveSql += " Delete wa_prelement ";
            // Only non-system element rows are deleted because of bissys = 0; the statements that
            // follow carry no such condition.
            _strSaveSql = _strSaveSql + " where celeitemcode = '" + EscapeSql(item.Code) + "' and bissys = 0 ; " + "\n" + "\r";

            // Formula rows are removed for both query classes that FillFieldHashTable reads.
            _strSaveSql += " delete WA_PRQueryResult where ckey = '" + EscapeSql(item.Code) + "' and cqueryclass in('" + QueryClass.IndividualDetail + "','" + QueryClass.CollectivityDetail + "');" + "\n" + "\r";
            _strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA02' and cItemCode ='" + EscapeSql(item.Code) + "';" + "\n" + "\r";
            _strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA03' and cItemCode ='" + EscapeSql(item.Code) + "';" + "\n" + "\r";
            _strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA01' and cItemCode ='" + EscapeSql(item.Code) + "';" + "\n" + "\r";
            // Column settings are removed for both wa_prdetail and wa_pramounttotal.
            _strSaveSql = _strSaveSql + " delete aa_columnset where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(item.Code) + "' ;";
            _strSaveSql = _strSaveSql + " delete aa_columnset where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(item.Code) + "' ;";

            // Reference items also lose the "<code>_code" column in aa_columnset and aa_columndic,
            // matching the extra column added on insert.
            if (item.DataType == (int)PRFieldType.Reference)
            {
                _strSaveSql = _strSaveSql + " delete aa_columnset where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(item.Code) + "_code' ;";
                _strSaveSql = _strSaveSql + " delete aa_columnset where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(item.Code) + "_code' ;";
                _strSaveSql = _strSaveSql + " delete aa_columndic where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(item.Code) + "_code' ;";
                _strSaveSql = _strSaveSql + " delete aa_columndic where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(item.Code) + "_code' ;";
            }

            return SaveExecute(false);
        }
        /// <summary>
        /// 保存修改项
        /// </summary>
        private Result SaveModifyItem(PRItem item)
        {
            // There is no try block here, so an exception, such as a failed cast to
            // clsNormalQuery, reaches the caller as an exception rather than as a failed Result.
            Result rs = new Result();
            foreach (Formula _formula in item.Formulas)
            {
                Formula queryFormula = _formula;
                rs = _dAHRQuery.SetQueryValueToField(ref queryFormula);
                if (rs.Success == false) return rs;
                int XmlID = _formula.XmlID;
                // ModifyXmlFilter may assign a different id through the ref argument, so the value
                // is copied back before SaveFormulaSql uses it.
                rs = _dAHRQuery.ModifyXmlFilter(((clsNormalQuery)_formula.QueryItem).vXml, ref XmlID);
                if (rs.Success == false) return rs;
                _formula.XmlID = XmlID;
            }
            // Only the name, length, decimals, reference object and display order are updated;
            // data type, element type and bissys keep their stored values.
            _strSaveSql = _strSaveSql + " update wa_prelement set celeitemname = N'" + EscapeSql(item.Name) + "',";
            _strSaveSql = _strSaveSql + "idatalength = " + item.DataLength.ToString() + ",";
            _strSaveSql = _strSaveSql + "idatadec = " + item.DataDec.ToString() + ",";
            _strSaveSql = _strSaveSql + "crefobject = '" + EscapeSql(item.RefObject) + "',";
            _strSaveSql = _strSaveSql + "idisplayorder = " + item.DisplayOrder.ToString() + " ";
            _strSaveSql = _strSaveSql + "where celeitemcode = '" + EscapeSql(item.Code) + "' ; " + "\n" + "\r";

            //更新公式
            foreach (Formula fml in item.Formulas)
            {
                // Each formula row is replaced through the delete-then-insert text from
                // SaveFormulaSql.
                _strSaveSql += SaveFormulaSql(fml);
            }

            // These deletes target the _base column tables, unlike the delete path, which uses
            // aa_columnset and aa_columndic.
            _strSaveSql = _strSaveSql + " delete aa_columnset_base where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(item.Code) + "' ;";
            _strSaveSql = _strSaveSql + " delete aa_columnset_base where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(item.Code) + "' ;";

            if (item.DataType == (int)PRFieldType.Reference)
            {
                _strSaveSql = _strSaveSql + " delete aa_columnset_base where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(item.Code) + "_code' ;";
                _strSaveSql = _strSaveSql + " delete aa_columnset_base where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(item.Code) + "_code' ;";
                _strSaveSql = _strSaveSql + " delete aa_columndic_base where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(item.Code) + "_code' ;";
                _strSaveSql = _strSaveSql + " delete aa_columndic_base where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(item.Code) + "_code' ;";

                // The "<code>_code" column is re-inserted into AA_Columndic without LocaleID or
                // the U8LangDefine join. It uses the same caption and the same position rule as on
                // insert.
                _strSaveSql += " insert AA_Columndic  (cKey,cFld,cCaption,iColPos,bMustSel,bdisp,iColWidth)";
                _strSaveSql = _strSaveSql + " select 'wa_prdetail','" + EscapeSql(item.Code) + "_code','" + EscapeSql(item.Name) + "" + MultiLan.MngMultiLan.LoadID("U8.HR.WA.PRSql.frmprpricebatchsel.00001") + "',isnull(aa_columndic.iColPos,0) + 1,0,1,1000 from aa_columndic";
                _strSaveSql += " where ckey + cfld in(select top 1 ckey + cfld from aa_columndic where ckey = 'wa_prdetail' and cfld like 'EleAmount%' and iColPos = (select max(icolpos) from aa_columndic where ckey = 'wa_prdetail' and cfld like 'EleAmount%'));" + "\n" + "\r";
            }

            return SaveExecute(false);
        }

        /// <summary>
        /// Returns text that deletes the formula row for this (code, query class) pair and then
        /// inserts it again, so repeated saves leave a single row. cSql and cSqlGroup are written
        /// as empty strings.
        /// </summary>
        private string SaveFormulaSql(Formula fml)
        {
            string strSql = "";
            strSql = " delete WA_PRQueryResult where ckey = '" + EscapeSql(fml.Code) + "' and cqueryclass = '" + EscapeSql(fml.QueryClass) + "'; ";
            strSql += " insert into wa_prqueryresult (cqueryclass,ckey,iCalculateOrder,iXmlID,iJoinMethod,bRepeat,iStatWay,nContent,cSql,cSqlGroup) ";
            strSql += " values('" + EscapeSql(fml.QueryClass) + "','" + EscapeSql(fml.Code) + "'," + fml.CalculateOrder.ToString() + "," + fml.XmlID.ToString() + "," + fml.JoinMethod + ", ";
            if (fml.Repeat)
                strSql += "1,";
            else
                strSql += "0,";
            // Content doubles its own quotes; for example, a'b is written as N'a''b'. Repeat
            // becomes 1 or 0.
            strSql += "" + fml.StatWay + ",N'" + fml.Content.Replace("'", "''") + "','','' ); ";
            return strSql;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal. Null stays null,
        /// which C# concatenation turns into empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// 检查某公式值是否和字段类型相匹配
        /// </summary>
        /// <param name="fld"></param>
        /// <returns></returns>
        public Result CheckQueryDataType(PRItem fld)
        {
            // Starts as success, so an item with no formulas passes. Checking stops at the first
            // formula that fails.
            Result rs = new Result();
            rs.Success = true;
            Formula queryFormula;
            foreach (Formula fml in fld.Formulas)
            {
                queryFormula = fml;
                rs = _dAHRQuery.SetQueryValueToField(ref queryFormula);
                if (!rs.Success) return rs;
                // SqlPart is rebuilt from the query before its result type is read below.
                fml.SqlPart = _dAHRQuery.GetQueryItem(ref queryFormula);
                // For numeric fields an integer query always fits, while a numeric query fits only
                // a UserDefNumeric field. For example, an Integer field whose query returns
                // eumNumeric fails with the dapritem.00045 text. A formula with empty Content is
                // never type-checked.
                if ((fld.DataType == (int)PRFieldType.UserDefNumeric || fld.DataType == (int)PRFieldType.Integer) && fml.Content != "")
                {
                    eumRptDataType queryDataType = ((clsSqlPart)fml.SqlPart).iDataType;
                    if (queryDataType == eumRptDataType.eumInteger || (queryDataType == eumRptDataType.eumNumeric && fld.DataType == (int)PRFieldType.UserDefNumeric))
                    {
                        rs.Success = true;
                    }
                    else
                    {
                        rs.Success = false;
                        if (fld.DataType == (int)PRFieldType.UserDefNumeric)
                            rs.ErrMsg = fld.Name + MultiLan.MngMultiLan.LoadID("U8.HR.WA.DAL.dapritem.00044");
                        else
                            rs.ErrMsg = fld.Name + MultiLan.MngMultiLan.LoadID("U8.HR.WA.DAL.dapritem.00045");
                    }
                }
                else if ((fld.DataType == (int)PRFieldType.String || fld.DataType == (int)PRFieldType.Reference) && fml.Content != "")
                {
                    // String and Reference fields reject the six listed result types and accept
                    // every other type.
                    switch (((clsSqlPart)fml.SqlPart).iDataType)
                    {
                        case eumRptDataType.eumBinary:
                        case eumRptDataType.eumDate:
                        case eumRptDataType.eumDatetime:
                        case eumRptDataType.eumImage:
                        case eumRptDataType.eumMoney:
                        case eumRptDataType.eumVariant:
                            rs.Success = false;
                            if (fld.DataType == (int)PRFieldType.String)
                                rs.ErrMsg = fld.Name + MultiLan.MngMultiLan.LoadID("U8.HR.WA.DAL.dapritem.00046");
                            else
                                rs.ErrMsg = fld.Name + MultiLan.MngMultiLan.LoadID("U8.HR.WA.DAL.dapritem.00047");
                            break;
                        default:
                            rs.Success = true;
                            break;
                    }
                }
                else
                {
                    rs.Success = true;
                }
                // On failure the formula's query is discarded: SqlPart is set to null and
                // QueryItem becomes a fresh clsNormalQuery, so the caller's formula no longer
                // holds the rejected query.
                if (rs.Success == false)
                {
                    fml.SqlPart = null;
                    fml.QueryItem = _dAHRQuery.GetNewClsNormalQuery();
                    return rs;
                }
            }
            return rs;

        }
        /// <summary>
        /// 提供给前端用，创建一个HRQuery的clsNormalQuery
        /// </summary>
        /// <returns></returns>
        public clsNormalQuery GetNewClsNormalQuery()
        {
            // Delegates to the shared _dAHRQuery helper.
            return _dAHRQuery.GetNewClsNormalQuery();
        }

    }
}

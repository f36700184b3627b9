/*
 * Reads and saves the custom project elements stored in wa_prelement, together with the
 * voucher-item, column-dictionary and physical-column changes each element needs. GetPRField
 * builds one select, optionally narrowed by a caller-supplied predicate, and FillFieldHashTable
 * turns the rows into PRElement objects. SavePRField opens a transaction on MngDataAccess's
 * connection and walks the elements in order. For each one, SaveAddElement, SaveModifyElement or
 * SaveDelElement appends statements to the shared _strSaveSql buffer and hands them to
 * SaveExecute; _hrXTGL then adds, changes or drops the matching columns in several tables. The
 * first failure rolls everything back; after a commit the two vouchers are updated when any
 * element was touched.
 */
using System;
using ADODB;

using EVVOLIN.HR.PR.Model;

namespace EVVOLIN.HR.PR.DAL
{
	/// <summary>
	/// 项目自定义元素
	/// </summary>
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	public class DAPRElement:DAPRFieldBaseClass
	{
		public DAPRElement()
		{
		}

		/// <summary>
		/// 获取所有可用的项目元素
		/// </summary>
		/// <param name="fields">返回的项目元素</param>
		/// <returns>执行结果</returns>
        public override Result GetPRField(out PRFields fields)
		{
			// Passes an empty condition, and the overload appends " and ..." only for a non-empty
			// string, so this returns every row that passes the fixed iEleType filter.
			return GetPRField("",out fields);
		}
		/// <summary>
		/// 获取满足条件的项目属性
		/// </summary>
		/// <param name="sqlWhere">条件</param>
		/// <param name="fields">返回的项目元素</param>
		/// <returns>执行结果</returns>
		public override Result GetPRField(string sqlWhere,out PRFields fields)
		{
			// sqlWhere must not be null: its Length is read before the try block, so a null
			// argument throws to the caller instead of producing a failed Result.
			string sql;
            Result result = new Result();
            sql = "select cEleItemCode,cEleItemName,iDataType,iDataLength,iDataDec,iEleType,";
            // The left join keeps elements that have no associate row, and isnull supplies
            // defaults for them. For example, an element whose iAssID is NULL comes back with
            // iAssID -1 and empty cAssTable, cAssItem, cAssSql, cAssEle and cManufactureFld, which
            // FillFieldHashTable relies on when it parses iAssID.
            sql += "cRefObject,cManufacture,bIsSys,bIsUsed,iDisplayOrder,isnull(iAssID,-1) as iAssID,isnull(cAssTable,'') as cAssTable,isnull(cAssItem,'') as cAssItem,isnull(cAssSql,'') as cAssSql,isnull(cAssEle,'') as cAssEle,isnull(cManufactureFld,'') as cManufactureFld from WA_PRElement left join WA_PRAssociate on WA_PRAssociate.id = WA_PRElement.iAssID where iEleType in(1,2,3,5) "; //获取厂家字段名字
            // The condition is inserted as raw SQL text after "and", for example " ieletype = 1 ".
            // It is not wrapped in parentheses, so in a condition containing OR the AND binds only
            // to its first term.
            if (sqlWhere.Length > 0)
				sql = sql+" and "+sqlWhere;
			// Rows are returned in display order, and PRFields keeps the order in which they are
			// added, so callers such as GetElementStantardOrder see elements in that order.
			sql += " order by iDisPlayOrder ";
			
			try 
			{
				// FillFieldHashTable rethrows parse errors, so a bad row lands in the catch below
				// as well.
				ADODB.Recordset rd = MngDataAccess.ExecuteReader(sql);
                fields = FillFieldHashTable(rd);
                result.Success = true;
                return result;
			}
			catch(Exception ex)
			{
                // The out parameter must be assigned on every path. On failure it is null, so
                // callers have to check Success before using fields.
                fields = null;
                result.ExceptionMsg = "执行sql语句：" + sql + "时出错,错误信息：" + ex.Message;
				result.Success = false;
				return result;
			}
		}
        /// <summary>
        /// 保存对项目自定义元素属性的操作
        /// </summary>
        /// <param name="pRElements">要保存的操作</param>
        /// <returns>执行结果</returns>
		public override  Result SavePRField(PRFields pRElements)
		{
            // The flag is reset on each call so that the voucher rebuild at the end reflects only
            // the elements handled in this call.
            Result result = new Result();
            _isRebuildVoucher = false;
			try
			{
				// If the transaction cannot be started, the method returns before any SQL has run
				// and nothing needs to be rolled back.
				MngDataAccess.U8Cnn.BeginTrans();
			}
			catch(Exception ex)
			{
                result.Success = false;
                result.ExceptionMsg = "启动事务时出错 SavePRElement，" + ex.Message;
                return result;
			}
                
            // Elements are processed in collection order, and the first failure rolls back all
            // earlier elements in the same call, so a batch is applied completely or not at all.
            foreach (PRElement ele in pRElements)
			{
				switch(ele.Operate)
				{
					case OperateType.Add:
                        // The row-level SQL runs first, and columns are added only if it succeeds.
                        // The flag is set even when this step fails, but that path rolls back and
                        // returns before the flag is read.
                        result = SaveAddElement(ele);
                        _isRebuildVoucher = true;
                        if (result.Success)
                        {
                            // Element, Price and Associate types get the new column in
                            // _tablePrice, _tableDetail and _tableWGDetail. Each AddField runs
                            // only if the previous one succeeded, so result carries the first
                            // failure.
                            switch (ele.EleType)
                            {
                                case (int)ElementType.Element:
                                    result = _hrXTGL.AddField(ele, _tablePrice);
                                    if (result.Success)
                                        result = _hrXTGL.AddField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.AddField(ele, _tableWGDetail);
                                    break;
                                case (int)ElementType.Price:
                                    result = _hrXTGL.AddField(ele, _tablePrice);
                                    if (result.Success)
                                        result = _hrXTGL.AddField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.AddField(ele, _tableWGDetail);
                                    break;
                                case (int)ElementType.Associate:
                                    result = _hrXTGL.AddField(ele, _tablePrice);
                                    if (result.Success)
                                        result = _hrXTGL.AddField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.AddField(ele, _tableWGDetail);
                                    break;
                                // Every other element type skips _tablePrice. For example, an
                                // element with DataType Integer gets columns in four tables
                                // (detail, WG detail, amount, WG amount), while one with DataType
                                // String gets columns in only the two detail tables.
                                default:
                                    result = _hrXTGL.AddField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.AddField(ele, _tableWGDetail);
                                    if (result.Success && (ele.DataType == (int)PRFieldType.Integer || ele.DataType == (int)PRFieldType.UserDefNumeric))
                                    {
                                        result = _hrXTGL.AddField(ele, _tableAmount);
                                        if (result.Success)
                                            result = _hrXTGL.AddField(ele, _tableWGAmount);
                                    }
                                    break;
                            }
                            // This runs after the column switch whether or not the AddField calls
                            // succeeded; any failure they left in result is caught by the check
                            // after the outer switch.
                            InitFieldColWidth(ele);
                        }
						break;
					case OperateType.Modify:
                        // Modify mirrors Add, using ModifyField on the same tables. In the default
                        // branch the numeric test is repeated for each amount table, which has the
                        // same effect as the nested block in Add.
                        result = SaveModifyElement(ele);
                        _isRebuildVoucher = true;
                        if (result.Success)
                        {
                            switch (ele.EleType)
                            {
                                case (int)ElementType.Element:
                                    result = _hrXTGL.ModifyField(ele, _tablePrice);
                                    if (result.Success)
                                        result = _hrXTGL.ModifyField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.ModifyField(ele, _tableWGDetail);
                                    break;
                                case (int)ElementType.Price:
                                    result = _hrXTGL.ModifyField(ele, _tablePrice);
                                    if (result.Success)
                                        result = _hrXTGL.ModifyField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.ModifyField(ele, _tableWGDetail);
                                    break;
                                case (int)ElementType.Associate:
                                    result = _hrXTGL.ModifyField(ele, _tablePrice);
                                    if (result.Success)
                                        result = _hrXTGL.ModifyField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.ModifyField(ele, _tableWGDetail);
                                    break;
                                default:
                                    // The second test also needs result.Success, so _tableWGAmount
                                    // is not touched once the _tableAmount change has failed.
                                    result = _hrXTGL.ModifyField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.ModifyField(ele, _tableWGDetail);
                                    if (result.Success && (ele.DataType == (int)PRFieldType.Integer || ele.DataType == (int)PRFieldType.UserDefNumeric))
                                        result = _hrXTGL.ModifyField(ele, _tableAmount);
                                    if (result.Success && (ele.DataType == (int)PRFieldType.Integer || ele.DataType == (int)PRFieldType.UserDefNumeric))
                                        result = _hrXTGL.ModifyField(ele, _tableWGAmount);
                                    break;
                            }
                            InitFieldColWidth(ele);
                        }
						break;
					case OperateType.Del:
                        // Delete removes the rows first and then the columns. Unlike Add and
                        // Modify, it does not call InitFieldColWidth.
                        result = SaveDelElement(ele);
                        _isRebuildVoucher = true;
                        if (result.Success)
                        {
                            switch (ele.EleType)
                            {
                                case (int)ElementType.Element:
                                    result = _hrXTGL.DeleteField(ele, _tablePrice);
                                    if (result.Success)
                                        result = _hrXTGL.DeleteField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.DeleteField(ele, _tableWGDetail);
                                    break;
                                case (int)ElementType.Price:
                                    result = _hrXTGL.DeleteField(ele, _tablePrice);
                                    if (result.Success)
                                        result = _hrXTGL.DeleteField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.DeleteField(ele, _tableWGDetail);
                                    break;
                                case (int)ElementType.Associate:
                                    result = _hrXTGL.DeleteField(ele, _tablePrice);
                                    if (result.Success)
                                        result = _hrXTGL.DeleteField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.DeleteField(ele, _tableWGDetail);
                                    break;
                                default:
                                    // The table set matches the one Add uses for the same type, so
                                    // every column created by Add is dropped here.
                                    result = _hrXTGL.DeleteField(ele, _tableDetail);
                                    if (result.Success)
                                        result = _hrXTGL.DeleteField(ele, _tableWGDetail);
                                    if (result.Success && (ele.DataType == (int)PRFieldType.Integer || ele.DataType == (int)PRFieldType.UserDefNumeric))
                                        result = _hrXTGL.DeleteField(ele, _tableAmount);
                                    if (result.Success && (ele.DataType == (int)PRFieldType.Integer || ele.DataType == (int)PRFieldType.UserDefNumeric))
                                        result = _hrXTGL.DeleteField(ele, _tableWGAmount);
                                    break;
                            }
                        }
						break;
					// Any other Operate value counts as success without running SQL, so it neither
					// stops the loop nor sets the rebuild flag.
					default:
                        result.Success = true;
						break;
				}
                // This rollback covers both the row SQL and the column changes of all earlier
                // elements, and the early return skips the commit and the voucher update.
                if (!result.Success)
				{
					MngDataAccess.U8Cnn.RollbackTrans();
                    return result;
				}
			}
            // Runs once after all elements. Its Result alone decides between commit and rollback.
            result = SaveExecute(true);
            if (!result.Success)
			{
				MngDataAccess.U8Cnn.RollbackTrans();
			}
			else
			{
				MngDataAccess.U8Cnn.CommitTrans();
			}
            // The voucher updates run after the commit, outside the transaction. If they fail,
            // that failure is returned, but the committed element changes stay.
            if (result.Success)
            {
                if (_isRebuildVoucher)
                {
                    // Both vouchers are updated in turn, and the second is updated only if the
                    // first succeeded.
                    result = _hrXTGL.UpdateHRVoucher(_vchIDElement);
                    if (result.Success)
                        result = _hrXTGL.UpdateHRVoucher(_vchIDWGElement);
                }
            }
            return result;            
		}
		/// <summary>
		/// 保存添加对项目属性的操作
		/// </summary>
		/// <param name="ele"></param>
		/// <returns></returns>
		private Result SaveAddElement(PRElement ele)
		{
			// Text values pass through EscapeSql, and names use N'' literals so that Unicode text
			// is kept. Numeric values, including an AssID of -1, are written straight from
			// ToString.
			_strSaveSql += " insert into  wa_prelement(celeitemcode,celeitemname,idatatype,idatalength,";
            _strSaveSql += "idatadec,ieletype,crefobject,cmanufacture,bissys,bisused,idisplayorder,iAssID,cManufactureFld) ";
			_strSaveSql += "values('"+EscapeSql(ele.Code)+"',N'"+EscapeSql(ele.Name)+"',"+ele.DataType.ToString()+",";
			_strSaveSql+=ele.DataLength.ToString()+","+ele.DataDec.ToString()+",";
            _strSaveSql += ele.EleType.ToString() + ",'" + EscapeSql(ele.RefObject) + "',N'" + EscapeSql(ele.Manufacture) + "'," + ele.IsSys.ToString() + ",";
            _strSaveSql += ele.IsUsed.ToString() + "," + ele.DisplayOrder.ToString() + "," + ele.AssID + ",N'" + EscapeSql(ele.ManuFactureFld) + "');" + "\n" + "\r";
			//分类计算公式参数使用 参数弄成公式计算类型时才往hr_bd_voucheritem添加基础数据
			if(ele.IsUsed == 0 || ele.EleType == (int)ElementType.Quantity || ele.EleType == (int)ElementType.Associate )
			{
				// These two rows (WA02 and WA06) are the only voucher items that SaveModifyElement
				// deletes and re-adds under the same three-way condition, which keeps them
				// consistent across edits.
				_strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
				_strSaveSql += "values('WA02','wa_prdetail',NULL,'"+EscapeSql(ele.Code)+"',4);" + "\n" + "\r";
				_strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
				_strSaveSql += "values('WA06','wa_prwgdetail',NULL,'"+EscapeSql(ele.Code)+"',4);" + "\n" + "\r";
			}
			// The WA01, WA03, WA05 and WA07 rows are added for every new element. SaveDelElement
			// removes all six business IDs.
			_strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
            _strSaveSql += "values('WA01','wa_prdetail',NULL,'" + EscapeSql(ele.Code) + "',4);" + "\n" + "\r";
			_strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
            _strSaveSql += "values('WA03','wa_prdetail',NULL,'" + EscapeSql(ele.Code) + "',4);" + "\n" + "\r";
			_strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
            _strSaveSql += "values('WA05','wa_prwgdetail',NULL,'" + EscapeSql(ele.Code) + "',4);" + "\n" + "\r";
			_strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
            _strSaveSql += "values('WA07','wa_prwgdetail',NULL,'" + EscapeSql(ele.Code) + "',4);" + "\n" + "\r";
			if(ele.IsUsed == 1 && ele.DataType == (int)PRFieldType.Reference)
			{
                // Only used Reference elements of type Element or Associate get an extra display
                // column, named Code plus "_code", under each of the three column keys.
                if (ele.EleType == (int)ElementType.Element || ele.EleType == (int)ElementType.Associate )
                {
                    _strSaveSql += " insert AA_Columndic_Base  (cKey,cFld,cCaption,iColPos,bMustSel,bdisp,iColWidth,LocaleID)";
                    // The select finds the highest iColPos for the key, ignoring EleAmount columns
                    // and bIsAudit, and places the new column one position later. For example, a
                    // maximum of 12 gives 13, with width 1000 and one row for each LocaleID in the
                    // cross-joined table. If no qualifying column exists, the subquery is empty
                    // and nothing is inserted, since isnull only covers a NULL position.
                    _strSaveSql += " select 'wa_prdetail','" + EscapeSql(ele.Code) + "_code','" + EscapeSql(ele.Name) + MultiLan.MngMultiLan.LoadID("U8.HR.WA.PRSql.frmprpricebatchsel.00001") + "',isnull(aa_columndic.iColPos,0) + 1,0,1,1000,U8LangDefine.LocaleID from U8LangDefine,aa_columndic where ckey + cfld in(select top 1 ckey + cfld from aa_columndic where ckey = 'wa_prdetail' and cfld not like 'EleAmount%' and iColPos = (select max(icolpos) from aa_columndic where ckey = 'wa_prdetail' and not cfld like 'EleAmount%' and cfld <> 'bIsAudit'));" + "\n" + "\r"; //添加当前排序前一列显示
                    _strSaveSql += " insert AA_Columndic_Base  (cKey,cFld,cCaption,iColPos,bMustSel,bdisp,iColWidth,LocaleID)";
                    _strSaveSql += " select 'wa_prwgdetail','" + EscapeSql(ele.Code) + "_code','" + EscapeSql(ele.Name) + MultiLan.MngMultiLan.LoadID("U8.HR.WA.PRSql.frmprpricebatchsel.00001") + "',isnull(aa_columndic.iColPos,0) + 1,0,1,1000,U8LangDefine.LocaleID from U8LangDefine,aa_columndic where ckey + cfld in(select top 1 ckey + cfld from aa_columndic where ckey = 'wa_prwgdetail' and cfld not like 'EleAmount%' and iColPos = (select max(icolpos) from aa_columndic where ckey = 'wa_prwgdetail' and not cfld like 'EleAmount%' and cfld <> 'bIsAudit'));" + "\n" + "\r"; //添加当前排序前一列显示
                    _strSaveSql += " insert AA_Columndic_Base  (cKey,cFld,cCaption,iColPos,bMustSel,bdisp,iColWidth,LocaleID)";
                    _strSaveSql += " select 'wa_prprice','" + EscapeSql(ele.Code) + "_code','" + EscapeSql(ele.Name) + MultiLan.MngMultiLan.LoadID("U8.HR.WA.PRSql.frmprpricebatchsel.00001") + "',isnull(aa_columndic.iColPos,0) + 1,0,1,1000,U8LangDefine.LocaleID from U8LangDefine,aa_columndic where ckey + cfld in(select top 1 ckey + cfld from aa_columndic where ckey = 'wa_prprice' and cfld not like 'EleAmount%' and iColPos = (select max(icolpos) from aa_columndic where ckey = 'wa_prprice' and not cfld like 'EleAmount%' and cfld <> 'bIsAudit'));" + "\n" + "\r"; //添加当前排序前一列显示
                }
			}
            // The accumulated statements are handed to SaveExecute, and its Result decides whether
            // SavePRField goes on to the column changes for this element.
            return SaveExecute(false);
		}
		/// <summary>
		/// 保存删除项目属性的操作
		/// </summary>
		/// <param name="ele"></param>
		/// <returns></returns>
		private Result SaveDelElement(PRElement ele)
		{
			// The bissys = 0 guard keeps system element rows, but the voucher-item and
			// column-setting deletes that follow do not check bissys.
			_strSaveSql += " Delete wa_prelement ";
			_strSaveSql += "where celeitemcode = '"+EscapeSql(ele.Code)+"' and bissys = 0; " + "\n" + "\r";
			_strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA02' and cItemCode ='" + EscapeSql(ele.Code) + "';" + "\n" + "\r";
			_strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA03' and cItemCode ='" + EscapeSql(ele.Code) + "';" + "\n" + "\r";
			_strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA01' and cItemCode ='" + EscapeSql(ele.Code) + "';" + "\n" + "\r";
			_strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA06' and cItemCode ='" + EscapeSql(ele.Code) + "';" + "\n" + "\r";
			_strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA07' and cItemCode ='" + EscapeSql(ele.Code) + "';" + "\n" + "\r";
			_strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA05' and cItemCode ='" + EscapeSql(ele.Code) + "';" + "\n" + "\r";
			// Quantity elements keep their wa_prprice setting and have a wa_pramounttotal setting
			// removed instead, which matches the tables in which their columns appear.
			if (ele.EleType != (int)ElementType.Quantity)
				_strSaveSql += " delete aa_columnset_base where ckey = 'wa_prprice' and cfld = '" + EscapeSql(ele.Code) + "' ;";
            _strSaveSql += " delete aa_columnset_base where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(ele.Code) + "' ;";
            _strSaveSql += " delete aa_columnset_base where ckey = 'wa_prwgdetail' and cfld = '" + EscapeSql(ele.Code) + "' ;";
            if (ele.EleType == (int)ElementType.Quantity)
                _strSaveSql += " delete aa_columnset_base where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(ele.Code) + "' ;";
			// This undoes the "_code" column that Add inserted. It checks neither IsUsed nor
			// EleType, so it also clears a column created when those values were different.
			if(ele.DataType == (int)PRFieldType.Reference)
			{
				_strSaveSql += " delete aa_columnset_base where ckey = 'wa_prprice' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
				_strSaveSql += " delete aa_columndic_base where ckey = 'wa_prprice' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
                _strSaveSql += " delete aa_columnset_base where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
                _strSaveSql += " delete aa_columndic_base where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
                _strSaveSql += " delete aa_columnset_base where ckey = 'wa_prwgdetail' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
                _strSaveSql += " delete aa_columndic_base where ckey = 'wa_prwgdetail' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
			}
            return SaveExecute(false);
		}
		/// <summary>
		/// 保存修改对项目属性的操作
		/// </summary>
		/// <param name="ele"></param>
		/// <returns></returns>
		private Result SaveModifyElement(PRElement ele)
		{
			//celeitemname,cmanufacture字段支持更改
			_strSaveSql += " update wa_prelement set celeitemname = N'"+EscapeSql(ele.Name)+"',";
			// Together with the line above, the update rewrites every stored attribute except
			// idatatype and bissys. celeitemcode is used only to select the row.
			_strSaveSql += "idatalength = "+ele.DataLength.ToString()+",";
			_strSaveSql += "idatadec = "+ele.DataDec.ToString()+",ieletype = "+ele.EleType.ToString()+",";
            _strSaveSql += "crefobject = '" + EscapeSql(ele.RefObject) + "',cmanufacture = N'" + EscapeSql(ele.Manufacture) + "',";
            _strSaveSql += "bisused = " + ele.IsUsed.ToString() + ",idisplayorder = " + ele.DisplayOrder.ToString() + ", ";
            _strSaveSql += "iAssID = " + ele.AssID + ",cManufactureFld = N'" + EscapeSql(ele.ManuFactureFld) + "' ";
			_strSaveSql += "where celeitemcode = '"+EscapeSql(ele.Code)+"' ; " + "\n" + "\r";
			// Only WA02 and WA06 are removed here; they are re-added at the end if the condition
			// still holds. For example, changing IsUsed from 1 to 0 on an Element adds both rows,
			// and changing it back removes them.
			_strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA02' and cItemCode ='" + EscapeSql(ele.Code) + "';" + "\n" + "\r";
			_strSaveSql += " delete hr_bd_voucheritem where cBusinessID = 'WA06' and cItemCode ='" + EscapeSql(ele.Code) + "';" + "\n" + "\r";
			// Modify clears column settings in aa_columnset, while Delete uses aa_columnset_base.
			if(ele.EleType != (int)ElementType.Quantity)
				_strSaveSql += " delete aa_columnset where ckey = 'wa_prprice' and cfld = '" + EscapeSql(ele.Code) + "' ;";
            _strSaveSql += " delete aa_columnset where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(ele.Code) + "' ;";
            _strSaveSql += " delete aa_columnset where ckey = 'wa_prwgdetail' and cfld = '" + EscapeSql(ele.Code) + "' ;";
			if(ele.EleType == (int)ElementType.Quantity)
                _strSaveSql += " delete aa_columnset where ckey = 'wa_pramounttotal' and cfld = '" + EscapeSql(ele.Code) + "' ;";
			// The "_code" column is deleted before the insert below re-adds it, so an edit never
			// leaves two copies. When it is re-added, its position is recomputed from the current
			// maximum.
			if(ele.DataType == (int)PRFieldType.Reference)
			{
				_strSaveSql += " delete aa_columnset_base where ckey = 'wa_prprice' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
				_strSaveSql += " delete aa_columndic_base where ckey = 'wa_prprice' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
                _strSaveSql += " delete aa_columnset_base where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
                _strSaveSql += " delete aa_columndic_base where ckey = 'wa_prdetail' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
                _strSaveSql += " delete aa_columnset_base where ckey = 'wa_prwgdetail' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
                _strSaveSql += " delete aa_columndic_base where ckey = 'wa_prwgdetail' and cfld = '" + EscapeSql(ele.Code) + "_code' ;";
			}
			if(ele.IsUsed == 1 && ele.DataType == (int)PRFieldType.Reference)
			{
                if (ele.EleType == (int)ElementType.Element || ele.EleType == (int)ElementType.Associate )
                {
                    _strSaveSql += " insert AA_Columndic_Base  (cKey,cFld,cCaption,iColPos,bMustSel,bdisp,iColWidth,LocaleID)";
                    _strSaveSql += " select 'wa_prdetail','" + EscapeSql(ele.Code) + "_code','" + EscapeSql(ele.Name) + MultiLan.MngMultiLan.LoadID("U8.HR.WA.PRSql.frmprpricebatchsel.00001") + "',isnull(aa_columndic.iColPos,0) + 1,0,1,1000,U8LangDefine.LocaleID from U8LangDefine,aa_columndic where ckey + cfld in(select top 1 ckey + cfld from aa_columndic where ckey = 'wa_prdetail' and cfld not like 'EleAmount%' and iColPos = (select max(icolpos) from aa_columndic where ckey = 'wa_prdetail' and not cfld like 'EleAmount%' and cfld <> 'bIsAudit'));" + "\n" + "\r"; //添加当前排序前一列显示
                    _strSaveSql += " insert AA_Columndic_Base  (cKey,cFld,cCaption,iColPos,bMustSel,bdisp,iColWidth,LocaleID)";
                    _strSaveSql += " select 'wa_prwgdetail','" + EscapeSql(ele.Code) + "_code','" + EscapeSql(ele.Name) + MultiLan.MngMultiLan.LoadID("U8.HR.WA.PRSql.frmprpricebatchsel.00001") + "',isnull(aa_columndic.iColPos,0) + 1,0,1,1000,U8LangDefine.LocaleID from U8LangDefine,aa_columndic where ckey + cfld in(select top 1 ckey + cfld from aa_columndic where ckey = 'wa_prwgdetail' and cfld not like 'EleAmount%' and iColPos = (select max(icolpos) from aa_columndic where ckey = 'wa_prwgdetail' and not cfld like 'EleAmount%' and cfld <> 'bIsAudit'));" + "\n" + "\r"; //添加当前排序前一列显示
                    _strSaveSql += " insert AA_Columndic_Base  (cKey,cFld,cCaption,iColPos,bMustSel,bdisp,iColWidth,LocaleID)";
                    _strSaveSql += " select 'wa_prprice','" + EscapeSql(ele.Code) + "_code','" + EscapeSql(ele.Name) + MultiLan.MngMultiLan.LoadID("U8.HR.WA.PRSql.frmprpricebatchsel.00001") + "',isnull(aa_columndic.iColPos,0) + 1,0,1,1000,U8LangDefine.LocaleID from U8LangDefine,aa_columndic where ckey + cfld in(select top 1 ckey + cfld from aa_columndic where ckey = 'wa_prprice' and cfld not like 'EleAmount%' and iColPos = (select max(icolpos) from aa_columndic where ckey = 'wa_prprice' and not cfld like 'EleAmount%' and cfld <> 'bIsAudit'));" + "\n" + "\r"; //添加当前排序前一列显示
                }
			}
			//分类计算公式参数使用 参数被改成用于公式计算时往hr_bd_voucheritem添加基础数据  
			if(ele.EleType == (int)ElementType.Quantity || ele.IsUsed == 0 || ele.EleType == (int)ElementType.Associate)
			{
				_strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
				_strSaveSql += "values('WA02','wa_prdetail',NULL,'"+EscapeSql(ele.Code)+"',4);" + "\n" + "\r";
				_strSaveSql += " insert into hr_bd_voucheritem ([cBusinessID],[cTableCode],[iVoucherState],[cItemCode],[iItemState])";
				_strSaveSql += "values('WA06','wa_prwgdetail',NULL,'"+EscapeSql(ele.Code)+"',4);" + "\n" + "\r";
			}
            return SaveExecute(false);
		}
		/// <summary>
		/// 判断是否可以修改项目属性
		/// </summary>
		/// <param name="ele"></param>
		/// <returns></returns>
		public Result ElementUsedInPrice(PRElement ele)
		{
			// Success is false when at least one wa_prprice row holds a value in the element's
			// column. For example, a numeric element holding 3.5 in any row gives a count above 0
			// and Success false, with no message set.
			Result result =new Result();
			string sql ;
			switch (ele.DataType)
			{
				case (int)PRFieldType.String:
					// String and Reference columns are compared with the empty string, and every
					// other data type is compared with 0. SqlName brackets the code so that it is
					// read as a column name.
					sql = "select 1 from wa_prprice where isnull(" + SqlName(ele.Code) + ",'') <> ''" ;
					break;
				case (int)PRFieldType.Reference:
					sql = "select 1 from wa_prprice where isnull(" + SqlName(ele.Code) + ",'') <> ''" ;
					break;
				default:
					sql = "select 1 from wa_prprice where isnull(" + SqlName(ele.Code) + ",0) <> 0" ;
					break;
			}
			
			try 
			{
				if(MngDataAccess.ExecuteReadRow(sql) > 0 )
					result.Success = false;
                else
                    result.Success = true;
				return result;
			}
			catch(System.Data.SqlClient.SqlException ex)
			{
				result.Success = false;
                result.ExceptionMsg = "执行sql语句：" + sql + "时出错,错误信息：" + ex.Message;
				return result;
			}
		}
		/// <summary>
        /// 将记录集填充到FieldHashTable中
		/// </summary>
		/// <param name="rd">记录集</param>
		/// <returns></returns>
        protected override PRFields FillFieldHashTable(ADODB.Recordset rd)
		{
			// An empty recordset, where EOF and BOF are both true, gives an empty PRFields rather
			// than null. The recordset must contain every column named below, as the GetPRField
			// select provides.
			try
			{
                PRFields htable = new PRFields();
				if(!rd.EOF && !rd.BOF)
				{
					rd.MoveFirst();  
					while(!rd.EOF)
					{
						PRElement ele = new PRElement();
						// Codes are lowercased, so later comparisons and the sort list built from
						// them use lowercase names.
						ele.Code = rd.Fields["cEleItemCode"].Value.ToString().ToLower();
						ele.Name = rd.Fields["cEleItemName"].Value.ToString();
                        // Int16.Parse throws on a NULL value, which becomes an empty string, and
                        // on values outside the Int16 range. The catch rethrows, and GetPRField
                        // turns that into a failed Result.
                        ele.DataType = Int16.Parse(rd.Fields["iDataType"].Value.ToString());
                        ele.DataLength = Int16.Parse(rd.Fields["iDataLength"].Value.ToString());
                        ele.DataDec = Int16.Parse(rd.Fields["iDataDec"].Value.ToString());
                        ele.EleType = Int16.Parse(rd.Fields["iEleType"].Value.ToString());
						ele.RefObject = rd.Fields["cRefObject"].Value.ToString();
						ele.Manufacture = rd.Fields["cManufacture"].Value.ToString();
                        ele.ManuFactureFld = rd.Fields["cManufactureFld"].Value.ToString();
						// The bit column is read through its text. Only "True" gives 1, and false
						// or NULL gives 0.
						if(rd.Fields["bIsSys"].Value.ToString() == "True")
						{
							ele.IsSys = 1;
						}
						else
						{
							ele.IsSys = 0;
						}
						if(rd.Fields["bIsUsed"].Value.ToString() == "True")
						{
							ele.IsUsed = 1;
						}
						else
						{
							ele.IsUsed = 0;
						}
						ele.DisplayOrder = int.Parse(rd.Fields["iDisplayOrder"].Value.ToString());
						ele.AssTable = rd.Fields["cAssTable"].Value.ToString();
						ele.AssItem = rd.Fields["cAssItem"].Value.ToString();
						ele.AssSql = rd.Fields["cAssSql"].Value.ToString();
						// This parse relies on the isnull(iAssID,-1) in the select, so elements
						// without an associate parse as -1.
						ele.AssID = int.Parse(rd.Fields["iAssID"].Value.ToString());
						ele.AssEle = rd.Fields["cAssEle"].Value.ToString();
						htable.Add(ele);
						rd.MoveNext();
					}
				}
				rd.Close();
				return htable;
			}
			catch(Exception ex)
			{
				throw ex;
			}
        }
        /// <summary>
        /// 获取原因记录集
        /// </summary>
        /// <returns>原因数据表</returns>
        public PRTableData GetReason()
        {
            PRTableData htable = new PRTableData();
            // There is no try/catch here, so a failing query throws to the caller. No matching
            // rows give an empty table.
            string sql = "select cReasonCode,cReasonName from reason where iReasontype = 14";
            ADODB.Recordset rd = MngDataAccess.ExecuteReader(sql);
            if (!rd.EOF && !rd.BOF)
            {
                rd.MoveFirst();
                while (!rd.EOF)
                {
                    Reason reason = new Reason();
                    reason.ReasonCode = rd.Fields["cReasonCode"].Value.ToString();
                    reason.ReasonName = rd.Fields["cReasonName"].Value.ToString();
                    htable.Add(reason);
                    rd.MoveNext();
                }
            }
            rd.Close();
            return htable;
        }

        /// <summary>
        /// 判断是否设置初始启用期
        /// </summary>
        /// <returns>true设置 false未设置</returns>
        public bool FCIsStart()
        {
            // cvalue is compared as text with '1900-01-01'.
            string sql = "select 1 from accinformation where csysid = 'fc' and cname = 'dFCFirstDate'" +
                "and cvalue > '1900-01-01'";
            long rowCount = MngDataAccess.ExecuteReadRow(sql);
            // The answer depends only on whether ExecuteReadRow returns -1: any other count,
            // including 0, gives true.
            if (rowCount == -1)
                return false;
            else
                return true;
        }
        /// <summary>
        /// 排序所需的语句
        /// </summary>
        /// <returns>排序的sql语句</returns>
        public string GetElementStantardOrder()
        {
            string strSql = string.Empty;
            Result result;
            PRFields htable;
            // Only type-1 elements are included, in display order. If the query fails or finds
            // nothing, an empty string is returned.
            result = GetPRField(" ieletype = 1 ", out htable);
            if (result.Success)
            {
                foreach (PRElement ele in htable)
                {
                    // Each code is written unbracketed with " desc,". For example, codes a and b
                    // give "a desc,b desc," before the trailing comma is trimmed.
                    strSql += "" + ele.Code + " desc,"; 
                }
            }
            if (strSql.Length > 0)
                strSql = strSql.Substring(0, strSql.Length - 1);
            return strSql;
        }
        /// <summary>
        /// 获取关联工资项目的类型和长度
        /// </summary>
        /// <param name="ele">项目元素</param>
        /// <param name="itemType">工资项目类型</param>
        /// <param name="itemLen">工资项目长度</param>
        /// <param name="itemDec">工资项目小数位数</param>
        /// <param name="refObject">参照对像</param>
        /// <returns></returns>
        public string GetElementAssociateEle(PRElement ele, out int itemType, out int itemLen, out int itemDec, out string refObject)
        {
            // The left join means an associate row with no matching item dictionary entry returns
            // 0 for type, length and decimals and an empty reference object. AssID is concatenated
            // as a number, and only the first row is read.
            string sql = "select isnull(cAssEle,'') as cAssEle,isnull(iItemType,0) as iItemType,isnull(iItemLen,0) as iItemLen,isnull(iItemDec,0) as iItemDec,isnull(vReferenceObj,'') as vReferenceObj from wa_prassociate left join hr_sys_itemdict on hr_sys_itemdict.ctablecode = wa_prassociate.cAssTable and hr_sys_itemdict.citemcode = wa_prassociate.cAssItem where [id] ="
            + ele.AssID;
            ADODB.Recordset rd = MngDataAccess.ExecuteReader(sql);
            if (!rd.EOF && !rd.BOF)
            {
                // Convert.ToInt16 throws OverflowException for values outside the Int16 range,
                // even though the out parameters are int.
                itemType = Convert.ToInt16(rd.Fields["iItemType"].Value.ToString());
                itemLen = Convert.ToInt16(rd.Fields["iItemLen"].Value.ToString());
                itemDec = Convert.ToInt16(rd.Fields["iItemDec"].Value.ToString());
                refObject = rd.Fields["vReferenceObj"].Value.ToString();
                string assEle = rd.Fields["cAssEle"].Value.ToString();
                rd.Close();
                return assEle;
            }
            else
            {
                // When no wa_prassociate row has this id, every numeric output is -1 and both
                // strings are empty, which callers can test for.
                itemType = -1;
                itemLen = -1;
                itemDec = -1;
                refObject = "";
                rd.Close();
                return "";
            }
        } 
        /// <summary>
        /// 转义sql字符串中的单引号
        /// </summary>
        /// <param name="value">原字符串</param>
        /// <returns>转义后的字符串</returns>
        private static string EscapeSql(string value)
        {
            // Null is returned unchanged, and when it is concatenated into SQL it gives an empty
            // literal. Otherwise each single quote is doubled, so it's becomes it''s inside '...'.
            if (value == null)
                return value;
            return value.Replace("'", "''");
        }
        /// <summary>
        /// 将列名用方括号括起
        /// </summary>
        /// <param name="value">列名</param>
        /// <returns>括起后的列名</returns>
        private static string SqlName(string value)
        {
            // A null value gives "[]". Closing brackets are doubled, so a]b becomes [a]]b].
            return "[" + (value ?? "").Replace("]", "]]") + "]";
        }
    }
}//End Of Namespace

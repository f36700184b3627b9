/*
 * Builds and runs SQL for the monthly summary amounts of one wage grade, either per person
 * (wa_pramounttotal) or per work group (wa_prwgamount), with the constructor's PRType choosing the
 * table. Callers can check whether summary rows already exist or whether wage rows are already
 * checked, delete the summary, rebuild it by insert-select from audited detail rows, and copy
 * per-person totals into wa_gzdata. The collectors and UpdateWA share the inherited _PRTableCode,
 * _keyCode and _strSaveSql fields: each puts its statement into _strSaveSql and then calls
 * SaveExecute(true). Setting IsWGAssign switches GetPRData and LoadPRFields to a grouped read that
 * also sums daily work numbers from wa_prworknum. Caller-supplied where fragments are concatenated
 * as given, while grade codes pass through EscapeSql.
 */
using System;
using System.Runtime.InteropServices;
using EVVOLIN.HR.PR.Model;

namespace EVVOLIN.HR.PR.DAL
{
    /// <summary>
    /// AutoDual makes the class visible to COM clients through a dual interface generated from its
    /// public members, so renaming or reordering public members changes that interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DAPRAmount : DAPRBaseClass
    {
        /// <summary>
        /// Set only by the constructor; it fixes both the target table and which collector
        /// CollectPRPay dispatches to.
        /// </summary>
        PRType _prAmountType;
        //是否按班组分配
        private bool _isWGAssign = false;

        public DAPRAmount(PRType prAmountType)
        {
            // The table choice must follow the type, because each collector's SQL names columns of
            // one table only: the person collector uses wa_pramounttotal and the group collector
            // uses wa_prwgamount.
            _prAmountType = prAmountType;
            if (PRAmountType == PRType.Individual)
            {
                _PRTableCode = "wa_pramounttotal";
            }
            else
            {
                _PRTableCode = "wa_prwgamount";
            }
            
            // Collectors skip any field whose code equals this key, so no value is inserted into
            // that column. GetSelectSql falls back to ordering by it.
            _keyCode = "ckey";
            // This is the starting batch text. The collectors overwrite _strSaveSql completely,
            // while UpdateWA appends to whatever it already holds.
            _strSaveSql = "declare @i int ; set @i = 0; ";
        }
        public PRType PRAmountType
        {
            get
            {
                return _prAmountType;
            }
        }

        public bool IsWGAssign
        {
            get
            {
                return _isWGAssign;
            }
            set
            {
                _isWGAssign = value;
            }
        }

        /// <summary>
        /// 校正汇总数据
        /// </summary>
        /// <returns></returns>
        public Result CheckAmountPay(string sqlWhere, string gZGradeNum, int year, int month)
        {
            Result rsFlag = new Result();
            string strSql = "";
            // sqlWhere is appended right after the year condition, so a non-empty fragment must
            // begin with a connector such as " and ".
            strSql = "select count(0) from " + this._PRTableCode + " where cgzgradenum = '" + EscapeSql(gZGradeNum) + "' and imonth = " + month + " and iYear = " + year;
            if (sqlWhere.Length > 0) strSql += sqlWhere;

            try
            {
                // Any existing row for the grade, month and year makes the check fail with the
                // localized message. A count above 32767 makes Convert.ToInt16 throw, and the
                // catch turns that into a failed Result.
                if (Convert.ToInt16(MngDataAccess.ExecuteScalarByDotNetAdo(strSql).ToString()) > 0)
                {
                    rsFlag.ErrMsg = EVVOLIN.HR.PR.MultiLan.MngMultiLan.LoadID("EVVOLIN.HR.WA.DAL.dapramount.00009"); //当前汇总数据已传薪酬系统，请先清空薪酬系统数据在进行数据校正！
                    rsFlag.Success = false;
                }
                else
                {
                    rsFlag.Success = true;
                }
                return rsFlag;
            }
            catch (System.Exception ex)
            {
                rsFlag.ExceptionMsg = "CheckAmountPay 校验汇总数据 " + ex.Message;
                rsFlag.Success = false;
                return rsFlag;
            }
        }

        /// <summary>
        /// 工资审核人员
        /// </summary>
        /// <returns></returns>
        public Result GetCurGZDataCheckedPsn(string sqlWhere, string gZGradeNum, int year, int month)
        {
            // Success starts true, so a missing iCheckFlag column or no checked people both return
            // success with an empty ErrMsg.
            Result rsFlag = new Result();
            rsFlag.Success = true;
            string strSql = "";
            string strPsnNum;
            System.Data.SqlClient.SqlDataReader rsPsn;
            //选择工资类别下，汇总统计范围的人员
            strPsnNum = "select cpsn_num from " + this._PRTableCode + " where cgzgradenum = '" + EscapeSql(gZGradeNum) + "' and imonth = " + month + " and iYear = " + year;
            // The person list is a subquery over the summary table with the same filter, so only
            // people in the current summary scope are tested against wa_gzdata.
            if (sqlWhere.Length > 0) strPsnNum += sqlWhere;

            //如果当前工资数据已经经过人员审核
            //工资数据校正提示   工资发放表中:号码：姓名：姓名已经进行了工资核算审核操作，不能重新校正数据！     
            strSql = "select COLUMNPROPERTY(OBJECT_ID('wa_gzdata'),'iCheckFlag','PRECISION') " + '\n' + '\r';
            if (MngDataAccess.ExecuteScalarByDotNetAdo(strSql).ToString() == string.Empty) return rsFlag; //工资发放表不存在iCheckFlag 字段，可不用进行判断。
            strSql = "select cpsn_num,cpsn_name from wa_gzdata where cgzgradenum = '" + EscapeSql(gZGradeNum) + "' and iyear = " + year + " and imonth = " + month + " and cpsn_num in(" + strPsnNum + ") and isnull(icheckflag,0) = 1 ";
            rsPsn = MngDataAccess.ExecuteReaderByDotNetAdo(strSql);
            // Each checked person adds one formatted line of the form "name(number)" to ErrMsg,
            // and any such row makes the result a failure.
            while (rsPsn.Read())
            {
                rsFlag.Success = false;
                rsFlag.ErrMsg = rsFlag.ErrMsg + EVVOLIN.HR.PR.MultiLan.MngMultiLan.LoadFormat("EVVOLIN.HR.WA.DAL.dapramount.00058", new string[]{rsPsn["cpsn_name"].ToString()+"("+rsPsn["cpsn_num"].ToString()+")"+'\n'+'\r'});//工资发放表中:号码：姓名：姓名已经进行了工资核算审核操作，不能重新校正数据！
            }
            rsPsn.Close();
            return rsFlag;
        }

        /// <summary>
        /// 删除汇总表数据
        /// </summary>
        /// <param name="gZGradeNum"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public Result DelAmountPay(string sqlWhere, string gZGradeNum, int year, int month)
        {
            Result rsFlag = new Result();
            string strSql = "";
            // This uses the same grade, month, year and sqlWhere filter as CheckAmountPay, so it
            // removes exactly the rows that check counts.
            strSql = "delete from " + this._PRTableCode + " where cgzgradenum = '" + EscapeSql(gZGradeNum) + "' and imonth = " + month + " and iYear = " + year;
            if (sqlWhere.Length > 0) strSql += sqlWhere;
            try
            {
                MngDataAccess.ExecuteByDotNetAdo(strSql);
                rsFlag.Success = true;
                return rsFlag;
            }
            catch (System.Exception ex)
            {
                rsFlag.ExceptionMsg = "DelAmountPay 删除汇总数据 " + ex.Message;
                rsFlag.Success = false;
                return rsFlag;
            }
        }

        /// <summary>
        /// 从工资发放表中汇总本月的数据
        /// </summary>
        /// <param name="sqlWhere"></param>
        /// <param name="gZGradeNum"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public Result CollectPRPay(PRFields flds, string sqlWhere, string gZGradeNum, int year, int month)
        {
            // Dispatch depends on the constructor's type, because each collector writes columns
            // that exist in only one of the two tables.
            if (PRAmountType == PRType.Individual)
                return CollectPRPayPsn(flds, sqlWhere, gZGradeNum, year, month);
            else
                return CollectPRPayWG(flds, sqlWhere, gZGradeNum, year, month);
        }

        /// <summary>
        /// Builds one insert-select that groups audited wa_prwgdetail rows of the month. Numeric
        /// fields are summed per department, work group, record id and date as the field list
        /// requires.
        /// </summary>
        public Result CollectPRPayWG(PRFields flds, string sqlWhere, string gZGradeNum, int year, int month)
        {
            Result rsFlag;
            string strSql = "";
            string strSqlSelect = "";
            string strSqlGroup = "";
            // The insert's source is wa_prworkgroup, so a department filter written against the
            // target table is rewritten to the source column. The match is case-sensitive and only
            // catches the lower-case form.
            sqlWhere = sqlWhere.Replace("wa_prwgamount.cdeptcode", " wa_prworkgroup.cdepcode ");

            strSql = "insert into " + this._PRTableCode + " (";
            strSqlSelect = " select ";
            strSqlGroup = " group by ";
            // Three strings grow in step: the insert column list, the select list, and the
            // group-by list. Constant columns such as grade, year, month and blastflag are
            // selected but not grouped.
            foreach (PRField f in flds)
            {
                //排除主关键字
                if (f.Code == _keyCode)
                    continue;
                switch (f.Code.ToLower())
                {
                    case "cgzgradenum":
                        strSql = strSql + " cgzgradenum,";
                        strSqlSelect = strSqlSelect + " '" + EscapeSql(gZGradeNum) + "',";
                        break;
                    case "iyear":
                        strSql = strSql + " iyear,";
                        strSqlSelect = strSqlSelect + " " + year + ",";
                        break;
                    case "imonth":
                        strSql = strSql + " imonth,";
                        strSqlSelect = strSqlSelect + " " + month + ",";
                        break;
                    case "cdeptcode":
                        strSql = strSql + " cdeptcode,";
                        strSqlSelect = strSqlSelect + " wa_prworkgroup.cdepcode,";
                        strSqlGroup = strSqlGroup + " wa_prworkgroup.cdepcode,";
                        break;
                    case "cwgname":
                        strSql = strSql + " cwgname,";
                        // The target cwgname column is filled with the work group's code taken
                        // from wa_prworkgroup.
                        strSqlSelect = strSqlSelect + " wa_prworkgroup.cwgcode,";
                        strSqlGroup = strSqlGroup + " wa_prworkgroup.cwgcode,";
                        break;
                    case "blastflag"://是否最后一次计算
                        strSql = strSql + " blastflag,";
                        strSqlSelect = strSqlSelect + "1,";
                        break;
                    case "irecordid"://计算列
                        strSql = strSql + " irecordid,";
                        // The new row takes the current highest iRecordid of its work group in
                        // wa_prwgamount, or 0 when the group has no row yet.
                        strSqlSelect = strSqlSelect + " isnull(wa_prwgamountrecordid.irecordid,0),";
                        strSqlGroup = strSqlGroup + " wa_prwgamountrecordid.irecordid,";
                        break;
                    case "cprdate"://计算列
                        strSql = strSql + " cprdate,";
                        strSqlSelect = strSqlSelect + " wa_prwgdetail.cprdate,";
                        strSqlGroup = strSqlGroup + " wa_prwgdetail.cprdate,";
                        break;
                    default:
                        //小数或整数进行sum
                        if (f.DataType == (int)PRFieldType.Integer || f.DataType == (int)PRFieldType.UserDefNumeric)
                        {
                            strSql = strSql + " " + f.Code + ",";
                            strSqlSelect = strSqlSelect + " sum(wa_prwgdetail." + f.Code + "),";
                        }
                        break;
                }
            }

            // Every fragment ends in a comma, and Substring drops only the last one. For example,
            // " select '01', 3," becomes " select '01', 3".
            _strSaveSql = strSql.Substring(0, strSql.Length - 1) + ") " + strSqlSelect.Substring(0, strSqlSelect.Length - 1);
            _strSaveSql = _strSaveSql + " from wa_prworkgroup left join wa_prwgdetail on wa_prworkgroup.cwgcode = wa_prwgdetail.cwgname and wa_prworkgroup.cgzgradenum = wa_prwgdetail.cgzgradenum left join ";
            _strSaveSql = _strSaveSql + " (select cwgname,max(iRecordid) as irecordid from wa_prwgamount group by cwgname) as wa_prwgamountrecordid on wa_prworkgroup.cwgcode = wa_prwgamountrecordid.cwgname ";
            // Only audited detail rows (bisaudit = 1) of the requested grade, month and year are
            // summed.
            _strSaveSql = _strSaveSql + " where wa_prworkgroup.cgzgradenum = '" + EscapeSql(gZGradeNum) + "' and  wa_prwgdetail.imonth = " + month + " and wa_prwgdetail.iYear = " + year + " and wa_prwgdetail.bisaudit = 1 ";
            if (sqlWhere.Length > 0) _strSaveSql += sqlWhere;

            // The group-by list has no column for the summed fields, so each output row is one
            // department, group, record id and date combination.
            _strSaveSql = _strSaveSql + strSqlGroup.Substring(0, strSqlGroup.Length - 1) + "; ";

            rsFlag = this.SaveExecute(true);
            return rsFlag;
        }

        /// <summary>
        /// Builds one insert-select per person in wa_psn. It left-joins per-person sums of audited
        /// wa_prdetail amounts and wa_prassignresult assignments for the month, plus the person's
        /// latest record id.
        /// </summary>
        public Result CollectPRPayPsn(PRFields flds, string sqlWhere, string gZGradeNum, int year, int month)
        {            
            Result rsFlag;
            string strSql = "";
            string strSqlSelect = "";
            // The select reads departments from wa_psn, so a target-table department filter is
            // redirected there. The Replace is case-sensitive.
            sqlWhere = sqlWhere.Replace("wa_pramounttotal.cdeptcode", " wa_psn.cdept_num ");
 
            strSql = "insert into " + this._PRTableCode + " (";
            strSqlSelect = " select ";
            foreach (PRField f in flds)
            {
                //排除主关键字
                if (f.Code == _keyCode)
                    continue;
                switch (f.Code.ToLower())
                {
                    case "cgzgradenum":
                        strSql = strSql + " cgzgradenum,";
                        strSqlSelect = strSqlSelect + " '" + EscapeSql(gZGradeNum) + "',";
                        break;
                    case "iyear":
                        strSql = strSql + " iyear,";
                        strSqlSelect = strSqlSelect + " " + year + ",";
                        break;
                    case "imonth":
                        strSql = strSql + " imonth,";
                        strSqlSelect = strSqlSelect + " " + month + ",";
                        break;
                    case "cdeptcode":
                        strSql = strSql + " cdeptcode,";
                        strSqlSelect = strSqlSelect + " wa_psn.cdept_num,";
                        break;
                    case "cpsn_num":
                        strSql = strSql + " cpsn_num,";
                        strSqlSelect = strSqlSelect + " wa_psn.cpsn_num,";
                        break;
                    case "blastflag"://是否最后一次计算
                        strSql = strSql + " blastflag,";
                        strSqlSelect = strSqlSelect + "1,";
                        break;
                    case "irecordid"://计算列
                        strSql = strSql + " irecordid,";
                        strSqlSelect = strSqlSelect + " isnull(wa_pramounttotalrecordid.irecordid,0),";
                        break;
                    case "dsummoney":
                        strSql = strSql + " dsummoney,";
                        // Nulls count as 0 on each side. For example, detail sums of 100 and 50 in
                        // EleAmount0001 plus an EleAssign0001 of 20 give dsummoney 170.
                        strSqlSelect = strSqlSelect + " isnull(wa_prdetail.EleAmount0001,0) + isnull(wa_prassignresult.EleAssign0001,0),";
                         break;
                    default:
                        //数值列，且要素类别为3或4
                        if ((f.EleType == (int)ElementType.Quantity || f.EleType == (int)ElementType.Item) && (f.DataType == (int)PRFieldType.Integer || f.DataType == (int)PRFieldType.UserDefNumeric)) 
                        {
                            strSql = strSql + " " + f.Code + ",";
                            strSqlSelect = strSqlSelect + " wa_prdetail." + f.Code + ",";
                        }
                        else if (f.EleType == (int)ElementType.AssignItem)
                        {
                            strSql = strSql + " " + f.Code + ",";
                            strSqlSelect = strSqlSelect + " wa_prassignresult." + f.Code + ",";
                        }
                        break;
                }
            }

            _strSaveSql = strSql.Substring(0, strSql.Length - 1) + ") " + strSqlSelect.Substring(0, strSqlSelect.Length - 1);
            _strSaveSql = _strSaveSql + " from wa_psn ";
            //加入计算数据sql
            PRFields prFields;
            // When IsWGAssign is true, the override below loads this list, and it also returns the
            // iWorkNum item if that item is numeric and of a matching element type.
            prFields = LoadPRFields("wa_prdetail");
            strSql = " select cgzgradenum,iyear,imonth,cpsn_num ";
            foreach (PRField f in prFields)
            {
                if ((f.EleType == (int)ElementType.Quantity || f.EleType == (int)ElementType.Item) && (f.DataType == (int)PRFieldType.Integer || f.DataType == (int)PRFieldType.UserDefNumeric))
                {
                    strSql = strSql + ",sum(" + f.Code + ") as " + f.Code + " ";
                }
            }
            strSql = strSql + " from wa_prdetail where bisaudit = 1 and cgzgradenum = '" + EscapeSql(gZGradeNum) + "' and wa_prdetail.imonth = " + month + " and wa_prdetail.iYear = " + year;
            strSql += " group by cgzgradenum,iyear,imonth,cpsn_num ";

            // The subquery takes the table's own name as its alias. As a result, the
            // "wa_prdetail." columns in the select list refer to these per-person sums, not to raw
            // rows.
            _strSaveSql = _strSaveSql + " left join (" + strSql + ") as wa_prdetail on wa_prdetail.cpsn_num = wa_psn.cpsn_num ";

            //加入分配信息sql
            prFields = LoadPRFields("wa_prassignresult");
            strSql = " select cgzgradenum,iyear,imonth,cpsn_num ";
            foreach (PRField f in prFields)
            {
                if(f.EleType == (int)ElementType.AssignItem)
                {
                    strSql = strSql + ",sum(" + f.Code + ") as " + f.Code + " ";
                }
            }
            strSql = strSql + " from wa_prassignresult where bisaudit = 1 and cgzgradenum = '" + EscapeSql(gZGradeNum) + "' and imonth = " + month + " and iyear = " + year;
            strSql += " group by cgzgradenum,iyear,imonth,cpsn_num ";

           _strSaveSql = _strSaveSql + " left join (" + strSql + ") as wa_prassignresult on wa_prassignresult.cpsn_num = wa_psn.cpsn_num ";

            // Each person's row takes the highest iRecordid already in wa_pramounttotal for that
            // person, or 0 through the isnull in the select list.
            _strSaveSql = _strSaveSql + " left join (select cpsn_num,max(iRecordid) as irecordid from wa_pramounttotal group by cpsn_num) as wa_pramounttotalrecordid on wa_psn.cpsn_num = wa_pramounttotalrecordid.cpsn_num ";
            // Only people flagged bprcal = 1 in the grade are inserted, and only if they have at
            // least one audited detail row or assignment row in the month.
            _strSaveSql = _strSaveSql + " where wa_psn.bprcal = 1 and wa_psn.cgzgradenum = '" + EscapeSql(gZGradeNum) + "' and (isnull(wa_prdetail.cpsn_num,'') <> '' or isnull(wa_prassignresult.cpsn_num,'') <> '') ";
            if (sqlWhere.Length > 0) _strSaveSql += sqlWhere;

            rsFlag = this.SaveExecute(true);
            return rsFlag;
        }

        /// <summary>
        /// 更新到工资发放表
        /// </summary>
        /// <returns></returns>
        public Result UpdateWA(string sqlWhere, string gZGradeNum, int year, int month)
        {
            Result rsFlag;
            // The whole fragment, quoted values included, is upper-cased first. This makes the
            // department rewrite case-insensitive, unlike in the collectors.
            sqlWhere = sqlWhere.ToUpper().Replace("WA_PRAMOUNTTOTAL.CDEPTCODE", " WA_PSN.CDEPT_NUM ");

            //工资发放表中是否存在iCheckFlag列
            string strSql = "select COLUMNPROPERTY(OBJECT_ID('wa_gzdata'),'iCheckFlag','PRECISION') " + '\n' + '\r';
            
            // Copies each person's dsummoney into f_7. Because of the left join, wa_gzdata rows in
            // range with no matching summary row get f_7 set to NULL.
            _strSaveSql = _strSaveSql + "update wa_gzdata set f_7 = wa_pramounttotal.dsummoney from wa_gzdata left join wa_pramounttotal ";
            _strSaveSql = _strSaveSql + "on wa_gzdata.cgzgradenum = wa_pramounttotal.cgzgradenum and wa_gzdata.iYear = wa_pramounttotal.iyear and wa_gzdata.iMonth = wa_pramounttotal.imonth ";
            // The wa_psn join does not narrow the update. It exists so that a rewritten
            // WA_PSN.CDEPT_NUM filter in sqlWhere can resolve. Rows are limited to the grade,
            // year, accounting month, and bdcbz and btfbz equal to 0.
            _strSaveSql = _strSaveSql + "and wa_gzdata.cpsn_num = wa_pramounttotal.cpsn_num left join wa_psn on wa_psn.cpsn_num = wa_gzdata.cpsn_num and wa_psn.cgzgradenum = wa_gzdata.cgzgradenum and wa_psn.bprcal = 1 where wa_gzdata.cgzgradenum = '" + EscapeSql(gZGradeNum) + "' and wa_gzdata.bdcbz = 0 and wa_gzdata.btfbz = 0 and wa_gzdata.iaccmonth = " + month + " and wa_gzdata.iYear = " + year + " " + '\n' + '\r';

            //sql语句中存在iCheckFlag字段
            if (MngDataAccess.ExecuteScalarByDotNetAdo(strSql).ToString() != string.Empty)
            {
                this._strSaveSql = this._strSaveSql + " and isnull(wa_gzdata.iCheckFlag,0) = 0 " + '\n' + '\r';
            }
            if (sqlWhere.Length > 0) this._strSaveSql += sqlWhere;

            rsFlag = this.SaveExecute(true);
            return rsFlag;
        }

        /// <summary>
        /// 取数据
        /// </summary>
        /// <param name="td"></param>
        /// <param name="sqlWhere"></param>
        /// <param name="sqlOrder"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public override Result GetPRData(out PRTableData td, string sqlWhere, string sqlOrder, int pageSize, int pageIndex)
        {
            // Without work-group assignment, reading falls through to the base paging query
            // unchanged.
            if (!_isWGAssign)
                return base.GetPRData(out td, sqlWhere, sqlOrder, pageSize, pageIndex);

            Result rsFlag = new Result();
            string strSql;
            string strField = "";
            string fromStr = "";
            strSql = "select ";
            td = null;

            string sqlGroup;

            PRFields flds = LoadPRFields(this._PRTableCode);
            // GetSelectSql fills the select list, the join chain and the group-by list, and may
            // rewrite sqlOrder and default an empty sqlWhere.
            GetSelectSql(flds, this._PRTableCode, out strField, out fromStr, ref sqlWhere, ref sqlOrder, out sqlGroup);
            

            System.Data.SqlClient.SqlDataReader rs;

            // The grouped read supports only the unpaged case. Any pageSize and pageIndex both of
            // at least 1 returns failure with td left null.
            if (pageSize < 1 || pageIndex < 1)
            {
                strSql = "select " + strField + " from " + fromStr + " where " + sqlWhere + " group by " + sqlGroup + " order by " + sqlOrder + " ";
            }
            else
            {
                rsFlag.Success = false;
                return rsFlag;
            }
            try
            {
                rs = MngDataAccess.ExecuteReaderByDotNetAdo(strSql);  //dotnetado
                td = this.FillPRTableData(rs, flds);
                rsFlag.Success = true;
                return rsFlag;
            }
            catch (System.Exception ex)
            {
                flds = null;
                // The failing SQL text is included in ExceptionMsg so the caller can see the
                // statement that was run.
                rsFlag.ExceptionMsg = "执行sql语句：" + strSql + "时出错,错误信息：" + ex.Message;
                rsFlag.Success = false;
                return rsFlag;
            }
        }

        /// <summary>
        /// Produces a grouped select where every column except iworknum is grouped, and iworknum is
        /// summed from a per-field join to wa_prworknum.
        /// </summary>
        protected void GetSelectSql(PRFields fields, string tableCode, out string strField, out string fromStr, ref string sqlWhere, ref string sqlOrder, out string sqlGroup)
        {
            string strRefObjKey = "";
            string strRefObjRef = "";
            strField = "";
            fromStr = "";
            sqlGroup = "";
            foreach (PRField f in fields)
            {
                // iworknum is the only aggregated column. Every other field must appear in
                // sqlGroup, or the grouped query would not be valid.
                if (f.Code != "iworknum")
                {
                    if (f.DataType == (int)PRFieldType.Integer || f.DataType == (int)PRFieldType.UserDefNumeric)
                    {
                        strField = strField + " isnull(" + tableCode + "." + f.Code + ",0) as " + f.Code + ",";
                    }
                    else if (f.DataType == (int)PRFieldType.Reference)
                    {
                        strRefObjKey = "";
                        strRefObjRef = "";
                        // Fills the referenced object's key column and display column names, which
                        // the join and the display column below use.
                        GetRefObjectKeyCode(f.RefObject, ref strRefObjKey, ref strRefObjRef);
                        strField = strField + " isnull(" + tableCode + "." + f.Code + ",'') as " + f.Code + "_code,";
                        // A reference field yields two columns: the raw value as code_code and the
                        // display text as code, taken from a join alias named RefObject_code.
                        // Ordering by code_code is rewritten to the raw expression.
                        sqlOrder = sqlOrder.ToLower().Replace(f.Code + "_code", " isnull(" + tableCode + "." + f.Code + ",'') ");
                        strField = strField + " isnull(" + f.RefObject + "_" + f.Code + "." + strRefObjRef + ",'') as " + f.Code + ",";
                        // The raw column is compared against the reference key cast to
                        // nvarchar(40), so keys longer than 40 characters would not match.
                        fromStr = fromStr + " left join " + f.RefObject.ToLower() + " as " + f.RefObject.ToLower() + "_" + f.Code + " on " + tableCode + "." + f.Code + " = cast(" + f.RefObject + "_" + f.Code + "." + strRefObjKey + " as nvarchar(40)) ";
                    }
                    else
                    {
                        // Ordering by a plain field is qualified with the table name for both
                        // directions. ToLower runs over the whole order text each time.
                        sqlOrder = sqlOrder.ToLower().Replace(f.Code + " desc", tableCode + "." + f.Code + " desc");
                        sqlOrder = sqlOrder.ToLower().Replace(f.Code + " asc", tableCode + "." + f.Code + " asc");
                        strField = strField + " isnull(" + tableCode + "." + f.Code + ",'') as " + f.Code + ",";
                    }

                    //分组
                    if (f.DataType != (int)PRFieldType.Reference)
                        sqlGroup = sqlGroup + " " + tableCode + "." + f.Code + ",";
                    else
                        sqlGroup = sqlGroup + " " + tableCode + "." + f.Code + "," + f.RefObject + "_" + f.Code + "." + strRefObjRef + ",";
                }
                else
                {
                    strField = strField + " sum(isnull(wa_prworknum_" + f.Code + "." + f.Code + ",0)) as " + f.Code + ",";
                    // Work numbers are matched by grade, work group and a cday equal to the row's
                    // cprdate. The sum covers the wa_prworknum rows of that group and day.
                    fromStr = fromStr + " left join wa_prworknum as wa_prworknum_" + f.Code + " on wa_prworknum_" + f.Code + ".cgzgradenum = " + tableCode + ".cgzgradenum and wa_prworknum_" + f.Code + ".cwgname = " + tableCode + ".cwgname and wa_prworknum_" + f.Code + ".cday = " + tableCode + ".cprdate ";
                }
            }

            // These Substring calls expect at least one field of each kind. An empty field list
            // would leave the strings empty and make Substring throw.
            strField = strField.Substring(0, strField.Length - 1);
            sqlGroup = sqlGroup.Substring(0, sqlGroup.Length - 1);
            fromStr = tableCode + fromStr;
            // An empty order defaults to the key column, and an empty where becomes " 1=1 "
            // because GetPRData always writes " where " before it.
            if (sqlOrder.Length == 0) sqlOrder = tableCode + "." + this._keyCode;
            if (sqlWhere.Length == 0) sqlWhere = " 1=1 ";
        }

        /// <summary>
        /// 加载要素
        /// </summary>
        /// <param name="tableCode"></param>
        /// <returns></returns>
        protected override PRFields LoadPRFields(string tableCode)
        {
            if (!_isWGAssign)
            {
                return base.LoadPRFields(tableCode);
            }
            else
            {
                // This loader reads the item dictionary directly and adds the iWorkNum item of
                // WA_PRWorkNum to the requested table's items. That added item is what triggers
                // the iworknum branch in GetSelectSql.
                ADODB.Recordset rs1 = null;
                try
                {
                    string strSql;
                    strSql = "select cTableCode,cItemCode,vItemName,iItemType,vReferenceObj,iItemLen,iItemDec,iShowOrder,";
                    strSql = strSql + " isnull(iEletype,0) as iEleType,isnull(cManufacture,'') as cManufacture,";
                    strSql = strSql + " isnull(bIsSys,1) as bIsSys,isnull(bIsUsed,1) as bIsUsed,isnull(iCalculateOrder,0) as iCalculateOrder,";
                    strSql = strSql + " isnull(iJoinmethod,0) as iJoinmethod,isnull(bRepeat,0) as bRepeat,isnull(iStatWay,0) as iStatWay,";
                    strSql = strSql + " isnull(nContent,'') as nContent,isnull(iXmlID,0) as iXmlID from hr_sys_itemdict ";
                    strSql = strSql + " left join wa_prelement on hr_sys_itemdict.citemCode = wa_prelement.celeitemcode ";
                    // Only used items (bIsUsed null counts as used) with the listed item types are
                    // returned, ordered by iShowOrder.
                    strSql = strSql + " where (ctablecode = '" + EscapeSql(tableCode) + "' or ( ctablecode = 'WA_PRWorkNum' and citemcode = 'iWorkNum') ) and isnull(bIsUsed,1) = 1 and hr_sys_itemdict.iitemtype in(2,3,4,5,6,9,13) order by iShowOrder ";

                    PRFields flds = new PRFields();

                    rs1 = MngDataAccess.ExecuteReader(strSql);  //dotnetado
                    rs1.MoveFirst();
                    while (!rs1.EOF && !rs1.BOF)
                    {
                        PRField fld = new PRField();
                        // Codes are lower-cased, which the lower-case comparisons in GetSelectSql
                        // and the collectors rely on.
                        fld.Code = rs1.Fields["cItemCode"].Value.ToString().ToLower();
                        fld.Name = rs1.Fields["vItemName"].Value.ToString();
                        fld.DataType = Convert.ToInt16(rs1.Fields["iItemType"].Value.ToString());
                        fld.DataLength = Convert.ToInt16(rs1.Fields["iItemLen"].Value.ToString());
                        fld.DataDec = Convert.ToInt16(rs1.Fields["iItemDec"].Value.ToString());
                        fld.RefObject = rs1.Fields["vReferenceObj"].Value.ToString();
                        fld.DisplayOrder = Convert.ToInt16(rs1.Fields["ishoworder"].Value.ToString());
                        fld.EleType = Convert.ToInt16(rs1.Fields["iEleType"].Value.ToString());
                        fld.Manufacture = rs1.Fields["cManufacture"].Value.ToString();
                        // bIsSys and bIsUsed default to 1 through isnull, so a missing element row
                        // reads as system and used.
                        if (Convert.ToBoolean(rs1.Fields["bIsSys"].Value.ToString()))
                            fld.IsSys = 1;
                        else
                            fld.IsSys = 0;
                        if (Convert.ToBoolean(rs1.Fields["bIsUsed"].Value.ToString()))
                            fld.IsUsed = 1;
                        else
                            fld.IsUsed = 0;
                        flds.Add(fld);
                        rs1.MoveNext();
                    }
                    rs1.Close();

                    return flds;
                }
                catch (System.Exception ex)
                {
                    // The recordset is closed only if it is still open, and then the exception is
                    // rethrown to the caller.
                    if (rs1 != null && rs1.State == ((int)ADODB.ObjectStateEnum.adStateOpen))
                        rs1.Close();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns the distinct non-empty cprdate values of the summary table matching sqlWhere. It
        /// returns an empty array when there are none.
        /// </summary>
        public string[] GetDatesWhenAssByMonth(string sqlWhere)
        {
            string[] rets = new String[] { };
            string strSql;            
            // sqlWhere follows "and" directly, so it must be a non-empty condition. The join to
            // wa_prworkgroup lets it filter on work-group columns.
            strSql = "select distinct " + this._PRTableCode + ".cprdate from  " + this._PRTableCode + " left join wa_prworkgroup on " + this._PRTableCode + ".cwgname = wa_prworkgroup.cwgcode where " + this._PRTableCode + ".cprdate <> '' and " + sqlWhere + " ";
            ADODB.Recordset rs = MngDataAccess.ExecuteReader(strSql);
            if (!rs.EOF && !rs.BOF)
            {
                // The array is sized from RecordCount, and the loop then fills one slot per row.
                rets = new String[rs.RecordCount];
                int i = 0;
                while (!rs.EOF)
                {
                    rets[i] = rs.Fields["cprdate"].Value.ToString();
                    i++;
                    rs.MoveNext();
                }
            }
            rs.Close();
            return rets;
        }

        /// <summary>
        /// Doubles each single quote so that a value can sit inside a quoted SQL literal, and maps
        /// null to an empty string. For example, a'b becomes a''b.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}

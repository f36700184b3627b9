/*
 * Builds and runs the SQL behind work-group salary assignment against the result table
 * WA_PRAssignResult. It reads result rows (plain or paged), counts them by work group plus person,
 * sets the audit flag, lists run dates and counts audited rows. GetAssignRecords regenerates a
 * grade's results for a period in one SQL batch: it unlinks and deletes earlier rows, writes
 * process rows from wa_prwgamount and result rows from group members, links hours and scores, sums
 * hours back into the process rows, then runs Assign for each linked project. CalcuteAssignResult
 * and GetWGAssignProcess copy the given result rows into a base-class temporary table, query
 * through its keys, and drop the table in a finally block.
 */
using System;
using EVVOLIN.HR.PR.Model;
using System.Data.SqlClient;
using System.Collections;
using EVVOLIN.HR.PR.Reflection;
using ADODB;
using EVVOLIN.HR.PR.MultiLan;

namespace EVVOLIN.HR.PR.DAL
{
    /// <summary>
    /// 工作组算薪
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class DAWGAssign : DAPRBaseClass
    {
        /// <summary>
        /// Used by CalcuteAssignResult to load the projects of a work group and run Assign on them;
        /// GetAssignRecords creates its own instance instead of using this field.
        /// </summary>
        private DAWGAssignProject _daProject = new DAWGAssignProject();
        /// <summary>
        /// Reads the process records that result rows point at through
        /// wa_prassignresult.cassignkey; shared by CalcuteAssignResult and GetWGAssignProcess.
        /// </summary>
        private DAWGAssignProcess _daProcess = new DAWGAssignProcess();

        public DAWGAssign()
        {
            // Base-class state that every query here builds on: the table name prefixes columns
            // and the key column drives paging and temp-table lookups.
            _PRTableCode = "WA_PRAssignResult";
            _keyCode = "ckey";
            // Seeds the base-class batch text with a declared counter variable @i set to 0.
            _strSaveSql = "declare @i int ; set @i = 0; ";
        }

        /// <summary>
        /// 转义sql字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. a'b
            // becomes a''b. A null stays null and concatenates as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 得到算薪资料
        /// </summary>
        /// <param name="td">算薪资料集合</param>
        /// <returns></returns>
        public Result GetPRData(out PRTableData td)
        {
            // Passes -1 for both paging arguments to the three-argument overload.
            return this.GetPRData(out td, -1, -1);
        }

        /// <summary>
        /// 得到算薪资料
        /// </summary>
        /// <param name="td">算薪资料集合</param>
        /// <param name="sqlWhere">条件语句</param>
        /// <param name="sqlOrder">排序语句</param>
        /// <param name="pageSize">每页条数（当小于1时按照不分页处理）</param>
        /// <param name="pageIndex">当前页（当小于1时按照不分页处理）</param>
        /// <returns></returns>
        public override Result GetPRData(out PRTableData td, string sqlWhere, string sqlOrder, int pageSize, int pageIndex)
        {
            Result ret = new Result();
            string sql = "select ";
            string sqlField = "";
            string sqlTable = "";
            td = null;

            // The field definitions drive both the generated select list and the mapping of reader
            // columns in FillPRTableData.
            PRFields fs = this.LoadPRFields(this._PRTableCode);

            //生成查询语句
            this.GetSelectSql(fs, this._PRTableCode, out sqlField, out sqlTable, ref sqlWhere, ref sqlOrder);

            //构建sql
            if (pageSize < 1 || pageIndex < 1)
            {
                // Unpaged path. sqlWhere and sqlOrder were passed by ref to GetSelectSql, so the
                // text used here may differ from what the caller supplied.
                sql = "select " + sqlField + " from " + sqlTable + " where " + sqlWhere + " order by " + sqlOrder + " ";
            }
            else
            {
                // Paged path: every text argument goes to the stored procedure as a quoted
                // literal, so embedded quotes are doubled. The key is qualified with the table
                // name, and pageSize and pageIndex are inlined as numbers, e.g. 20 and 3 become
                // "20, 3". The trailing arguments pass 0, the expression cwgname + cpsn_num and
                // the condition count(cprdate) > 0. That is the same pairing GetPRDataCount counts
                // distinct values of.
                sql = "exec wa_sp_PRGetRecordsPaginationByPsn N'" + sqlTable.Replace("'", "''") +
                    "', '" + sqlOrder.Replace("'", "''") +
                    "', '" + sqlField.Replace("'", "''") +
                    "', '" + sqlWhere.Replace("'", "''") +
                    "', '" + _PRTableCode + "." + _keyCode.Replace("'", "''") +
                    "', " + pageSize.ToString() + ", " + pageIndex.ToString() + ",0,'" + this._PRTableCode + ".cwgname + " + this._PRTableCode + ".cpsn_num','count(" + _PRTableCode + ".cprdate) > 0' ";
            }

            //得到底层记录集
            SqlDataReader dr;
            // Failures are not thrown. They come back in Result with the SQL text, td stays null
            // and Success is false.
            try
            {
                dr = MngDataAccess.ExecuteReaderByDotNetAdo(sql);
                // Converts the reader into PRTableData using the same field list that built the
                // select.
                td = this.FillPRTableData(dr, fs);
                ret.Success = true;
                return ret;
            }
            catch (Exception e)
            {
                fs = null;
                ret.ExceptionMsg = "执行sql语句：" + sql + "时出错,错误信息：" + e.Message;
                ret.Success = false;
                return ret;
            }
        }

        /// <summary>
        /// 取算薪资料数
        /// </summary>
        /// <param name="sqlWhere">条件语句</param>
        /// <returns></returns>
        public override int GetPRDataCount(string sqlWhere)
        {
            // Unlike GetPRData, errors here propagate to the caller.
            try
            {
                // Counts distinct cwgname + cpsn_num values, so a person on several dates in one
                // group counts once, and a person in two groups counts twice. The left join to
                // wa_prworkgroup lets sqlWhere filter on work-group columns.
                string sql = "select count(distinct " + this._PRTableCode + ".cwgname + " + this._PRTableCode + ".cpsn_num) from " + this._PRTableCode + " left join wa_prworkgroup on "
                    + this._PRTableCode + ".cwgname = wa_prworkgroup.cwgcode where " + sqlWhere + " ";
                // The scalar count is converted to int; the caller gets the number of group/person
                // pairs, not the number of rows.
                return Convert.ToInt32(MngDataAccess.ExecuteScalarByDotNetAdo(sql));
            }
            catch (Exception e)
            {
                throw e;
            }
        }



        /// <summary>
        /// 业务审批
        /// </summary>
        /// <param name="isAudit">true表示审批，false表示弃审</param>
        /// <param name="strWhere">where 语句（不包含where关键字）</param>
        public void Audit(bool isAudit, string strWhere)
        {
            // strWhere must be a complete condition without the WHERE keyword. Every matching row
            // gets bisaudit 1 when auditing and 0 when un-auditing.
            string sql;
            if (isAudit)
                sql = " update " + this.PRTableCode + " set bisaudit = 1 where " + strWhere;
            else
                sql = " update " + this.PRTableCode + " set bisaudit = 0 where " + strWhere;
            try
            {
                // Errors propagate to the caller.
                MngDataAccess.ExecuteByDotNetAdo(sql);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 得到一个月中有哪些日期做过工作组算薪
        /// </summary>
        /// <param name="sqlWhere">条件语句</param>
        /// <returns></returns>
        public string[] GetDatesWhenAssByMonth(string sqlWhere)
        {
            // Returned as an empty array when no row matches.
            string[] dates = new string[0];
            // Rows with a blank cprdate are excluded. The left join lets sqlWhere use
            // wa_prworkgroup columns.
            string cmdText = "select distinct " + this._PRTableCode + ".cprdate from  " +
                this._PRTableCode + " left join wa_prworkgroup on " + this._PRTableCode + ".cwgname = wa_prworkgroup.cwgcode where " +
                this._PRTableCode + ".cprdate <> '' and " + sqlWhere + " ";

            Recordset rstmp = MngDataAccess.ExecuteReader(cmdText);
            // EOF and BOF both false means the recordset holds at least one row.
            if (!rstmp.EOF && !rstmp.BOF)
            {
                // The array is sized from RecordCount before walking the rows, and one date string
                // is filled per row.
                dates = new string[rstmp.RecordCount];
                int i = 0;
                while (!rstmp.EOF)
                {
                    dates[i] = rstmp.Fields["cprdate"].Value.ToString();
                    i++;
                    rstmp.MoveNext();
                }
            }
            // The recordset is closed before returning on both the empty and non-empty path.
            rstmp.Close();
            return dates;
        }

        /// <summary>
        /// 检查算薪结果是否有做过业务审批
        /// </summary>
        /// <param name="cGZGradeNum">工资类别编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="assignType">算薪方式（1表示按月）</param>
        /// <param name="beginDate">起始日</param>
        /// <param name="endDate">结束日</param>
        /// <param name="wgWhere">工作组条件</param>
        /// <returns></returns>
        public int CheckAssignRecordsIsAudit(string cGZGradeNum, int year, int month, int assignType, string beginDate, string endDate, string wgWhere)
        {
            // The three text arguments are escaped for literals. wgWhere goes in unchanged right
            // after "cwgname", so it must be a complete predicate tail such as "= 'G1'" or "in
            // ('G1','G2')".
            cGZGradeNum = EscapeSql(cGZGradeNum);
            beginDate = EscapeSql(beginDate);
            endDate = EscapeSql(endDate);

            string cmdText = "";
            // Monthly runs (assignType 1) are matched by grade, year and month only. Other types
            // also bound cprdate by beginDate and endDate. Those are text comparisons, so the
            // dates must share one sortable text form.
            if (assignType == 1)//表示是按月算薪
            {
                // Only work groups whose cassigntype equals assignType are counted, and a null
                // bisaudit counts as not audited.
                cmdText = " select count(0) from " + this.PRTableCode + " where isnull(bisaudit,0) = 1 and cgzgradenum =" +
                    "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cwgname " + wgWhere + "; ";
            }
            else
            {
                cmdText = " select count(0) from " + this.PRTableCode + " where isnull(bisaudit,0) = 1 and cgzgradenum =" +
                    "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cprdate >='" + beginDate + "' and cprdate <='" + endDate + "' and cwgname " + wgWhere + "; ";
            }
            // Returns the number of audited result rows in scope; a non-zero value means some of
            // the period's results are already audited.
            return Convert.ToInt16(MngDataAccess.ExecuteScalarByDotNetAdo(cmdText));
        }

        /// <summary>
        /// 取算薪结果
        /// </summary>
        /// <param name="cGZGradeNum">工资类别编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="assignType">算薪方式（1表示按月，0表示按天）</param>
        /// <param name="beginDate">起始日</param>
        /// <param name="endDate">结束日</param>
        /// <param name="wgWhere">工作组条件</param>
        /// <returns>true表示算薪成功，false表示算薪失败</returns>
        public Result GetAssignRecords(string cGZGradeNum, int year, int month, int assignType, string beginDate, string endDate, string wgWhere)
        {
            // Escaping covers grade and dates; year, month and assignType are inlined as numbers,
            // and wgWhere is a raw predicate tail as in CheckAssignRecordsIsAudit.
            cGZGradeNum = EscapeSql(cGZGradeNum);
            beginDate = EscapeSql(beginDate);
            endDate = EscapeSql(endDate);

            Result r = new Result();
            string sql = "";
            // Clearing phase. Monthly runs match earlier rows by year and month only; other types
            // also restrict process rows by cassigndate and result rows by cprdate to the given
            // range.
            if (assignType == 1)
            {//表示是按月算薪
                #region 清除之前算薪的记录
                // Amount rows are unlinked from the process rows about to be deleted. This must
                // run before the delete further down, because its subquery reads
                // wa_prassignprocess.
                sql = " update wa_prwgamount set cassignkey = null where cassignkey in(select ckey from wa_prassignprocess where cgzgradenum =" +
                    "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cwgname " + wgWhere + "); " + "\n" + "\r";

                // Hour rows are unlinked through the result keys before the result rows they
                // reference are deleted.
                sql += " update wa_prworknum set cassignkey = null where cassignkey in(select ckey from " + this.PRTableCode +
                    " where cgzgradenum =" + "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cwgname " + wgWhere + "); " + "\n" + "\r";

                // Score rows are unlinked the same way, again before the result delete.
                sql += " update wa_prscore set cassignkey = null where cassignkey in(select ckey from " + this.PRTableCode +
                    " where cgzgradenum =" + "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cwgname " + wgWhere + "); " + "\n" + "\r";

                // Deletes the earlier result rows, once nothing points at them.
                sql += " delete " + this.PRTableCode + " where cgzgradenum =" +
                    "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cwgname " + wgWhere + "; " + "\n" + "\r";

                // Deletes the earlier process rows last, once the amount links are already
                // cleared.
                sql += " delete wa_prassignprocess where cgzgradenum =" +
                    "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cwgname " + wgWhere + "; " + "\n" + "\r";
                #endregion
            }
            else
            {
                // Range version of the amount unlink. Process rows are matched by cassigndate,
                // while the result-based statements below use cprdate.
                sql = " update wa_prwgamount set cassignkey = null where cassignkey in(select ckey from wa_prassignprocess where cgzgradenum =" +
                    "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cassigndate >='" + beginDate + "' and cassigndate <='" + endDate +
                    "' and cwgname " + wgWhere + "); " + "\n" + "\r";

                sql += " update wa_prworknum set cassignkey = null where cassignkey in(select ckey from " + this.PRTableCode +
                    " where cgzgradenum =" + "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cprdate >='" + beginDate + "' and cprdate <='" + endDate +
                    "' and cwgname " + wgWhere + "); " + "\n" + "\r";

                sql += " update wa_prscore set cassignkey = null where cassignkey in(select ckey from " + this.PRTableCode +
                    " where cgzgradenum =" + "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cprdate >='" + beginDate + "' and cprdate <='" + endDate +
                    "' and cwgname " + wgWhere + "); " + "\n" + "\r";

                sql += " delete " + this.PRTableCode + " where cgzgradenum =" +
                    "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cprdate >='" + beginDate + "' and cprdate <='" + endDate +
                    "' and cwgname " + wgWhere + "; " + "\n" + "\r";

                sql += " delete wa_prassignprocess where cgzgradenum =" +
                    "'" + cGZGradeNum + "'" +
                    " and cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "' ) and iyear =" + year +
                    " and imonth =" + month + " and cassigndate >='" + beginDate + "' and cassigndate <='" + endDate +
                    "' and cwgname " + wgWhere + "; " + "\n" + "\r";
            }

            // Rebuild phase. Process rows are inserted with newid() keys: one per work group for
            // monthly runs, one per amount row otherwise.
            sql += " insert into wa_prassignprocess (ckey,cwgname,cgzgradenum,iyear,imonth,cassigndate,cassigntype,cenddate,EleVariable0001) " + "\n" + "\r";
            sql += " select newid(),wa_prworkgroup.cwgcode,wa_prworkgroup.cgzgradenum," + year + "," + month + ",wa_prwgamount.cprdate,'" + assignType + "',wa_prwgamount.cenddate,wa_prwgamount.EleAmount0001 " + "\n" + "\r";
            sql += " from wa_prworkgroup " + "\n" + "\r";

            if (assignType == 1)
            {
                // Monthly: EleAmount0001 is summed per group across the range, and the row is
                // dated beginDate to endDate. For example, group G with 100 on one day and 50 on
                // another gets a single process row of 150 spanning the whole range.
                sql += " inner join (select cwgname,'" + beginDate + "' as cprdate,'" + endDate + "' as cenddate,sum(EleAmount0001) as EleAmount0001 from wa_prwgamount where wa_prwgamount.cgzgradenum = '" + cGZGradeNum + "' and wa_prwgamount.iyear = " + year + " and wa_prwgamount.cwgname " + wgWhere + " and wa_prwgamount.imonth = " + month + " and wa_prwgamount.cprdate >= '" + beginDate + "' and wa_prwgamount.cprdate <= '" + endDate + "' group by cwgname ) as wa_prwgamount on wa_prwgamount.cwgname = wa_prworkgroup.cwgcode " + "\n" + "\r";
            }
            else
            {
                // Other types: one process row per amount row, with cassigndate and cenddate both
                // equal to that row's cprdate. wgWhere is not applied in this subquery, but the
                // outer filter on cwgcode below applies it.
                sql += " inner join (select cwgname,cprdate,cprdate as cenddate,EleAmount0001 from wa_prwgamount where wa_prwgamount.cgzgradenum = '" + cGZGradeNum + "' and wa_prwgamount.iyear = " + year + " and wa_prwgamount.imonth = " + month + " and wa_prwgamount.cprdate >= '" + beginDate + "' and wa_prwgamount.cprdate <= '" + endDate + "' ) as wa_prwgamount on wa_prwgamount.cwgname = wa_prworkgroup.cwgcode " + "\n" + "\r";
            }

            // Keeps only groups of this grade and assignment type.
            sql += " where wa_prworkgroup.cgzgradenum = '" + cGZGradeNum + "' and wa_prworkgroup.cassigntype = '" + assignType + "' and wa_prworkgroup.cwgcode " + wgWhere + "; " + "\n" + "\r";

            // Result rows: one per group member per process row. cprdate is taken from the process
            // row's cassigndate and cassignkey links back to it.
            sql += " insert into " + PRTableCode + "(ckey,cgzgradenum,iyear,imonth,cdepcode,cwgname,cprdate,cpsn_num,cassignkey) " + "\n" + "\r";
            sql += " select newid(),wa_prworkgroup.cgzgradenum," + year + "," + month + ",wa_prworkgroup.cdepcode,WA_PRWorkGroupMember.cwgname,wa_prassignprocess.cassigndate,WA_PRWorkGroupMember.cpsn_num,wa_prassignprocess.ckey " + "\n" + "\r";
            sql += " from WA_PRWorkGroupMember inner join wa_prworkgroup on WA_PRWorkGroupMember.cwgname = wa_prworkgroup.cwgcode " + "\n" + "\r";
            sql += " inner join wa_prassignprocess on wa_prassignprocess.cwgname = wa_prworkgroup.cwgcode and wa_prassignprocess.cgzgradenum = '" + cGZGradeNum + "' and wa_prassignprocess.iyear = " + year + " and wa_prassignprocess.imonth = " + month + " and wa_prassignprocess.cassigndate >= '" + beginDate + "' and wa_prassignprocess.cassigndate <= '" + endDate + "' " + "\n" + "\r";
            // A member is included only if cEnterDate is on or before the process end and the
            // leave date is on or after the process start. A blank leave date is replaced by a
            // fixed late date, so members who have not left always pass.
            sql += " where wa_prworkgroup.cgzgradenum = '" + cGZGradeNum + "' and wa_prworkgroup.cassigntype = '" + assignType + "' and wa_prworkgroup.cwgcode " + wgWhere + " and WA_PRWorkGroupMember.cEnterDate <=wa_prassignprocess.cenddate and case when isnull(WA_PRWorkGroupMember.cLeaveDate,'') = '' then '2099-12-31' else WA_PRWorkGroupMember.cLeaveDate end >=wa_prassignprocess.cassigndate ; " + "\n" + "\r";

            // Links amount rows to the new process rows. Because of the left join, an amount row
            // with no matching process row gets a null cassignkey.
            sql += " update wa_prwgamount set cassignkey = wa_prassignprocess.ckey from wa_prwgamount left join wa_prassignprocess on wa_prwgamount.cgzgradenum = wa_prassignprocess.cgzgradenum and wa_prwgamount.cwgname = wa_prassignprocess.cwgname and wa_prwgamount.iyear = wa_prassignprocess.iyear and wa_prwgamount.imonth = wa_prassignprocess.imonth " + "\n" + "\r";
            if (assignType == 1)
            {
                // Monthly: the single process row of the range is matched by its cassigndate
                // falling inside the range.
                sql += " and wa_prassignprocess.cassigndate >='" + beginDate + "' and wa_prassignprocess.cassigndate <='" + endDate + "' " + "\n" + "\r";
            }
            else
            {
                // Other types: each amount row is matched to the process row of the same day.
                sql += " and wa_prwgamount.cprdate = wa_prassignprocess.cassigndate " + "\n" + "\r";
            }
            sql += " left join wa_prworkgroup on wa_prwgamount.cwgname = wa_prworkgroup.cwgcode" + "\n" + "\r";
            // The amount rows touched are limited to the range and to groups of this assignment
            // type.
            sql += " where wa_prwgamount.cgzgradenum = '" + cGZGradeNum + "' and wa_prwgamount.iyear = " + year + " and wa_prwgamount.imonth = " + month + " and wa_prwgamount.cwgname " + wgWhere + " and wa_prwgamount.cprdate >='" + beginDate + "' and wa_prwgamount.cprdate <='" + endDate + "' and wa_prworkgroup.cassigntype = '" + assignType + "'; " + "\n" + "\r";


            // Daily runs (assignType 0) copy hours per person per day, then link hour and score
            // rows by the same day (cday = cprdate).
            if (assignType == 0)
            {//表示是按天算薪
                #region 处理工时

                // Left join: a result row with no hour record gets a null EleAssign0008 rather
                // than keeping an old value.
                sql += " update wa_prassignresult set EleAssign0008 = wa_prworknum.iworknum " + "\n" + "\r";
                sql += " from wa_prassignresult " + "\n" + "\r";
                sql += " left join WA_PRWorkNum on wa_prworknum.cwgname = wa_prassignresult.cwgname and wa_prassignresult.cgzgradenum = wa_prworknum.cgzgradenum " + "\n" + "\r";
                sql += " and wa_prassignresult.cpsn_num = wa_prworknum.cpsn_num and wa_prassignresult.cprdate = wa_prworknum.cday " + "\n" + "\r";
                sql += " where wa_prassignresult.cgzgradenum = '" + cGZGradeNum + "' and wa_prassignresult.iyear = " + year + "\n" + "\r";
                sql += " and wa_prassignresult.imonth = " + month + " and wa_prassignresult.cwgname " + wgWhere + "\n" + "\r";
                sql += " and wa_prassignresult.cprdate >= '" + beginDate + "' and wa_prassignresult.cprdate <= '" + endDate + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "') " + "\n" + "\r";

                // Each hour row is linked to the result row of the same group, grade, person and
                // day.
                sql += " update wa_prworknum set cassignkey = wa_prassignresult.ckey " + "\n" + "\r";
                sql += " from wa_prworknum inner join wa_prassignresult on wa_prworknum.cwgname = wa_prassignresult.cwgname and wa_prassignresult.cgzgradenum = wa_prworknum.cgzgradenum " + "\n" + "\r";
                sql += " and wa_prassignresult.cpsn_num = wa_prworknum.cpsn_num and wa_prassignresult.cprdate = wa_prworknum.cday " + "\n" + "\r";
                sql += " where wa_prassignresult.cgzgradenum = '" + cGZGradeNum + "' and wa_prassignresult.iyear = " + year + "\n" + "\r";
                sql += " and wa_prassignresult.imonth = " + month + " and wa_prassignresult.cwgname " + wgWhere + "\n" + "\r";
                sql += " and wa_prassignresult.cprdate >= '" + beginDate + "' and wa_prassignresult.cprdate <= '" + endDate + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "') " + "\n" + "\r";
                #endregion

                #region 处理绩效
                // Each score row is linked to the result row of the same group, grade, person and
                // day.
                sql += " update wa_prscore set cassignkey = wa_prassignresult.ckey " + "\n" + "\r";
                sql += " from wa_prscore inner join wa_prassignresult on wa_prscore.cwgname = wa_prassignresult.cwgname and wa_prassignresult.cgzgradenum = wa_prscore.cgzgradenum " + "\n" + "\r";
                sql += " and wa_prassignresult.cpsn_num = wa_prscore.cpsn_num and wa_prassignresult.cprdate = wa_prscore.cday " + "\n" + "\r";
                sql += " where wa_prassignresult.cgzgradenum = '" + cGZGradeNum + "' and wa_prassignresult.iyear = " + year + "\n" + "\r";
                sql += " and wa_prassignresult.imonth = " + month + " and wa_prassignresult.cwgname " + wgWhere + "\n" + "\r";
                sql += " and wa_prassignresult.cprdate >= '" + beginDate + "' and wa_prassignresult.cprdate <= '" + endDate + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "') " + "\n" + "\r";
                #endregion                
            }
            else
            {
                #region 处理工时
                // Other types: hours are summed per group, person and grade over the range, and
                // the total is copied to each of that person's result rows in the range. For
                // example, 8 + 6 hours on two days gives 14.
                sql += " update wa_prassignresult set EleAssign0008 = wa_prworknum.iworknum " + "\n" + "\r";
                sql += " from wa_prassignresult " + "\n" + "\r";
                sql += " left join (" + "\n" + "\r";
                sql += "     select wa_prworknum.cwgname,wa_prworknum.cpsn_num,wa_prworknum.cgzgradenum,sum(wa_prworknum.iworknum) as iworknum " + "\n" + "\r";
                sql += "     from WA_PRWorkNum " + "\n" + "\r";
                sql += "     where wa_prworknum.cday <= '" + endDate + "' and wa_prworknum.cday >= '" + beginDate + "' " + "\n" + "\r";
                sql += "     group by wa_prworknum.cwgname,wa_prworknum.cpsn_num,wa_prworknum.cgzgradenum) as wa_prworknum " + "\n" + "\r";
                sql += " on wa_prworknum.cwgname = wa_prassignresult.cwgname and wa_prassignresult.cgzgradenum = wa_prworknum.cgzgradenum " + "\n" + "\r";
                sql += " and wa_prassignresult.cpsn_num = wa_prworknum.cpsn_num where wa_prassignresult.cgzgradenum = '" + cGZGradeNum + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.iyear = " + year + " and wa_prassignresult.imonth = " + month + "\n" + "\r";
                sql += " and wa_prassignresult.cwgname " + wgWhere + " and wa_prassignresult.cprdate >= '" + beginDate + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.cprdate <= '" + endDate + "' and wa_prassignresult.cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "') " + "\n" + "\r";

                // All hour rows in the range are linked to the person's result row; there is no
                // day match here.
                sql += " update wa_prworknum set cassignkey = wa_prassignresult.ckey " + "\n" + "\r";
                sql += " from wa_prworknum inner join wa_prassignresult on wa_prworknum.cwgname = wa_prassignresult.cwgname and wa_prassignresult.cgzgradenum = wa_prworknum.cgzgradenum " + "\n" + "\r";
                sql += " and wa_prassignresult.cpsn_num = wa_prworknum.cpsn_num " + "\n" + "\r";
                sql += " where wa_prworknum.cday <= '" + endDate + "' and wa_prworknum.cday >= '" + beginDate + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.cgzgradenum = '" + cGZGradeNum + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.iyear = " + year + " and wa_prassignresult.imonth = " + month + "\n" + "\r";
                sql += " and wa_prassignresult.cwgname " + wgWhere + " and wa_prassignresult.cprdate >= '" + beginDate + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.cprdate <= '" + endDate + "' and wa_prassignresult.cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "') " + "\n" + "\r";
                #endregion

                #region 处理绩效
                // Score rows in the range are linked to the person's result row in the same way.
                sql += " update wa_prscore set cassignkey = wa_prassignresult.ckey " + "\n" + "\r";
                sql += " from wa_prscore inner join wa_prassignresult on wa_prscore.cwgname = wa_prassignresult.cwgname and wa_prassignresult.cgzgradenum = wa_prscore.cgzgradenum " + "\n" + "\r";
                sql += " and wa_prassignresult.cpsn_num = wa_prscore.cpsn_num " + "\n" + "\r";
                sql += " where wa_prscore.cday <= '" + endDate + "' and wa_prscore.cday >= '" + beginDate + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.cgzgradenum = '" + cGZGradeNum + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.iyear = " + year + " and wa_prassignresult.imonth = " + month + "\n" + "\r";
                sql += " and wa_prassignresult.cwgname " + wgWhere + " and wa_prassignresult.cprdate >= '" + beginDate + "' " + "\n" + "\r";
                sql += " and wa_prassignresult.cprdate <= '" + endDate + "' and wa_prassignresult.cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "') " + "\n" + "\r";
                #endregion
            }

            // Each process row's EleVariable0002 gets the sum of EleAssign0008 over the result
            // rows pointing at it, e.g. members with 8, 6 and null hours give 14.
            sql += " update wa_prassignprocess set wa_prassignprocess.EleVariable0002 = wa_prassignresult.EleAssign0008 "
                + "from wa_prassignprocess inner join "
                + "(select cassignkey,sum(EleAssign0008) as EleAssign0008 from wa_prassignresult ";

            sql += " where wa_prassignresult.cgzgradenum = '" + cGZGradeNum + "' and wa_prassignresult.iyear = " + year + "\n" + "\r";
            sql += " and wa_prassignresult.imonth = " + month + " and wa_prassignresult.cwgname " + wgWhere + "\n" + "\r";
            sql += " and wa_prassignresult.cprdate >= '" + beginDate + "' and wa_prassignresult.cprdate <= '" + endDate + "' " + "\n" + "\r";
            sql += " and wa_prassignresult.cwgname in(select cwgcode from wa_prworkgroup where cassigntype = '" + assignType + "') " + "\n" + "\r";
            sql += " group by cassignkey ) as wa_prassignresult on wa_prassignprocess.ckey = wa_prassignresult.cassignkey " + "\n" + "\r";

            try
            {
                // The whole batch is sent in one call. On failure the exception message is
                // returned and no project runs.
                MngDataAccess.ExecuteByDotNetAdo(sql);
            }
            catch (Exception e)
            {
                r.Success = false;
                r.ErrMsg = "";
                r.ExceptionMsg = e.Message;

                return r;
            }

            // Loads the projects referenced by cassignproject of the work groups in scope, ordered
            // by key.
            DAWGAssignProject project = new DAWGAssignProject();
            PRTableData tdProject = null;
            project.GetPRData(out tdProject, " cast(wa_prassignproject.ckey as nvarchar(40)) in(select cassignproject from wa_prworkgroup where cgzgradenum = '" + cGZGradeNum + "' and cassigntype = " + assignType + " and cwgcode " + wgWhere + ") ", " wa_prassignproject.ckey ", -1, -1);
            foreach (PRRowData rowProject in tdProject)
            {
                // Each project runs on two sets of rows. The first is result rows of groups using
                // that project whose member is still in the group over the range. The second is
                // process rows of those groups within the range. The first failing project's
                // Result is returned, and the remaining projects do not run.
                r = project.Assign(rowProject,
                    " cast(" + _PRTableCode + ".ckey as nvarchar(40)) in(select " + PRTableCode + ".ckey from " + PRTableCode +
                    " inner join wa_prworkgroupmember on wa_prworkgroupmember.cwgname = " + PRTableCode + ".cwgname and " + PRTableCode + ".cpsn_num = wa_prworkgroupmember.cpsn_num " +
                    " where " + PRTableCode + ".cgzgradenum = '" + cGZGradeNum + "' and " + PRTableCode + ".iyear = " + year +
                    " and " + PRTableCode + ".imonth = " + month + " and " + PRTableCode + ".cwgname in(select cwgcode from wa_prworkgroup where cassignproject = '" + rowProject["ckey"].ToString() + "' and cassigntype = '" + assignType + "') and " + PRTableCode + ".cprdate >='" + beginDate + "' and " + PRTableCode + ".cprdate <='" + endDate + "' " +
                    "and WA_PRWorkGroupMember.cEnterDate <='" + endDate + "' and case when isnull(WA_PRWorkGroupMember.cLeaveDate,'') = '' then '2099-12-31' else WA_PRWorkGroupMember.cLeaveDate end >='" + beginDate +
                    "'  and " + PRTableCode + ".cwgname " + wgWhere + " ) ",
                    " cast(wa_prassignprocess.ckey as nvarchar(40)) in(select wa_prassignprocess.ckey from wa_prassignprocess where cgzgradenum = '" + cGZGradeNum + "' and iyear = " + year + " and imonth = " + month + " and cwgname in(select cwgcode from wa_prworkgroup where cassignproject = '" + rowProject["ckey"].ToString() + "' and cassigntype = '" + assignType +
                    "') and cassigndate >= '" + beginDate + "' and cassigndate <='" + endDate + "' and cwgname " + wgWhere + " ) ",
                    assignType, beginDate, endDate,"");
                if (r.Success == false) return r;
            }

            r.Success = true;
            return r;
        }

        /// <summary>
        /// Replaces td with a fresh read of the rows whose keys appear in td. If the read fails, td
        /// becomes null and the failing Result is returned.
        /// </summary>
        public Result GetPRTableDataByTD(ref PRTableData td, string sqlOrder)
        {
            string tmpTableName;
            // The base class copies td into a temporary table and returns its name. The table is
            // dropped below once the query has run.
            CreateTmpByTableData(td, out tmpTableName);


            string sqlWhere;
            // Selects only rows whose key is present in the temporary table.
            sqlWhere = " " + _PRTableCode + "." + _keyCode + " in (select " + _keyCode + " from " + tmpTableName + ")";

            PRTableData tdResult;
            Result r = GetPRData(out tdResult, sqlWhere, sqlOrder, -1, -1);

            DropTmpByTableData(tmpTableName);
            td = tdResult;

            return r;
        }

        /// <summary>
        /// Recomputes project items for the given result rows. It finds the process rows they point
        /// at and, for each, runs the projects of that process row's work group, passing cPRItem
        /// through.
        /// </summary>
        public Result CalcuteAssignResult(PRTableData td, string cPRItem)
        {
            Result r = new Result();

            PRTableData td1;
            string tWGAssignResults;
            // The temporary table holds the keys of td and is dropped in finally, even when a
            // project fails or throws.
            CreateTmpByTableData(td, out tWGAssignResults);

            try
            {

                //得到工作组专案资料
                PRTableData tdProcess;
                // Process rows are reached through cassignkey of the result rows whose keys are in
                // the temporary table.
                _daProcess.GetPRData(out tdProcess, " " + _daProcess.PRTableCode + ".ckey in(select cassignkey from wa_prassignresult where ckey in(select ckey from " + tWGAssignResults + "))", " ", -1, -1);

                // 循环计算工作组的专案
                foreach (PRRowData row in tdProcess)
                {
                    // Runs one project query per process row, using that row's work group as an
                    // escaped N'...' literal.
                    _daProject.GetPRData(out td1, " cast(wa_prassignproject.ckey as nvarchar(40)) in(select cassignproject from wa_prworkgroup where cwgcode = N'"
                        + EscapeSql(Convert.ToString(((PRValue)row["cwgname"]).Value)) + "') ",
                        " wa_prassignproject.ckey ", -1, -1);

                    foreach (PRRowData rowdp in td1)
                    {

                        // The result filter narrows to the given rows linked to this process row.
                        // The process filter 1=2 matches nothing, so only result rows are
                        // recalculated. Type and dates come from the process row.
                        r = _daProject.Assign(rowdp,
                            " cast(" + PRTableCode + ".ckey as nvarchar(40)) in(select ckey from " + tWGAssignResults + ")  and cast(" + PRTableCode + ".cassignkey as nvarchar(40)) = '" + row["ckey"] + "'  ",
                            " 1=2 ", Convert.ToInt16(((PRValue)row["cassigntype"]).Value),
                            row["cassigndate"].ToString(), row["cenddate"].ToString(),
                            cPRItem);
                        // Stops at the first failing project; the finally block still drops the
                        // temporary table.
                        if (r.Success == false) return r;
                    }
                }
                r.Success = true;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ExceptionMsg = ex.Message + "";
            }
            finally
            {
                base.DropTmpByTableData(tWGAssignResults);
            }
            return r;
        }


        /// <summary>
        /// 说明：得到算薪结果对应的工作组算薪过程记录
        /// </summary>
        /// <param name="assignResults">算薪结果</param>
        /// <param name="assignProcess">工作组算薪过程记录</param>
        /// <returns>Success为true表示查询成功，false表示查询失败</returns>
        public Result GetWGAssignProcess(PRTableData assignResults, out PRTableData assignProcess)
        {

            // Success is preset to true and changed only when the query throws.
            Result r = new Result();
            r.Success = true;
            string tWGAssignResults;
            // The base class copies the given result rows into a temporary table, which is dropped
            // in finally.
            CreateTmpByTableData(assignResults, out tWGAssignResults);
            try
            {

                //得到工作组专案资料
                _daProcess.GetPRData(out assignProcess,
                    " " + _daProcess.PRTableCode + ".ckey in(select cassignkey from wa_prassignresult where ckey in(select ckey from " + tWGAssignResults + "))", " ", -1, -1);

            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ExceptionMsg = ex.Message + "";
                // The out parameter has to be assigned on every path, so it is set to null when
                // the query throws.
                assignProcess = null;
            }
            finally
            {
                base.DropTmpByTableData(tWGAssignResults);
            }
            return r;
        }
    }
}

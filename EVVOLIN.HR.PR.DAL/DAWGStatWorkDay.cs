/*
 * Maintains daily work-count or score rows for work-group members under one pay grade; the
 * constructor's flag picks the table and the value column. GetPRData pages rows through a stored
 * procedure grouped per work group and person, and GetPRDataCount counts those groups. MakeData
 * inserts one row per active member per day across a date range, skipping rows that already exist.
 * It can then overwrite work counts from attendance day results.
 */
using System;
using System.Data.SqlClient;
using EVVOLIN.HR.PR.Model;
using ADODB;

namespace EVVOLIN.HR.PR.DAL
{
    /// <summary>
    /// DAWGStatWorkDay 的摘要说明。
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class DAWGStatWorkDay : DAPRBaseClass
    {
        /// <summary>
        /// True selects WA_PRWorkNum and iworknum; false selects WA_PRScore and iscore. The choice
        /// is fixed at construction.
        /// </summary>
        private bool bWorkDay;

        public DAWGStatWorkDay(bool workDay)
		{
            _keyCode = "ckey";
            bWorkDay = workDay;
            if (bWorkDay)
                _PRTableCode = "WA_PRWorkNum";
            else
                _PRTableCode = "WA_PRScore";
            _strSaveSql = "declare @i int ; set @i = 0; ";
		}

        public bool IsWorkDay
        {
            get
            {
                return bWorkDay;
            }
        }

        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Hides the inherited parameterless overload and passes -1 for both paging arguments.
        /// </summary>
        public new Result GetPRData(out PRTableData td)
        {
            return this.GetPRData(out td, -1, -1);
        }

        public override Result GetPRData(out PRTableData td, string sqlWhere, string sqlOrder, int pageSize, int pageIndex)
        {
            Result r = new Result();
            string sql;
			string fields = "";
			string tables = "";
			sql="select ";
            td = null;
			PRFields pf=LoadPRFields(_PRTableCode);
			
            // May rewrite sqlWhere and sqlOrder through ref before they are embedded below.
            GetSelectSql(pf, _PRTableCode, out fields, out tables, ref sqlWhere, ref sqlOrder);
			
			SqlDataReader dr;


            // Each text argument is quote-doubled because it becomes a procedure literal. Rows are
            // grouped by work group code joined with person number, and only groups with at least
            // one cday are returned.
            sql = "exec wa_sp_PRGetRecordsPaginationByPsn N'" + tables.Replace("'", "''") + "', '" + sqlOrder.Replace("'", "''") + "', '" + fields.Replace("'", "''") + "', '" + sqlWhere.Replace("'", "''") +
                "', '" + _PRTableCode + "." + _keyCode.Replace("'", "''") + "', " + pageSize.ToString() + ", " + pageIndex.ToString() + ",0" +
                ",'" + _PRTableCode + ".cwgname + " + _PRTableCode + ".cpsn_num','count(" + _PRTableCode + ".cday) > 0' ";
            try
            {
                dr = MngDataAccess.ExecuteReaderByDotNetAdo(sql);
                td = this.FillPRTableData(dr, pf);
                r.Success = true;
                return r;
            }
            catch (Exception exp)
            {
                // On failure td stays null and ExceptionMsg carries the full SQL.
                pf = null;
                r.ExceptionMsg = "执行sql语句：" + sql + "时出错,错误信息：" + exp.Message;
                r.Success = false;
                return r;
            }
        }

        /// <summary>
        /// Counts distinct work group plus person pairs, matching GetPRData's grouping. sqlWhere
        /// follows WHERE as-is, so it must be a non-empty condition.
        /// </summary>
        public override int GetPRDataCount(string sqlWhere)
        {
            try
            {
                return (int)MngDataAccess.ExecuteScalarByDotNetAdo("select count(distinct " + this._PRTableCode + ".cwgname + " + this._PRTableCode + ".cpsn_num) from " + this._PRTableCode + " left join wa_prworkgroup on " +
                    this._PRTableCode + ".cwgname = wa_prworkgroup.cwgcode where " + sqlWhere + " ");
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public Result MakeData(string cGZGradeNum, string cDept, string cWorkGroup, string sDate, string eDate,bool GetDataFromTM)
        {
            Result r = new Result();
            // Escaped once here and embedded in every statement below; a null cDept or cWorkGroup
            // stays null and the later Trim calls throw.
            cGZGradeNum = EscapeSql(cGZGradeNum);
            cDept = EscapeSql(cDept);
            cWorkGroup = EscapeSql(cWorkGroup);
            string sql;
            // Builds an insert-select template in which ##$$%% stands for the day. New rows get a
            // fresh guid key, blastflag 1 and a value of 0.
            sql = "insert into " + this.PRTableCode + "(ckey,cwgname,cgzgradenum,cpsn_num,cdepcode,cday,blastflag";
            if (bWorkDay)
                sql = sql + ",iworknum";
            else
                sql = sql + ",iscore";
            sql = sql + ")";
            sql += "\n\r";
            sql = sql + " select newid(),wa_prworkgroupmember.cwgname,wa_prworkgroup.cgzgradenum,wa_prworkgroupmember.cpsn_num " +
                " ,wa_prworkgroup.cdepcode,'##$$%%',1,0 from wa_prworkgroupmember " +
                " left join wa_prworkgroup on wa_prworkgroupmember.cwgname = wa_prworkgroup.cwgcode " +
                " where wa_prworkgroup.cgzgradenum = '" + cGZGradeNum + "' ";
            if (cDept.Trim() != string.Empty)
                sql = sql + " and wa_prworkgroup.cdepcode =N'" + cDept + "' ";
            if (cWorkGroup.Trim() != string.Empty)
                sql = sql + " and wa_prworkgroup.cwgcode =N'" + cWorkGroup + "' ";
            // A blank end or leave date is treated as open-ended by substituting a far-future
            // date, so only groups and members active on that day qualify.
            sql = sql + " and wa_prworkgroup.cbegindate <= '##$$%%' and case when isnull(wa_prworkgroup.cenddate,'') = '' then '2099-12-31' else wa_prworkgroup.cenddate end >='##$$%%' ";
            sql = sql + " and wa_prworkgroupmember.centerdate <='##$$%%' and case when isnull(wa_prworkgroupmember.cleavedate,'') = '' then '2099-12-31' else wa_prworkgroupmember.cleavedate end >='##$$%%' ";
            // Skips members who already have a row for that work group, person and day, comparing
            // the three joined by a separator, so rerunning a range adds only the missing rows.
            sql = sql + " and wa_prworkgroup.cwgcode +'~~!!@@' + wa_prworkgroupmember.cpsn_num + '~~!!@@' + '##$$%%' not in(select cwgname + '~~!!@@' + cpsn_num + '~~!!@@' + cday from " + this.PRTableCode + " where cgzgradenum = '" + cGZGradeNum + "' and cday = '##$$%%' ";
            if (cDept.Trim() != string.Empty)
                sql = sql + " and cdepcode =N'" + cDept + "' ";
            if (cWorkGroup.Trim() != string.Empty)
                sql = sql + " and cwgcode =N'" + cWorkGroup + "' ";
            sql = sql + " ) ";

            string sql_Tm_Update = "";
            // Both bounds go through Convert.ToDateTime, so an unparsable string throws out of the
            // method. The range is inclusive, and an end before the start inserts nothing.
            DateTime iDate = System.Convert.ToDateTime(sDate);
            while (iDate.CompareTo(System.Convert.ToDateTime(eDate)) <= 0)
            {
                // Zero-pads month and day, so month 3 and day 5 become 03 and 05, giving the
                // string written into cday.
                string s = iDate.Year.ToString() + '-';
                if (iDate.Month.ToString().Length == 1)
                    s = s + '0' + iDate.Month.ToString();
                else
                    s = s + iDate.Month.ToString();
                s = s + '-';
                if (iDate.Day.ToString().Length == 1)
                    s = s + '0' + iDate.Day.ToString();
                else
                    s = s + iDate.Day.ToString();

                // Each day runs as its own statement; a failure returns at once, and days already
                // executed are not undone here.
                try
                {
                    MngDataAccess.ExecuteByDotNetAdo(sql.Replace("##$$%%", s));

                }
                catch (Exception exp)
                {
                    r.Success = false;
                    r.ErrMsg = exp.Message;
                    r.ExceptionMsg = exp.Message + " MakeData " + sql.Replace("##$$%%", s);
                    return r;
                }
                iDate = iDate.AddDays(1);
            }
            
            //从考勤模块中获取数据
            if (GetDataFromTM && bWorkDay)
            {
                // Sets iworknum to nworkhours1 divided by nworkhours, or 0 when nworkhours is 0 or
                // null, and copies nworkhours1 into iworkhour. The date bounds use sDate and eDate
                // as passed.
                sql_Tm_Update = " update wa_prworknum set iworknum = case when isnull(nworkhours,0)=0 then 0 else isnull(nworkhours1,0)/isnull(nworkhours,0) end,iworkhour = nworkhours1 ";
                sql_Tm_Update += " from wa_prworknum inner join hr_tm_dayresult on wa_prworknum.cpsn_num = hr_tm_dayresult.cpsn_num and wa_prworknum.cday = hr_tm_dayresult.ddutydate ";
                sql_Tm_Update = sql_Tm_Update + " where wa_prworknum.cgzgradenum = '" + cGZGradeNum + "' and wa_prworknum.cday>='" + EscapeSql(sDate) + "' and wa_prworknum.cday<='" + EscapeSql(eDate) + "' ";
                if (cDept.Trim() != string.Empty)
                    sql_Tm_Update = sql_Tm_Update + " and wa_prworknum.cdepcode =N'" + cDept + "' ";
                if (cWorkGroup.Trim() != string.Empty)
                    sql_Tm_Update = sql_Tm_Update + " and wa_prworknum.cwgname =N'" + cWorkGroup + "' ";
                sql_Tm_Update = sql_Tm_Update + " ; " + '\n' + '\r';
 
                // Runs after the ratio update, so people with btaketm = 0 end with iworknum 1
                // whatever their attendance data says.
                sql_Tm_Update = sql_Tm_Update + " update wa_prworknum set iworknum = 1 from wa_prworknum left join hr_hi_person on wa_prworknum.cpsn_num = hr_hi_person.cpsn_num ";
                sql_Tm_Update = sql_Tm_Update + " where wa_prworknum.cgzgradenum = '" + cGZGradeNum + "' and wa_prworknum.cday>='" + EscapeSql(sDate) + "' and wa_prworknum.cday<='" + EscapeSql(eDate) + "' and hr_hi_person.btaketm = 0 ";
                if (cDept.Trim() != string.Empty)
                    sql_Tm_Update = sql_Tm_Update + " and wa_prworknum.cdepcode =N'" + cDept + "' ";
                if (cWorkGroup.Trim() != string.Empty)
                    sql_Tm_Update = sql_Tm_Update + " and wa_prworknum.cwgname =N'" + cWorkGroup + "' ";
                sql_Tm_Update = sql_Tm_Update + " ; " + '\n' + '\r';

                // Both updates go out as one batch; on an error the batch text is placed in
                // ExceptionMsg.
                try
                {
                    MngDataAccess.ExecuteByDotNetAdo(sql_Tm_Update);

                }
                catch (Exception exp)
                {
                    r.Success = false;
                    r.ErrMsg = exp.Message;
                    r.ExceptionMsg = exp.Message + " GetDataFromTM " + sql_Tm_Update;
                    return r;
                }

            }

            r.Success = true;
            return r;
        }
    }
}

/*
 * Data access for work groups and their members. One instance targets either the group table or
 * the member table, depending on WGType, which sets the inherited _PRTableCode and _keyCode. The
 * duplicate and modification checks pass a WHERE fragment, qualified with the current table name,
 * to the inherited GetPRDataCount, so WGType must match the table being checked. The usage checks
 * query a fixed list of piece-rate tables in turn and stop at the first hit. The constructor
 * starts the inherited save batch by declaring SQL variable @i set to 0.
 */
using System;
using System.Data.SqlClient;
using ADODB;
using System.Collections;
using EVVOLIN.HR.PR.Model;
using EVVOLIN.HR.PR.MultiLan;

namespace EVVOLIN.HR.PR.DAL
{
    /// <summary>
    /// Exposed to COM through an AutoDual class interface.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class DAWGWorkGroup:DAPRBaseClass
    {
        public DAWGWorkGroup(WGDocType wgType)
        {

            WGType = wgType;
            _strSaveSql = "declare @i int ; set @i = 0; ";
        }
        WGDocType _wgType;
        /// <summary>
        /// Setting the type switches the target table: WGMember selects the member table and any
        /// other value the work group table. Both use ckey as the key column.
        /// </summary>
        public WGDocType WGType
        {
            get { return _wgType; }
            set
            {
                _wgType = value;
                if (_wgType == WGDocType.WGMember)
                {
                    _PRTableCode = "WA_PRWorkGroupMember";
                    _keyCode = "ckey";
                }
                else
                {
                    _PRTableCode = "wa_prworkgroup";
                    _keyCode = "ckey";
                }
            }
        }

        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        public bool CheckWorkGroupCodeIsRepeat(string code)
        {
            // True when a row already has this group code; the code is trimmed before the
            // comparison and must not be null.
            int iCnt = GetPRDataCount(" " + _PRTableCode + ".cwgcode = N'" + EscapeSql(code.Trim()) + "' ");
            if (iCnt > 0) return true; else return false;

        }
        public bool CheckWorkGroupMemberRepeat(PRRowData rd)
        {
            // The group name is read through the PRValue wrapper's Value, while cpsn_num and ckey
            // use the cell's ToString directly.
            string cwgname = ((PRValue)(rd["cwgname"])).Value.ToString();
            string cpsn_num = rd["cpsn_num"].ToString();
            string ckey = rd["ckey"].ToString();

            // True when the same person is already in the same group under a different ckey.
            // Excluding the row's own key keeps an edited row from matching itself.
            int iCnt = GetPRDataCount(" " + _PRTableCode + ".cwgname = N'" + EscapeSql(cwgname.Trim()) + "' and " + _PRTableCode + ".cpsn_num =N'" + EscapeSql(cpsn_num) + "' and " + _PRTableCode + ".ckey <>'" + EscapeSql(ckey) + "' ");
            if (iCnt > 0) return true; else return false;
        }
        public bool CheckWorkGroupMemberPsn(PRRowData rd)
        {
            string cwgname = ((PRValue)(rd["cwgname"])).Value.ToString();
            string cpsn_num = rd["cpsn_num"].ToString();
            string ckey = rd["ckey"].ToString();

            // The reverse test: true when this row's key exists in the group with a different
            // person, meaning the person on an existing member row was changed.
            int iCnt = GetPRDataCount(" " + _PRTableCode + ".cwgname = N'" + EscapeSql(cwgname.Trim()) + "' and " + _PRTableCode + ".cpsn_num <>N'" + EscapeSql(cpsn_num) + "' and " + _PRTableCode + ".ckey ='" + EscapeSql(ckey) + "' ");
            if (iCnt > 0) return true; else return false;
        }
        public bool CheckWorkGroupMemberIsBeUsed(PRRowData rd)
        {
            string cwgname = EscapeSql(((PRValue)(rd["cwgname"])).Value.ToString());
            string cpsn_num = EscapeSql(rd["cpsn_num"].ToString());


            // A membership counts as used if the group and person pair appears in the assign
            // result, work number or score tables, checked in that order and stopping at the first
            // match.
            string sql = "select 1 from wa_prassignresult where cwgname = N'" + cwgname + "' and cpsn_num = N'" + cpsn_num + "'";
            long iCnt = MngDataAccess.ExecuteReadRow(sql);
            if (iCnt > 0) return true;
            else
            {
                sql = "select 1 from wa_prworknum where cwgname = N'" + cwgname + "' and cpsn_num = N'" + cpsn_num + "'";
                iCnt = MngDataAccess.ExecuteReadRow(sql);
                if (iCnt > 0) return true;
                else
                {
                    sql = "select 1 from wa_prscore where cwgname = N'" + cwgname + "' and cpsn_num = N'" + cpsn_num + "'";
                    iCnt = MngDataAccess.ExecuteReadRow(sql);
                    if (iCnt > 0) return true; else return false;
                }
            }

        }
        public bool CheckWorkGroupIsBeUsed(PRRowData rd)
        {
            // The group's cwgcode value is matched against each table's cwgname column.
            string cwgname = EscapeSql(rd["cwgcode"].ToString());


            // Seven tables are checked in turn, ending with the member table. The method returns
            // false only when none of them has a row for this group.
            string sql = "select 1 from wa_prwgdetail where cwgname = N'" + cwgname + "'";
            long iCnt = MngDataAccess.ExecuteReadRow(sql);
            if (iCnt > 0) return true;
            else
            {
                sql = "select 1 from wa_prwgamount where cwgname = N'" + cwgname + "'";
                iCnt = MngDataAccess.ExecuteReadRow(sql);
                if (iCnt > 0) return true;
                else
                {
                    sql = "select 1 from wa_prassignresult where cwgname = N'" + cwgname + "'";
                    iCnt = MngDataAccess.ExecuteReadRow(sql);
                    if (iCnt > 0) return true;
                    else
                    {
                        sql = "select 1 from wa_prassignprocess where cwgname = N'" + cwgname + "'";
                        iCnt = MngDataAccess.ExecuteReadRow(sql);
                        if (iCnt > 0) return true;
                        else
                        {
                            sql = "select 1 from wa_prworknum where cwgname = N'" + cwgname + "'";
                            iCnt = MngDataAccess.ExecuteReadRow(sql);
                            if (iCnt > 0) return true;
                            else
                            {
                                sql = "select 1 from wa_prscore where cwgname = N'" + cwgname + "'";
                                iCnt = MngDataAccess.ExecuteReadRow(sql);
                                if (iCnt > 0) return true; 
                                else
                                {
                                
                                    sql = "select 1 from wa_prworkgroupmember where cwgname = N'" + cwgname + "'";
                                    iCnt = MngDataAccess.ExecuteReadRow(sql);
                                  
                                    if (iCnt > 0) return true; else return false;
                                }
                                
                            }
                            
                        }
                        
                    }
                }
            }



        }
        /// <summary>
        /// get psn enter unit date
        /// </summary>
        /// <param name="psnCode"></param>
        /// <returns></returns>
        public string GetPsnEnterUnitDate(string psnCode)
        {
            // A null result becomes an empty string; otherwise the value's ToString text is
            // returned.
            string sqlSelect = "select dEnterUnitDate from hr_hi_person where cpsn_num=N'" + EscapeSql(psnCode) + "' ";
            object result = MngDataAccess.ExecuteScalarByDotNetAdo(sqlSelect);
            if (result == null) return ""; else return result.ToString();
        }
        public bool CheckWorkGroupCodeIsModify(PRRowData rd)
        {
            // True when this key exists with a different group code, meaning the code of an
            // existing group was edited.
            int iCnt = GetPRDataCount(" " + _PRTableCode + ".ckey = '" + EscapeSql(rd["ckey"].ToString()) + "' and " + _PRTableCode + ".cwgcode <>N'" + EscapeSql(rd["cwgcode"].ToString()) + "' ");
            if (iCnt > 0) return true; else return false;

        }
    }
}

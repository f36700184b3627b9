/*
 * Turns a reference value typed by a user into a code and display text, and looks up department
 * codes for people and work groups. CheckRefContent first checks a cache held by this instance. On
 * a miss it sets up the shared reference component with a type and a filter, validates the value
 * through it and caches the result. Values of type "reason" are searched directly in the reason
 * table instead. The lookup helpers build SQL with quote-doubled parameters and run it through
 * MngDataAccess.
 */
using System;
using System.Text.RegularExpressions;
using EVVOLIN.HR.PR.Model;
using System.Data.SqlClient;
using ADODB;
using HRRef;

namespace EVVOLIN.HR.PR.DAL
{
    /// <summary>
    /// DARef 的摘要说明。
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class DARef
    {
        /// <summary>
        /// Login object read once in the constructor and passed by reference to every validation
        /// call on the reference component.
        /// </summary>
        private Object _login;
        /// <summary>
        /// Cache of resolved values, keyed by reference object, the lowered and trimmed input, and
        /// the caller's original filter; it lives as long as this instance.
        /// </summary>
        private PRRefCaches _refCache;
        /// <summary>
        /// One reference component reused by every CheckRefContent call; each call overwrites its
        /// type, archive id and flags before validating, so the properties always hold the last
        /// call's settings.
        /// </summary>
        private clsRefClass _refClass = new clsRefClass();
        /// <summary>
        /// 构造函数
        /// </summary>
        public DARef()
        {
            _login = MngDataAccess.U8Login;
            _refCache = new PRRefCaches();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; null is
        /// returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 验证参照内容的正确性
        /// </summary>
        /// <param name="strValue">输入值</param>
        /// <param name="code">输出代码</param>
        /// <param name="strLimit">条件</param>
        /// <returns>返回调用结果</returns>
        /// <remarks>为了方便我们调用了HR基础平台的参照接口</remarks>
        public Result CheckRefContent(string refObject,ref string strValue,out string code,string strLimit,bool lastLevelFlag)
        {
            Result r=new Result();
    		code="";
            // Normalized input used only for the cache key; the value actually validated is
            // strValue as given.
            string sTmp = strValue == null ? "" : strValue.ToLower().Trim();
            string strLimit_s;
            // strLimit_s keeps the caller's filter from before the type-specific rewrites below,
            // so cache keys never contain the added bhideflag or leading-space parts.
            if (strLimit == null)
            {
                strLimit = "";
                strLimit_s = "";
            }
            else
                strLimit_s = strLimit;
            // A null refObject fails at the first ToLower and lands in the outer catch with the
            // generic busy message.
            try
            {
                PRValue v = null;
                string mySql;
                if (refObject != "" && refObject.ToLower() != "reason")
                {
                    if (strValue != "" && strValue != null)
                    {
                        // On a cache hit the stored display text and code are returned at once,
                        // without calling the component.
                        v = _refCache[refObject.ToLower().Trim() + _refCache.Split + sTmp + _refCache.Split + strLimit_s.ToLower().Trim()];
                        if (v != null)
                        {
                            strValue = v.Display;
                            code = v.Value;
                            r.Success = true;
                            return r;
                        }
                        // Any object name containing hr_ct anywhere selects type 9; other names
                        // are matched exactly in lowercase, and unknown names fall back to type 6.
                        Match match = Regex.Match(refObject.ToLower(), "hr_ct");
                        if (match.Length > 0)
                        {
                            _refClass.RefType = 9;
                        }
                        else
                        {
                            switch (refObject.ToLower())
                            {
                                case "department":
                                    _refClass.RefType = 1;
                                    break;              
                                case "hr_om_duty":
                                    _refClass.RefType = 2;
                                    break;
                                case "hr_hi_person":
                                    _refClass.RefType = 4;
                                    break;
                                case "hr_om_job":
                                    _refClass.RefType = 3;
                                    break;
                                default:
                                    _refClass.RefType = 6;
                                    break;
                            }
                        }
						_refClass.ArchiveID=refObject;
                        _refClass.LastLevel = lastLevelFlag;
                        _refClass.AuthControl=false;
                        _refClass.bEdit=false;
                        // Only types 4 and 9 rewrite the filter. Type 4 just gets a leading space.
                        // For type 9, filter "a=1" with lastLevelFlag true becomes "bhideflag=0
                        // and a=1 and bchildflag=0".
                        switch (_refClass.RefType)
                        {
                            case 4:
                                if (strLimit == "" || strLimit == null)
                                    strLimit = " ";
                                else
                                    strLimit = " " + strLimit;
                                break;
                            case 9:
                                if (strLimit == "" || strLimit == null)
                                    strLimit = "bhideflag=0 ";
                                else
                                    strLimit = "bhideflag=0  and " + strLimit;
                                if (lastLevelFlag == true)
                                    strLimit = strLimit + " and bchildflag=0";
                                break;
                        }            

                        // An exception from the component gives a failed result carrying the value
                        // and the final filter. It then flows into the failure branch below, which
                        // replaces ErrMsg with the localized not-found text but keeps
                        // ExceptionMsg.
                        try
                        {
                            r.Success = _refClass.QueryIsValid(ref _login, strValue, strLimit);
                        }
                        catch (Exception exp)
                        {
                            r.Success = false;
                            r.ErrMsg = "调用HRRef.dll异常 strValue:" + strValue + " strLimit:" + strLimit;
                            r.ExceptionMsg = exp.Message;
                        }
                        if (r.Success)
                        {
                            // On success the ref parameter strValue is replaced by the component's
                            // description, so the caller gets the display text back instead of
                            // what was typed; only successes are cached.
                            strValue = _refClass.Description;
                            code = _refClass.RefID;
                            v = new PRValue();
                            v.Value = code;
                            v.Display = strValue;
                            _refCache.Add(refObject.ToLower().Trim(), sTmp, v, strLimit_s);
                            r.Success = true;
                        }
                        else
                        {
                            r.Success = false;
                            r.ErrMsg = MultiLan.MngMultiLan.LoadID("EVVOLIN.HR.WA.DAL.daref.00050"); //"没有这个参照项目的记录: "
                        }
                    }
                    else
                    {
                        // An empty or null value counts as valid and yields an empty code.
                        code = "";
                        r.Success = true;
                    }
                    return r;
                }
                else if (refObject.ToLower() == "reason")
                {
                    if (strValue != "" && strValue != null)
                    {
                        // Substring match on either code or name, limited to reason type 14; the
                        // first row returned wins, nothing is cached, and strLimit and
                        // lastLevelFlag are ignored.
                        mySql = "select creasoncode,creasonname from reason where ireasontype = 14 and (creasoncode like N'%" + EscapeSql(strValue) + "%' or creasonname like N'%" + EscapeSql(strValue) + "%')";
                        Recordset rs = MngDataAccess.ExecuteReader(mySql);
                        if (!(rs.EOF || rs.BOF))
                        {
                            code = rs.Fields["creasoncode"].Value.ToString();
                            strValue = rs.Fields["creasonname"].Value.ToString();
                            r.Success = true;
                        }
                        else
                        {
                            r.Success = false;
                            r.ErrMsg = MultiLan.MngMultiLan.LoadID("EVVOLIN.HR.WA.DAL.daref.00051"); //"没有这个参照项目的记录: "
                        }
                    }
                    else
                    {
                        code = "";
                        r.Success = true;
                    }
                    return r;
                }
                // Reached only when refObject is the empty string; the message goes to
                // ExceptionMsg and ErrMsg stays unset.
                r.ExceptionMsg = MultiLan.MngMultiLan.LoadID("EVVOLIN.HR.WA.DAL.daref.00052"); //没有这个内部参照项目
				r.Success=false;
				return r;
            }
            catch (Exception exp)
            {
                r.ExceptionMsg="获得参照编码、描述出错 ShowReferContent"+exp.Message;
                r.ErrMsg="服务器繁忙，请重新登陆U8后再试.";
                r.Success=false;
         		return r;				
            }
        }

        /// <summary>
        /// Returns the person's department code, or an empty string when psnCode is blank or the
        /// query or ToString throws. psnCode must not be null, because Trim runs outside the try.
        /// </summary>
        public string GetPsnAdminDep(string psnCode)
        {
            string sql = "";
            if (psnCode.Trim() != "")
            {
                try
                {
                    sql = "select cdept_num from hr_hi_person where cpsn_num = N'" + EscapeSql(psnCode) + "'";
                    return MngDataAccess.ExecuteScalarByDotNetAdo(sql).ToString();
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp.Message);
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Same pattern as GetPsnAdminDep, but reads the department from the pay-person table for
        /// one pay grade through ExecuteScalar.
        /// </summary>
        public string GetPsnPayDep(string psnCode,string cGZGradeNum)
        {
            string sql = "";
            if (psnCode.Trim() != "")
            {
                try
                {
                    sql = "select cdept_num from wa_psn where cGZGradeNum = '" + EscapeSql(cGZGradeNum) + "' and cpsn_num = N'" + EscapeSql(psnCode) + "'";
                    return MngDataAccess.ExecuteScalar(sql).ToString();
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp.Message);
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Returns a work group's department code, or an empty string for a blank code or any
        /// error.
        /// </summary>
        public string GetWorkGroupDep(string code)
        {
            string sql = "";
            if (code.Trim() != "")
            {
                try
                {
                    sql = "select cdepcode from wa_prworkgroup where cwgcode = N'" + EscapeSql(code) + "' ";
                    return MngDataAccess.ExecuteScalar(sql).ToString();
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp.Message);
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Reads the key column and display column configured for a table code; strCode and strName
        /// keep their incoming values when refObject is empty or no row matches, and query errors
        /// are rethrown.
        /// </summary>
        public void GetRefObjectKeyCode(string refObject, ref string strCode,ref string strName)
        {
            string sql = "";
            if (refObject.Length > 0)
            {
                try
                {
                    sql = "select vMainKey,vDisplayItem from hr_sys_setdict where ctablecode ='" + EscapeSql(refObject) + "'";
                    Recordset rs = MngDataAccess.ExecuteReader(sql);
                    if (rs.BOF == false && rs.EOF == false)
                    {
                        rs.MoveFirst();
                        strCode = rs.Fields["vmainkey"].Value.ToString();
                        strName = rs.Fields["vDisplayItem"].Value.ToString();
                    }
                }
                catch (Exception exp)
                {
                    throw exp;
                }
            }
        }

    }
}

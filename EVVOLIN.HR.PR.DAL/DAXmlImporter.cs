/*
 * Stores and lists saved XML import and export templates for one table key. Each template is a row
 * in WA_PRXmlImporter holding head and tail XML text per user, description and type. GetXmlList
 * loads a user's templates into a PRTableData keyed by ckey. SaveXmlList applies one template's
 * pending Operate value, and CheckDescIsRepeat lets callers reject a duplicate description before
 * saving.
 */
using System;
using System.Data.SqlClient;
using ADODB;
using System.Collections;
using EVVOLIN.HR.PR.Model;
using EVVOLIN.HR.PR.MultiLan;

namespace EVVOLIN.HR.PR.DAL
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class DAXmlImporter
    {
        string _tableKey;
        public DAXmlImporter(string tableKey)
        {
            _tableKey = tableKey;
        }

        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// get  xmllist
        /// </summary>
        /// <param name="userID"> user id</param>
        /// <param name="type"> importer type  (export/import)</param>
        /// <returns></returns>
        public PRTableData GetXmlList(string userID, int type)
        {
            // Entries are marked UnOperate, so SaveXmlList issues no SQL for them until the caller
            // changes Operate.
            PRTableData result = new PRTableData("ckey");

            string sqlSelect = "select * from WA_PRXmlImporter where cUserID =N'" + EscapeSql(userID) + "' and cTableKey = '" + EscapeSql(_tableKey) + "' and itype = " + type + " order by cdesc;";

            System.Data.SqlClient.SqlDataReader sqlRd = MngDataAccess.ExecuteReaderByDotNetAdo(sqlSelect);
            while (sqlRd.Read())
            {
                XmlImporter xmlImporter = new XmlImporter();
                xmlImporter.Operate = OperateType.UnOperate;
                // Braces are stripped from the stored key, e.g. "{abc}" becomes "abc".
                xmlImporter.Key = sqlRd["ckey"].ToString().Replace("{", "").Replace("}", "");
                xmlImporter.TableKey = _tableKey;
                xmlImporter.UserID = userID;
                xmlImporter.XmlHead = sqlRd["nxmlhead"].ToString();
                xmlImporter.XmlTail = sqlRd["nxmltail"].ToString();
                xmlImporter.Description = sqlRd["cdesc"].ToString();
                xmlImporter.Type = Convert.ToInt16(sqlRd["itype"].ToString());
                result.Add(xmlImporter);
            }
            sqlRd.Close();
            return result;
        }

        public Result SaveXmlList(XmlImporter importer)
        {
            Result result = new Result();
            string sql = "";
            result.Success = true;
            // Modify and Add both delete any row with this key before inserting, so saving
            // replaces an existing row; Del only deletes. Any other operation leaves sql empty,
            // and the method returns success without a query.
            if (importer.Operate == OperateType.Modify || importer.Operate == OperateType.Add || importer.Operate == OperateType.Del)
            {
                sql = " delete WA_PRXmlImporter where ckey = '" + EscapeSql(importer.Key) + "'; ";
            }
            if (importer.Operate == OperateType.Modify || importer.Operate == OperateType.Add)
            {
                // Head and tail are escaped inline rather than through EscapeSql, so they must not
                // be null here.
                sql += " insert into WA_PRXmlImporter(cKey,cUserID,cTableKey,cDesc,nXmlhead,nxmltail,itype) " + '\n' + '\r';
                sql += " values('" + EscapeSql(importer.Key) + "',N'" + EscapeSql(importer.UserID) + "','" + EscapeSql(importer.TableKey) + "',N'" + EscapeSql(importer.Description) + "',N'" + importer.XmlHead.Replace("'", "''") + "',N'" + importer.XmlTail.Replace("'", "''") + "'," + importer.Type + ")";
            }
            try
            {
                // The delete and the insert are sent as one command text.
                if (sql.Trim().Length > 0)
                    MngDataAccess.ExecuteByDotNetAdo(sql);
            }
            catch (System.Exception e)
            {
                // ExceptionMsg carries the SQL text for diagnosis, while ErrMsg holds only the
                // database message.
                result.Success = false;
                result.ExceptionMsg = e.Message + " 执行sql " + sql;
                result.ErrMsg = e.Message;
            }
            return result;

        }
        /// <summary>
        /// check xmlimporter description is repeate
        /// </summary>
        /// <param name="sDesc"> desc</param>
        /// <param name="userID"> user id</param>
        /// <param name="type"> importer type</param>
        /// <returns></returns>
        public bool CheckDescIsRepeat(string sDesc, string userID, int type)
        {

            // The match covers description, user and type but not the table key, so the same
            // description saved under another table also counts as a repeat.
            string sqlSelect = " select 0 from WA_PRXmlImporter where cDesc = N'" + EscapeSql(sDesc) + "' and cUserID =N'" + EscapeSql(userID) + "' and itype = " + type + " ";
            if (MngDataAccess.ExecuteReadRow(sqlSelect) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
    }
}

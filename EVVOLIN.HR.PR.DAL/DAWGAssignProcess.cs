/*
 * Configures the base record class for assignment-process rows: key column ckey, table
 * WA_PRAssignProcess, and a save-SQL prefix that declares @i set to 0.
 */
using System.Data.SqlClient;
using EVVOLIN.HR.PR.Model;
using ADODB;
namespace EVVOLIN.HR.PR.DAL
{
    /// <summary>
    /// DAWGAssignProcess 的摘要说明。
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class DAWGAssignProcess : DAPRBaseClass
    {

        public DAWGAssignProcess()
        {
            _keyCode = "ckey";
            _PRTableCode = "WA_PRAssignProcess";
            _strSaveSql = "declare @i int ; set @i = 0; ";
        }

    }
}

/*
 * Carries an accounting year and month as plain strings with no parsing or range check, stored
 * exactly as given; the AutoDual attribute exposes both properties to COM clients.
 */
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// Summary description for Month.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Month
	{
        #region 变量定义
        private string _accMonth;
        private string _accYear;
        #endregion

        #region 属性定义
        public string AccMonth
        {
            get { return _accMonth; }
            set { _accMonth = value; }
        }

        public string AccYear
        {
            get { return _accYear; }
            set { _accYear = value; }
        }
        #endregion
    }

}

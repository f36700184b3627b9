using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// GZNum 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class GZNum
	{
        /// <summary>
        /// Both values start as null, unlike the other model classes, which default to empty
        /// strings.
        /// </summary>
        private string _gZCode;
        private string _gZName;

        public string GZCode
        {
            get { return _gZCode; }
            set { _gZCode = value; }
        }

        public string GZName
        {
            get { return _gZName; }
            set { _gZName = value; }
        }
	}
}

/*
 * Reports the outcome of an operation: Success starts false, while ErrMsg and ExceptionMsg start
 * as empty strings rather than null until a caller assigns them.
 */
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// Result 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Result
	{
		private bool _success;
		private string _errMsg="";
		private string _exceptionMsg="";

		public Result()
		{
		}

		public bool Success
		{
			get{return _success;}
			set{_success=value;}
		}
		public string ErrMsg
		{
			get{return _errMsg;}
			set{_errMsg=value;}
		}
		public string ExceptionMsg
		{
			get{return _exceptionMsg;}
			set{_exceptionMsg=value;}
		}
	}
}

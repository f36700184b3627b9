/*
 * Plain data holder for a department: a code, a name and a flag, each exposed as a read-write
 * property over a private field with no checks.
 */
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// Department 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Department
	{
		private string _depCode;
		private string _depName;
		private bool _depEnd;

		public Department()
		{
		}

		public string DepCode
		{
			get{return _depCode;}
			set{_depCode=value;}
		}
		public string DepName
		{
			get{return _depName;}
			set{_depName=value;}
		}
		public bool DepEnd
		{
			get{return _depEnd;}
			set{_depEnd=value;}
		}
	}
}

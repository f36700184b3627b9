/*
 * Holds four strings together (a key code, a SQL text, a group text and a query class) as settable
 * properties with no validation; all start as null because the fields have no initializers.
 */
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// PRCalculateCache 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PRCalculateCache
	{
		private string _keyCode;
		private string _strSql;
		private string _strGroup;
		private string _queryClass;

		public PRCalculateCache()
		{
		}

		public string KeyCode
		{
			get{return _keyCode;}
			set{_keyCode=value;}
		}
		public string StrSql
		{
			get{return _strSql;}
			set{_strSql=value;}
		}
		public string StrGroup
		{
			get{return _strGroup;}
			set{_strGroup=value;}
		}
		public string QueryClass
		{
			get{return _queryClass;}
			set{_queryClass=value;}
		}
	}
}

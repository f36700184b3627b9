/*
 * Adds free-text Memo and Precision strings, both defaulting to "", to the common field
 * properties; the inherited MemberDeepClone carries them into clones via MemberwiseClone.
 */
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// WGItem 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class WGItem : PRFieldBaseClass
	{
		private string _memo ="";
		public string  Memo 
		{
			get {return _memo ;}
			set {_memo =value;}
		}
		private string _precision ="";
		public string Precision 
		{
			get {return _precision;}
			set {_precision = value;}
		}
	
	}
}

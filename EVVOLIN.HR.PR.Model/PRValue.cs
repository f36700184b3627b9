/*
 * Pairs the stored value of a reference field with its display text, both defaulting to "".
 * PRRowData writes them as the Value and Description attributes, and MemberDeepClone returns a new
 * PRValue carrying both strings.
 */
using System.Runtime.InteropServices;
namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// PRValue 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PRValue
	{
		private string _strValue ="";
		private string _strDisplay ="";
		public PRValue()
		{
		}
		/// <summary>
		/// 参数实际值
		/// </summary>
		public string Value
		{
			get {return _strValue;}
			set {_strValue = value;}
		}
		/// <summary>
		/// 参照输入值
		/// </summary>
		public string Display
		{
			get {return _strDisplay;}
			set {_strDisplay = value;}
		}

		/// <summary>
		/// 深度拷贝
		/// </summary>
		public PRValue MemberDeepClone()
		{
			PRValue obj = new PRValue();
			obj.Value = this.Value;
			obj.Display = this.Display;
			return obj;
		}
	}
}

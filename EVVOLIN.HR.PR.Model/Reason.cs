/*
 * Pairs a reason code with a reason name; both are plain read-write strings that start as null.
 */
namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// Reason 的摘要说明。
	/// </summary>
	public class Reason
	{
		private string _reasonCode;
		private string _reasonName;

		public Reason()
		{
		}

		public string ReasonCode
		{
			get{return _reasonCode;}
			set{_reasonCode=value;}
		}
		public string ReasonName
		{
			get{return _reasonName;}
			set{_reasonName=value;}
		}
	}
}

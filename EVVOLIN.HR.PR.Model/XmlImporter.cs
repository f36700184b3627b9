/*
 * Keeps import settings as named entries in the underlying PRRowData hashtable: each property
 * reads or writes one fixed lowercase key, and the constructor seeds every key that a getter
 * reads.
 */
using System;
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// XmlImporter 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class XmlImporter:PRRowData
	{
		#region 属性定义
        private string _userid;
        private string _tableKey;
        private string _description;
        private string _nxmlHead;
        private string _nxmlTail;
        private int _type;

		
		#endregion

        #region "函数定义"

		public XmlImporter()
		{
			// Seeding keeps the getters from calling ToString on null. Description, xmlhead and
			// xmltail start as PRValue objects, so reading one before a set returns the PRValue
			// type name. A set replaces it with a string.
			this.Add("userid",string.Empty);
			this.Add("tablekey",string.Empty);
			this.Add("description",new PRValue());
			this.Add("xmlhead",new PRValue());
			this.Add("xmltail",new PRValue());
			this.Add("type",0);
		}
		
		public string TableKey
		{
			get {return this["tablekey"].ToString();}
			set {this["tablekey"] = value;}
		}
		public int Type
		{
			// The stored value is parsed with Convert.ToInt16, so a number outside -32768..32767
			// throws OverflowException on read.
			get {return Convert.ToInt16(this["type"].ToString());}
			set {this["type"] = value;}
		}
		public string UserID
		{
			get {return this["userid"].ToString();}
			set {this["userid"] = value;}
		}
		public string Description
		{
			get {return this["description"].ToString();}
			set {this["description"] = value;}
		}
		public string XmlHead
		{
			get {return this["xmlhead"].ToString();}
			set {this["xmlhead"] = value;}
		}
		public string XmlTail
		{
			get {return this["xmltail"].ToString();}
			set {this["xmltail"] = value;}
		}
		#endregion "函数定义"
	
	}
}

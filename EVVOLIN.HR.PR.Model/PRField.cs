/*
 * Extends the shared field base with per-field settings (ordering, XML number, join and statistics
 * options, content, Excel column, default value and import selection) and converts the field to
 * and from one XML element. Only DefaultValue makes the round trip: TranslateToXmlPart writes
 * code, data type and default, while TranslateFromXmlPart reads back only the default.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// PRField 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PRField: PRFieldBaseClass
	{
		private string _manufacture = "";
		private string _manufactureFld = "";
		private int _calculateOrder = 0;
		private int _xmlID = 0;
		private int _joinMethod = 0;
		private bool _repeat = false;
		private int _statWay = 0;
		private string _content = "";
		private string _excelCol = "";
		private string _defaultValue = "";
		private bool _selByImport = false;


		public PRField()
		{
		}
		
	
		public string Manufacture
		{
			get{return _manufacture;}
			set{_manufacture=value;}
		}
		public string ManufactureFld
		{
			get{return _manufactureFld;}
			set{_manufactureFld=value;}
		}
		
		public int CalculateOrder
		{
			get{return _calculateOrder;}
			set{_calculateOrder=value;}
		}
		public int XmlID
		{
			get{return _xmlID;}
			set{_xmlID=value;}
		}
		public int JoinMethod
		{
			get{return _joinMethod;}
			set{_joinMethod=value;}
		}
		public int StatWay
		{
			get{return _statWay;}
			set{_statWay=value;}
		}
		public bool Repeat
		{
			get{return _repeat;}
			set{_repeat=value;}
		}
		public string Content
		{
			get{return _content;}
			set{_content=value;}
		}
		public string ExcelCol
		{
			get{return _excelCol;}
			set{_excelCol=value;}
		}
		public string DefaultValue
		{
			get{return _defaultValue;}
			set{_defaultValue=value;}
		}
		public bool SelByImport
		{
			get{return _selByImport;}
			set{_selByImport=value;}
		}

		public string TranslateToXmlPart()
		{
			// The code is lowercased and the default is escaped because the values sit inside
			// single-quoted attributes; e.g. Code "Amt" with DefaultValue "a'b" gives Code='amt'
			// DefaultValue='a&apos;b'.
			return "<Field Code='"+this.Code.ToLower()+"' DataType='"+this.DataType+"' DefaultValue='"+System.Security.SecurityElement.Escape(this.DefaultValue)+"'/>";	
		}
		public void TranslateFromXmlPart(XmlElement ele)
		{
			this.DefaultValue = ele.GetAttribute("DefaultValue");
		}
	}
}

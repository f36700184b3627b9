// Stand-ins for the host ERP's other components, reached by ProgID: U8login (sign-in), UfHrXTGL
// (data-dictionary maintenance), HRVouchBus (voucher-template designer), HRRef (reference lookup),
// UFU8MCOSSrv (manufacturing statistics) and MSXML2 (over System.Xml). Called members only.
using System;
using System.Collections.Generic;
using System.Xml;

namespace U8login
{
	/// <summary>The host's login object: set by whoever plays the host.</summary>
	public class clsLogin
	{
		public string UfDbName { get; set; }
		public string cUserId { get; set; }
		public string cAcc_Id { get; set; }
		public string cIYear { get; set; }
	}
}

namespace UfHrXTGL
{
	public class clsHrSysItemDict
	{
		public string TableCode { get; set; }
		public string ItemCode { get; set; }
		public string itemname { get; set; }
		public string Description { get; set; }
		public string ReferenceObj { get; set; }
		public int ShowOrder { get; set; }
		public int itemlen { get; set; }
		public int itemdec { get; set; }
		public int Display { get; set; }
		public int itemtype { get; set; }
		public int rflag { get; set; }
		public int nflag { get; set; }
		public int sFlag { get; set; }
		public int LastLevelFalg { get; set; }
	}

	public class clsHrSysItemDicts
	{
		public void AddItem(object item, string key)
		{
			throw new NotImplementedException();
		}

		public void Load(string sql)
		{
			throw new NotImplementedException();
		}

		public clsHrSysItemDict this[int index]
		{
			get { throw new NotImplementedException(); }
		}
	}

	public class clsDBOpt
	{
		public void Init1(object login, ADODB.Connection cnn)
		{
			throw new NotImplementedException();
		}

		public bool Add(object dicts, bool withColumn)
		{
			throw new NotImplementedException();
		}

		public bool Modify(object dicts, bool withColumn)
		{
			throw new NotImplementedException();
		}

		public bool Delete(object dicts, bool withColumn)
		{
			throw new NotImplementedException();
		}
	}
}

namespace HRVouchBus
{
	/// <summary>Plain stand-in: the voucher-template designer belongs to the host.</summary>
	public class IHRVouchBus
	{
		public clsVoucherSet VoucherSet { get; } = new clsVoucherSet();

		public void init(object login)
		{
		}
	}

	public class clsVoucherSet
	{
		public void CreateVoucherTemplate(string cardNumber, string subID, string subName, object errMsg)
		{
		}
	}
}

namespace HRRef
{
	public class clsRefClass
	{
		public int RefType { get; set; }
		public string ArchiveID { get; set; }
		public bool LastLevel { get; set; }
		public bool AuthControl { get; set; }
		public bool bEdit { get; set; }
		public string Description { get; set; }
		public string RefID { get; set; }

		public bool QueryIsValid(ref object login, string value, string limit)
		{
			throw new NotImplementedException();
		}
	}
}

namespace UFU8MCOSSrv
{
	public class clsCos
	{
		public void GetMOMroutingStatistic(ADODB.Connection cnn, string tableName, string startDate, string endDate, string deptCode, string startMO, string endMO)
		{
			throw new NotImplementedException();
		}
	}
}

namespace MSXML2
{
	public interface IXMLDOMNode
	{
		IXMLDOMNode selectSingleNode(string path);
		IEnumerable<IXMLDOMNode> childNodes { get; }
	}

	public interface IXMLDOMElement : IXMLDOMNode
	{
		object getAttribute(string name);
	}

	internal class XmlElementNode : IXMLDOMElement
	{
		private readonly XmlElement _element;

		internal XmlElementNode(XmlElement element)
		{
			_element = element;
		}

		public object getAttribute(string name)
		{
			return _element.HasAttribute(name) ? _element.GetAttribute(name) : null;
		}

		public IXMLDOMNode selectSingleNode(string path)
		{
			return _element.SelectSingleNode(path) is XmlElement e ? new XmlElementNode(e) : null;
		}

		public IEnumerable<IXMLDOMNode> childNodes
		{
			get
			{
				foreach (XmlNode n in _element.ChildNodes)
					if (n is XmlElement e)
						yield return new XmlElementNode(e);
			}
		}
	}

	public class DOMDocument
	{
		private readonly XmlDocument _doc = new XmlDocument();

		public bool resolveExternals { get; set; }

		public bool loadXML(string xml)
		{
			_doc.XmlResolver = null;
			_doc.LoadXml(xml);
			return true;
		}

		public IXMLDOMElement documentElement
		{
			get { return new XmlElementNode(_doc.DocumentElement); }
		}
	}
}

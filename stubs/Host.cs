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

	/// <summary>hr_sys_itemdict rows, in the order added or loaded; Item is 1-based.</summary>
	public class clsHrSysItemDicts : IEnumerable<clsHrSysItemDict>
	{
		private readonly List<clsHrSysItemDict> _items = new List<clsHrSysItemDict>();

		public void AddItem(object item, string key)
		{
			_items.Add((clsHrSysItemDict)item);
		}

		/// <summary>Adds the hr_sys_itemdict rows the select gives, read on the connection clsDBOpt.Init1 was handed.</summary>
		public void Load(string sql)
		{
			for (ADODB.Recordset rs = clsDBOpt.Execute(sql); !rs.EOF; rs.MoveNext())
			{
				_items.Add(new clsHrSysItemDict
				{
					TableCode = Text(rs, "cTableCode"),
					ItemCode = Text(rs, "cItemCode"),
					itemname = Text(rs, "vItemName"),
					Description = Text(rs, "vDescription"),
					ReferenceObj = Text(rs, "vReferenceObj"),
					itemtype = Number(rs, "iItemType"),
					itemlen = Number(rs, "iItemLen"),
					itemdec = Number(rs, "iItemDec"),
					ShowOrder = Number(rs, "iShowOrder"),
					Display = Number(rs, "bDisplay"),
					rflag = Number(rs, "rFlag"),
					nflag = Number(rs, "nFlag"),
					sFlag = Number(rs, "sFlag"),
					LastLevelFalg = Number(rs, "bLastLevelFlag")
				});
			}
		}

		private static string Text(ADODB.Recordset rs, string name)
		{
			object v = rs.Fields[name].Value;
			return v == DBNull.Value ? null : v.ToString();
		}

		private static int Number(ADODB.Recordset rs, string name)
		{
			object v = rs.Fields[name].Value;
			return v == DBNull.Value ? 0 : Convert.ToInt32(v);
		}

		public clsHrSysItemDict this[int index]
		{
			get { return _items[index - 1]; }
		}

		public IEnumerator<clsHrSysItemDict> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Keeps hr_sys_itemdict and the tables it describes in step: each item's dictionary row, and (withColumn) its column
	/// in table TableCode, all on the host's connection handed to Init1, so that it joins the host's transaction.
	/// </summary>
	public class clsDBOpt
	{
		private static ADODB.Connection _cnn;

		public void Init1(object login, ADODB.Connection cnn)
		{
			_cnn = cnn;
		}

		internal static ADODB.Recordset Execute(string sql)
		{
			if (_cnn == null)
				throw new InvalidOperationException("UfHrXTGL.clsDBOpt: Init1 has not been given a connection");
			object affected;
			return _cnn.Execute(sql, out affected, 0);
		}

		/// <summary>Writes each item's dictionary row (replacing one of the same table and code) and adds its column if absent.</summary>
		public bool Add(object dicts, bool withColumn)
		{
			foreach (clsHrSysItemDict d in (clsHrSysItemDicts)dicts)
			{
				Execute("if exists (select 1 from hr_sys_itemdict where " + Key(d) + ") " + UpdateSql(d) + " else " + InsertSql(d));
				if (withColumn && !HasColumn(d))
					Execute("alter table " + Name(d.TableCode) + " add " + Name(d.ItemCode) + " " + SqlType(d) + " null");
			}
			return true;
		}

		/// <summary>Rewrites each item's dictionary row; the column stays (added if absent).</summary>
		public bool Modify(object dicts, bool withColumn)
		{
			foreach (clsHrSysItemDict d in (clsHrSysItemDicts)dicts)
			{
				Execute(UpdateSql(d));
				if (withColumn && !HasColumn(d))
					Execute("alter table " + Name(d.TableCode) + " add " + Name(d.ItemCode) + " " + SqlType(d) + " null");
			}
			return true;
		}

		/// <summary>Deletes each item's dictionary row and drops its column.</summary>
		public bool Delete(object dicts, bool withColumn)
		{
			foreach (clsHrSysItemDict d in (clsHrSysItemDicts)dicts)
			{
				Execute("delete from hr_sys_itemdict where " + Key(d));
				if (withColumn && HasColumn(d))
					Execute("alter table " + Name(d.TableCode) + " drop column " + Name(d.ItemCode));
			}
			return true;
		}

		private static string Key(clsHrSysItemDict d)
		{
			return "cTableCode = " + Text(d.TableCode) + " and cItemCode = " + Text(d.ItemCode);
		}

		private static string InsertSql(clsHrSysItemDict d)
		{
			return "insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, vDescription, iItemType, iItemLen, iItemDec, vReferenceObj, iShowOrder, "
				+ "bDisplay, rFlag, nFlag, sFlag, bLastLevelFlag) values (" + Text(d.TableCode) + ", " + Text(d.ItemCode) + ", " + Text(d.itemname) + ", "
				+ Text(d.Description) + ", " + d.itemtype + ", " + d.itemlen + ", " + d.itemdec + ", " + Text(d.ReferenceObj) + ", " + d.ShowOrder + ", "
				+ (d.Display != 0 ? 1 : 0) + ", " + d.rflag + ", " + d.nflag + ", " + d.sFlag + ", " + (d.LastLevelFalg != 0 ? 1 : 0) + ")";
		}

		private static string UpdateSql(clsHrSysItemDict d)
		{
			return "update hr_sys_itemdict set vItemName = " + Text(d.itemname) + ", vDescription = " + Text(d.Description) + ", iItemType = " + d.itemtype
				+ ", iItemLen = " + d.itemlen + ", iItemDec = " + d.itemdec + ", vReferenceObj = " + Text(d.ReferenceObj) + ", iShowOrder = " + d.ShowOrder
				+ ", bDisplay = " + (d.Display != 0 ? 1 : 0) + ", rFlag = " + d.rflag + ", nFlag = " + d.nflag + ", sFlag = " + d.sFlag
				+ ", bLastLevelFlag = " + (d.LastLevelFalg != 0 ? 1 : 0) + " where " + Key(d);
		}

		private static bool HasColumn(clsHrSysItemDict d)
		{
			ADODB.Recordset rs = Execute("select columnproperty(object_id('" + d.TableCode.Replace("'", "''") + "'), '" + d.ItemCode.Replace("'", "''") + "', 'PRECISION') as p");
			return !rs.EOF && rs.Fields["p"].Value != DBNull.Value;
		}

		// the column's type from the item type: 2 text, 3 integer, 4 decimal, 5 date, 6 logical, 9 reference (its code), 13 GUID
		private static string SqlType(clsHrSysItemDict d)
		{
			switch (d.itemtype)
			{
				case 3:
					return "int";
				case 4:
					int scale = Math.Min(Math.Max(d.itemdec, 0), 18);
					return "decimal(" + (d.itemlen > 0 ? Math.Min(Math.Max(d.itemlen, scale + 1), 38) : 18) + "," + scale + ")";
				case 5:
					return "datetime";
				case 6:
					return "bit";
				case 13:
					return "uniqueidentifier";
				default:
					return "nvarchar(" + (d.itemlen > 0 ? Math.Min(d.itemlen, 4000) : 50) + ")";
			}
		}

		private static string Text(string value)
		{
			return value == null ? "null" : "N'" + value.Replace("'", "''") + "'";
		}

		private static string Name(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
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

		/// <summary>
		/// Finds the row of table ArchiveID whose key or display value (hr_sys_setdict.vMainKey / vDisplayItem) is the value,
		/// within the limit (a condition on that table; blank for none) and, with LastLevel, among end departments (bDepEnd), the key preferred; sets RefID and Description.
		/// Opens its own connection from the login's UfDbName.
		/// </summary>
		public bool QueryIsValid(ref object login, string value, string limit)
		{
			RefID = "";
			Description = "";
			var cnn = new ADODB.Connection();
			cnn.Open(((U8login.clsLogin)login).UfDbName);
			try
			{
				object n;
				ADODB.Recordset rs = cnn.Execute("select vMainKey, vDisplayItem from hr_sys_setdict where cTableCode = N'" + ArchiveID.Replace("'", "''") + "'", out n, 0);
				if (rs.EOF)
					throw new ArgumentException("hr_sys_setdict has no reference object " + ArchiveID);
				string key = "[" + rs.Fields["vMainKey"].Value + "]", display = "[" + rs.Fields["vDisplayItem"].Value + "]";
				string v = "N'" + (value ?? "").Trim().Replace("'", "''") + "'";
				string sql = "select top 1 " + key + " as RefID, " + display + " as Description from [" + ArchiveID + "] where (cast(" + key + " as nvarchar(255)) = " + v
					+ " or cast(" + display + " as nvarchar(255)) = " + v + ")";
				if (!string.IsNullOrWhiteSpace(limit))
					sql += " and (" + limit + ")";
				if (LastLevel && string.Equals(ArchiveID, "department", StringComparison.OrdinalIgnoreCase))
					sql += " and bDepEnd = 1"; // last level only: departments without sub-departments
				rs = cnn.Execute(sql + " order by case when cast(" + key + " as nvarchar(255)) = " + v + " then 0 else 1 end", out n, 0);
				if (rs.EOF)
					return false;
				RefID = rs.Fields["RefID"].Value.ToString();
				Description = rs.Fields["Description"].Value.ToString();
				return true;
			}
			finally
			{
				cnn.Close();
			}
		}
	}
}

namespace UFU8MCOSSrv
{
	public class clsCos
	{
		// the report's columns every statistic table has
		private static readonly string[] _columns = { "employcode", "mdeptcode", "mocode", "moseq", "opseq", "invcode", "opcode", "cEQCode", "description",
			"QualifiedQty", "QualifiedReasonCode", "RefusedQty", "RefusedReasonCode", "ScrapQty", "ScrapReasonCode" };

		/// <summary>
		/// Creates table tableName from the host's routing-report rows (sfc_moroutingreport) dated startDate..endDate ("yyyy-MM-dd"),
		/// of production orders startMO..endMO and department deptCode (blank: no bound): docdate as "yyyy-mm-dd", the report's
		/// columns, and the report column each quantity element (wa_prelement.cManufactureFld) takes its quantity from.
		/// </summary>
		public void GetMOMroutingStatistic(ADODB.Connection cnn, string tableName, string startDate, string endDate, string deptCode, string startMO, string endMO)
		{
			object n;
			var columns = new List<string>(_columns);
			for (ADODB.Recordset rs = cnn.Execute("select distinct cManufactureFld from wa_prelement where iEleType = 3 and isnull(cManufactureFld, '') <> ''", out n, 0); !rs.EOF; rs.MoveNext())
			{
				string fld = rs.Fields["cManufactureFld"].Value.ToString().Trim();
				if (!fld.Equals("docdate", StringComparison.OrdinalIgnoreCase) && !columns.Exists(c => c.Equals(fld, StringComparison.OrdinalIgnoreCase)))
					columns.Add(fld);
			}
			string sql = "select convert(nvarchar(10), DocDate, 120) as docdate, " + string.Join(", ", columns.ConvertAll(c => "[" + c.Replace("]", "]]") + "]"))
				+ " into [" + tableName + "] from sfc_moroutingreport where convert(nvarchar(10), DocDate, 120) >= " + Text(startDate)
				+ " and convert(nvarchar(10), DocDate, 120) <= " + Text(endDate);
			if (!string.IsNullOrEmpty(deptCode))
				sql += " and MDeptCode = " + Text(deptCode);
			if (!string.IsNullOrEmpty(startMO))
				sql += " and MoCode >= " + Text(startMO);
			if (!string.IsNullOrEmpty(endMO))
				sql += " and MoCode <= " + Text(endMO);
			cnn.Execute(sql, out n, 0);
		}

		private static string Text(string value)
		{
			return "N'" + (value ?? "").Replace("'", "''") + "'";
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

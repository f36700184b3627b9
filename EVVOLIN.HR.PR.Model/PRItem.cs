/*
 * Extends the field base with a table of formulas keyed by formula key; the formula filed under
 * Key is the current one. The formula-backed properties, CalculateOrder through QueryClass, all
 * read and write that current formula through GetFormula, which creates and stores a formula on
 * first request, so reading any of them when no formula exists under Key creates one. Changing Key
 * switches which formula these properties reach, and MemberDeepClone copies the base fields plus a
 * deep copy of every formula.
 */
using System.Runtime.InteropServices;
using System.Collections;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// PRItem 的摘要说明。
	/// </summary>
	
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PRItem: PRFieldBaseClass
	{
		private Hashtable _formulas = new Hashtable();

		private string _key="";

		public PRItem()
		{
		}

		public string Key
		{
			get{return _key;}
			set{_key=value;}
		}

		public Formula GetFormula(string key)
		{
			// For a missing key, a new formula built from this item's Code and the key is filed
			// through SetFormula before the lookup below.
			if(_formulas[key]==null)
			{
				SetFormula(new Formula(this.Code,key));

			}
			return (Formula)_formulas[key];
		}
		public Formula Formula
		{
			get
			{
				return GetFormula(_key);
			}
			set
			{
				SetFormula(value);
			}
		}
		/// <summary>
		/// A live view of the table's values, in the Hashtable's unspecified order.
		/// </summary>
		public ICollection  Formulas
		{
			get
			{
				return _formulas.Values;
			}
		}

		public void SetFormula(Formula fmla)
		{
			// Adds a new key or replaces the existing entry, so the last formula set for a key
			// wins.
			if(_formulas[fmla.Key]==null)
				_formulas.Add(fmla.Key,fmla);
			else
			{
				_formulas[fmla.Key]=fmla;
			}
		}

		public void ClearFormulas()
		{
			// Swaps in a fresh table instead of clearing the old one, so a Formulas view taken
			// earlier still holds the old entries.
			_formulas = new Hashtable();
		}

		public int CalculateOrder
		{
		get{return Formula.CalculateOrder;}
		set{Formula.CalculateOrder=value;}
		}

		public int XmlID
		{
			get{return Formula.XmlID;}
			set{Formula.XmlID=value;}
		}

		public int JoinMethod
		{
			get{return Formula.JoinMethod;}
			set{Formula.JoinMethod =value;}
		}

		public int StatWay
		{
			get{return Formula.StatWay;}
			set{Formula.StatWay=value;}
		}

		public bool Repeat
		{
			get{return Formula.Repeat;}
			set{Formula.Repeat=value;}
		}

		public object QueryItem
		{
			get{return Formula.QueryItem;}
			set{Formula.QueryItem=value;}
		}

		public string Content
		{
			get{return Formula.Content;}
			set{Formula.Content=value;}
		}
		public object SqlPart
		{
			get{return Formula.SqlPart;}
			set{Formula.SqlPart=value;}
		}
		public string QueryClass
		{
			get{return Formula.QueryClass;}
			set{Formula.QueryClass=value;}
		}

		public override PRFieldBaseClass MemberDeepClone()
		{
			PRItem item = new PRItem();
			item.Code = this.Code;
			item.Name = this.Name;
			item.DataType = this.DataType;
			item.DataLength = this.DataLength;
			item.DataDec = this.DataDec;
			item.EleType = this.EleType;
			item.IsSys = this.IsSys;
			item.IsUsed = this.IsUsed;
			item.RefObject = this.RefObject;
			item.DisplayOrder = this.DisplayOrder;
			item.Operate = this.Operate;
			item.AssTable = this.AssTable;
			item.AssItem = this.AssItem;
			item.AssSql = this.AssSql;
			item.AssID = this.AssID;
			item.AssEle = this.AssEle;
			item.Key = this.Key;


			item.ClearFormulas();
			foreach(Formula fmla in this.Formulas)
			{
				item.SetFormula(fmla.MemberDeepClone());
			}
			
			return item;
		}
	}
}

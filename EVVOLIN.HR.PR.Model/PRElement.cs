/*
 * Describes one salary element: all the common field properties of PRFieldBaseClass plus a linked
 * manufacturer table and field name, a filter condition for the reference data source, and a flag
 * for batch selection. The four extra members default to empty strings and false. The
 * MemberDeepClone override returns a PRElement, so the extra properties survive copying.
 */
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// PRElement 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PRElement: PRFieldBaseClass
	{
		#region "薪资要素特有属性"
		private string _manufacture = "";
		private string _manufactureFld ="";
		private string _filterValue ="";
        /// <summary>
        /// 描述该要素是否可以选择批量
        /// </summary>
        private bool _selByBatch = false;

		#endregion "薪资要素特有属性"

		public PRElement()
		{
		}

		#region "薪资要素特有属性"
		/// <summary>
		/// 关联生产厂商表(如没有该表,则设为空)
		/// </summary>
		public  string Manufacture
		{
			get {return _manufacture;}
			set {_manufacture=value;}
		}

		/// <summary>
		/// 生产厂商常用简称字段
		/// </summary>
		public string ManuFactureFld
		{
			get { return _manufactureFld;}
			set {_manufactureFld=value;}
		}

		/// <summary>
		/// 参照数据源的过滤条件
		/// </summary>
		public string FilterValue
		{
			get {return _filterValue;}
			set { _filterValue=value;}
		}

        /// <summary>
        /// 该要素是否可以选择批量
        /// </summary>
        public bool SelByBatch
        {
            get { return _selByBatch; }
            set {_selByBatch = value;}
        }
		#endregion "薪资要素特有属性"
        /// <summary>
        /// Builds a fresh PRElement and copies each base property and the four own ones by
        /// assignment, instead of calling the base clone. Any base property not listed here would
        /// come out at its default value.
        /// </summary>
        public override PRFieldBaseClass MemberDeepClone()
        {
            PRElement obj = new PRElement();
            obj.Code = this.Code;
            obj.Name = this.Name;
            obj.DataType = this.DataType;
            obj.DataLength = this.DataLength;
            obj.DataDec = this.DataDec;
            obj.EleType = this.EleType;
            obj.IsSys = this.IsSys;
            obj.IsUsed = this.IsUsed;
            obj.RefObject = this.RefObject;
            obj.DisplayOrder = this.DisplayOrder;
            obj.Operate = this.Operate;
            obj.AssTable = this.AssTable;
            obj.AssItem = this.AssItem;
            obj.AssSql = this.AssSql;
            obj.AssID = this.AssID;
            obj.AssEle = this.AssEle;
            obj.Manufacture = this.Manufacture;
            obj.ManuFactureFld = this.ManuFactureFld;
            obj.FilterValue = this.FilterValue;
            obj.SelByBatch = this.SelByBatch;
            return obj;
        }
    }
}

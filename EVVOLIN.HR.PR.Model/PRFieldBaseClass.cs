/*
 * Defines the properties shared by fields of a salary document: code and name, data type, length
 * and decimals, display order, element type, system and in-use flags, reference object, record
 * operation, and the auxiliary accounting table, item, filter, ID and element. Values default to
 * zero, empty strings or OperateType.UnOperate. The flags are ints rather than bools. Code is
 * virtual, so a subclass can change how it is stored, and MemberDeepClone is virtual, so
 * subclasses can return their own type.
 */
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// PRFieldBaseClass 薪资单据各字段的公共基类
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public abstract class PRFieldBaseClass
	{
		#region "内部变量"
		private int _isSys = 0;
		private int _isUsed = 0;
		private string _code = "";
		private string _name = "";
		private string _refObject = "";
		private int _dataLength = 0;
		private int _dataType = 0;
		private int _displayOrder = 0;
		private int _dataDec = 0;
		private int _eleType = 0;
		/// <summary>
		/// New fields start as UnOperate, the state that PRRowData.TranslateFromXmlPart maps from
		/// the text "UnOperate".
		/// </summary>
		private OperateType _operate = OperateType.UnOperate;
		private string _assTable = "";
		private string _assItem = "";
		private string _assSql = "";
		private int _assID = 0;
		private string _assEle = "";
		#endregion 内部变量


		public PRFieldBaseClass()
		{
		}

		#region "属性定义"
		/// <summary>
		/// 是否系统字段
		/// </summary>
		public int IsSys
		{
			get {return _isSys;}
			set {_isSys = value;}
		}

		/// <summary>
		/// 是否已使用
		/// </summary>
		public int IsUsed
		{
			get {return _isUsed;}
			set {_isUsed = value;}
		}

		/// <summary>
		/// 编码
		/// </summary>
		public virtual string Code
		{
			get {return _code;}
			set {_code = value; }
		}

		/// <summary>
		/// 名称
		/// </summary>
		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}

		/// <summary>
		/// 引用对象
		/// </summary>
		public string RefObject
		{
			get {return _refObject;}
			set {_refObject = value;}
		}

		/// <summary>
		/// 字段长度
		/// </summary>
		public int DataLength
		{
			get {return _dataLength;}
			set {_dataLength = value;}
		}

		/// <summary>
		/// 数据类型
		/// </summary>
		public int DataType
		{
			get {return _dataType;}
			set {_dataType = value;}
		}

		/// <summary>
		/// 显示顺序
		/// </summary>
		public int DisplayOrder
		{
			get {return _displayOrder;}
			set {_displayOrder = value;}
		}

		/// <summary>
		/// 数值小数位
		/// </summary>
		public int DataDec
		{
			get {return _dataDec;}
			set {_dataDec = value;}
		}

		/// <summary>
		/// 要素类型
		/// </summary>
		public int EleType
		{
			get {return _eleType;}
			set {_eleType = value;}
		}

		/// <summary>
		/// 记录操作类型
		/// </summary>
		public OperateType Operate
		{
			get {return _operate;}
			set {_operate = value;}
		}

		/// <summary>
		/// 辅助核算表
		/// </summary>
		public string AssTable
		{
			get {
                return _assTable;
            }
			set {_assTable = value;}
		}

		/// <summary>
		/// 辅助核算项目
		/// </summary>
		public string AssItem
		{
			get {return _assItem;}
			set {_assItem = value;}
		}

		/// <summary>
		/// 辅助核算过滤条件
		/// </summary>
		public string AssSql
		{
			get {return _assSql;}
			set {_assSql = value;}
		}
        
		/// <summary>
		/// 辅助核算项目ID
		/// </summary>
		public int AssID
		{
			get { 
                return _assID;
            }
			set {
                _assID = value;
            }
		}

		/// <summary>
		/// 辅助核算项目元素
		/// </summary>
		public string AssEle
		{
			get {return _assEle;}
			set {_assEle = value;}
		}

		#endregion "属性定义"

        /// <summary>
        /// MemberwiseClone makes a field-by-field copy of the runtime type, so a subclass that does
        /// not override this, such as WGItem, keeps its own Memo and Precision in the clone. The
        /// assignments that follow write the same values again through the properties, which routes
        /// Code through any override of its virtual setter. Strings and ints need no further
        /// copying.
        /// </summary>
        public virtual PRFieldBaseClass MemberDeepClone()
        {
            PRFieldBaseClass obj = (PRFieldBaseClass)MemberwiseClone();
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
            return obj;
        }
    }
}

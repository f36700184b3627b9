/*
 * Represents one row of salary data as a Hashtable from field code to value: uf_refer fields hold
 * a PRValue and other fields hold strings. Row state sits beside the entries: the key, an
 * OperateType, an error message, and flags for existence in the base table, user edits and a
 * pending save check. TranslateToXmlPart and TranslateFromXmlPart write and read a RowData element
 * using a PRFields collection, which is how PRTableData serializes tables. MemberDeepClone gives a
 * copy whose PRValue entries are independent.
 */
using System;
using System.Collections;

using System.Xml;

using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// 每行工资业务数据封装类。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PRRowData:Hashtable
	{
		#region "变量定义"
		private OperateType _operate ;
		private string _key;
		private string _errMsg;
        private bool _existInBase = true;
        private bool _modifyByUser = false;
        private bool _needCheck = false;
		#endregion

        #region "构造函数"
		public PRRowData()
		{
		}
		#endregion

		#region "属性定义"
		/// <summary>
		/// 当前集合行操作类型
		/// </summary>
		public OperateType Operate
		{
			get { return _operate; }
			set { _operate = value; }
		}


		/// <summary>
		/// 当前行的Key，从行数据集的属性Key来
		/// </summary>
		public string  Key
		{
			get { return _key; }
			set { _key=value; }
		}

		/// <summary>
		/// 行对象需要checkonsave
		/// </summary>
        public bool NeedCheck
        {
			get { return _needCheck; }
			set { _needCheck=value; }
		}

        /// <summary>
        /// 操作记录时出错的信息，继承类必须实现该属性，并且负责Literal出错信息的替换
        /// </summary>
        public string ErrMsg
        {
            // Null is stored back as "". Only leading and trailing \n and \r are removed, so
            // "\r\nFailed\n" reads as "Failed" while inner line breaks stay.
            get {
                char[] charesToTrim =new char[2] {'\n','\r'};
                if(_errMsg==null) _errMsg = "";
                return _errMsg.TrimStart(charesToTrim).TrimEnd(charesToTrim); 
            }
            set { _errMsg = value; }
        }

		/// <summary>
		/// 当前行是否已经存在于工资表或工资表视图
		/// </summary>
        public bool ExistInBase
        {
			get { return _existInBase; }
			set { _existInBase=value; }
		}
        /// <summary>
        /// 当前行是否经由用户手工修改
        /// </summary>
		public bool ModifyByUser
        {
			get { return _modifyByUser; }
			set { _modifyByUser=value; }
		}
		#endregion "属性定义"

        #region "函数定义"
		/// <summary>
		/// 为当前行对象设置指定键的项，此方法是对this[key] =strvalue的，VBItem可以支持VB语句的，项目里不再使用
		/// </summary>
		public void VBItem(string strKey, string strValue)
		{
			if (strValue==null)
				base[strKey] = "";
			else
				base[strKey] = strValue;
		}

		/// <summary>
		/// 为当前行对象设置指定键的项，此方法是对this[key] =strvalue的，VBItem可以支持VB语句的，项目里不再使用
		/// </summary>
		public void VBItem(string strKey, object strValue)
		{
            // A non-null value must be a PRValue or the cast throws InvalidCastException; in both
            // overloads null is stored as "".
            if (strValue == null)
                base[strKey] = "";
            else
                base[strKey] = (PRValue)strValue;
		}
		
		/// <summary>
		/// 根据索引(从0开始,要与TranslateToXmlPart一致)得到集合中的某一项
		/// </summary>
		/// <param name="index">数字索引</param>
		/// <returns>返回该索引对应的值</returns>
		public object this [int index]
		{
			get
			{
				// Walks Values in Hashtable enumeration order, so index 0 is whichever value the
				// table yields first. Each call is linear, and an index outside 0..Count-1 gives
				// null.
				if (index>this.Count-1||index<0) return null;
				int i=0;
				foreach(object tmp in this.Values)
				{
					if(i==index)
					{
						return tmp;
					}
					i++;
				}
                return null;
			}
		}

		/// <summary>
		/// 深度拷贝
		/// </summary>
		/// <returns></returns>
		public virtual PRRowData MemberDeepClone()
		{
			PRRowData rowDataNew = new PRRowData();
			ICollection keys = this.Keys;
			String strValue = "";
			
			PRValue prValue;
			foreach(object key in keys)
			{
                // Only values of exactly type PRValue become new PRValue objects. Any other value,
                // such as a Guid set by TranslateFromXmlPart, is stored as its ToString text.
                // Values must be non-null, since GetType is called on each.
                if (this[key].GetType() == typeof(PRValue))
				{
					prValue = new PRValue();
					prValue.Value = ((PRValue)(this[key])).Value;
					prValue.Display = ((PRValue)(this[key])).Display;
					rowDataNew[key] = prValue;
				}
				else
				{
					strValue = this[key].ToString();
					rowDataNew[key] = strValue;
				}
			}
		
			rowDataNew.Key = this.Key;
			rowDataNew.Operate = this.Operate;
			rowDataNew.ErrMsg = this.ErrMsg;
			rowDataNew.ExistInBase = this.ExistInBase;
			rowDataNew.ModifyByUser = this.ModifyByUser;
			rowDataNew.NeedCheck = this.NeedCheck;
			return rowDataNew;
		}
        
		#endregion "函数定义"

		#region "XML处理"
		/// <summary>
		/// 把行数据按公共属性化为Xml文本的节点
		/// </summary>
		/// <param name="flds">公共属性集合</param>
		/// <returns>可以实例化为xmldom的xml文本</returns>
		public string TranslateToXmlPart(PRFields flds)
		{
			// Operate is written by name, for example <RowData Operate='Add'>, the same text that
			// TranslateFromXmlPart switches on.
			string strXml="<RowData Operate='"+Operate+"'>";
			
			// Each field in flds needs an entry in this row. Codes are lowercased and values pass
			// through SecurityElement.Escape, so a varchar "A&B" under Name becomes <PRValue
			// Code='name' Value='A&amp;B' Description=''/>.
			foreach(PRField fld in flds)
			{
                if (fld.DataType == (int)PRDataType.uf_refer)
				{
					strXml = strXml+ '\n'+ '\r'+"<PRValue Code='" +fld.Code.ToLower()+ "' Value='" + System.Security.SecurityElement.Escape(((PRValue)this[fld.Code]).Value.ToString()) + "' Description='"+ System.Security.SecurityElement.Escape(((PRValue)this[fld.Code]).Display.ToString())+"'/>";
				}
				else
				strXml = strXml+ '\n'+ '\r'+ "<PRValue Code='" +fld.Code.ToLower()+ "' Value='" + System.Security.SecurityElement.Escape(this[fld.Code].ToString()) + "' Description=''/>";
				
			}

			strXml = strXml+ '\n'+ '\r'+ "</RowData>";

			return strXml;
		}

		/// <summary>
		/// 通过加载Xml节点来实现初始化行相关内部属性
		/// </summary>
		/// <param name="eles">输入的为xml文件的元素集合</param>
		public void TranslateFromXmlPart(PRFields flds,XmlNode eles)
		{
			//处理操作状态
			string strAttrOperate = eles.Attributes["Operate"].Value ;
			// Operate is set before the child loop because the uf_auto branch reads it. Unknown
			// text leaves Operate unchanged.
			switch (strAttrOperate)
			{
				case "UnOperate":
				Operate = OperateType.UnOperate;
					break;
				case "Add":
					Operate = OperateType.Add;
					break;
				case "Modify":
					Operate=OperateType.Modify;
					break;
				case "Del":
					Operate=OperateType.Del;
					break;
				case "Wrong":
					Operate=OperateType.Wrong;
					break;
				default:
					break;
			}
			

			foreach(XmlElement xmlEle in eles.ChildNodes)
			{
				try
				{
				//元素是否存在公共属性集合
                PRField fld = (PRField)flds[xmlEle.GetAttribute("Code")];

                // In a row marked Add, an auto field gets a fresh Guid object instead of the XML
                // value, and Key becomes its lowercase hyphenated text.
                if (Operate == OperateType.Add && fld.DataType == (int)PRDataType.uf_auto)
                {
                    base[fld.Code] = Guid.NewGuid();
                    this.Key = this[fld.Code].ToString();
                }
                else
                {


                    // Reference fields update the PRValue already in the row, so the row must be
                    // pre-filled as GetNewPRRowData does. An exception for one element, such as an
                    // unknown code, is swallowed and the next element is still read.
                    if (fld.DataType == (int)PRDataType.uf_refer)
                    {
                        ((PRValue)base[fld.Code]).Value = xmlEle.GetAttribute("Value");
                        ((PRValue)base[fld.Code]).Display = xmlEle.GetAttribute("Description");
                    }
                    else
                    {
                        base[fld.Code] = xmlEle.GetAttribute("Value");
                    }
                }
				}
				catch(Exception)
				{
				}
			}

		}
		#endregion "XML处理"

    }
}

/*
 * Holds the rows of a salary document as an ArrayList of PRRowData, with ColFields describing the
 * columns and _key naming the key column. Rows are found, replaced and removed through a linear
 * scan that compares Key case-insensitively. GetNewPRRowData builds a defaulted row. The
 * TranslateToXml methods write rows that are neither Del nor Wrong. TranslateFromXml clears the
 * list and rebuilds it through GetNewPRRowData and PRRowData.TranslateFromXmlPart.
 */
using System;
using System.Collections;
using System.Xml;

using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// PRTableData 继承了收集对象使用动态数组来存储数据单据源
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PRTableData : ArrayList
	{
        private string _key;
		/// <summary>
		/// 收集及获取该集合表体字段公共属性
		/// </summary>
		private PRFields _colFields= new PRFields();

        public PRTableData(string key)
        {
            _key = key;
        }

		public PRTableData()
		{
		}

		#region "属性定义"

		/// <summary>
		/// 得到公共属性集合
		/// </summary>
		public PRFields ColFields
		{
			get {
				return _colFields;
			}
			set {
				_colFields = value;
			}
		}

		#endregion "属性定义"
		
		#region "函数定义"
		/// <summary>
		/// 根据指定的Key值得到行对象
		/// </summary>
		public virtual PRRowData this[string keyValue]
		{
			get 
			{
                // Null is treated as empty and braces are stripped from the requested key, so
                // "{AB-12}" finds a row keyed "ab-12". A miss returns null.
                if (keyValue == null) keyValue = string.Empty;
				try 
				{
					foreach(PRRowData prRow in this)
					{
                        if (prRow.Key.ToLower() == keyValue.ToLower().Replace("{","").Replace("}",""))
							return prRow;
					}
					return null;
				}
				catch (Exception ex) 
				{
					throw ex;
				}
			}
			set
			{
				try 
				{
					// Matches without stripping braces, then replaces the first matching row, or
					// appends value when index has run up to Count.
					int index = 0;
					foreach(PRRowData tmpRow in this)
					{
                        if (tmpRow.Key.ToLower() == keyValue.ToLower())
							break;
						index++;
					}
					if (index < this.Count)
						this[index] = value;
					else
						this.Add(value);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}


		/// <summary>
		/// 深度拷贝
		/// </summary>
		/// <returns></returns>
		public virtual PRTableData MemberDeepClone()
		{
			// Each row is deep-cloned, while ColFields is assigned as is, with no clone call.
			PRTableData obj = new PRTableData(_key);
            obj.ColFields = this.ColFields;
			foreach(PRRowData tmpRow in this)
			{
				obj.Add(tmpRow.MemberDeepClone());
			}
 			return obj;
		}

		/// <summary>
		/// 根据Key值从此集合中移除行对象
		/// </summary>
        public virtual bool Remove(string keyValue)
		{
			// Removes only the first case-insensitive match and reports whether one was found.
			int index = 0;
			foreach(PRRowData tmpRow in this)
			{
                if (tmpRow.Key.ToLower() == keyValue.ToLower())
				{
					this.RemoveAt(index);
					return true;
				}
				index++;
			}
			return false;
		}
		

		/// <summary>
		/// 计算可用行数(未删除、未录入出错的行)
		/// </summary>
		public int UsefulCount()
		{
			// For example, five rows with one Del and one Wrong give 3.
			int _useFulcount=0;
			foreach(PRRowData prRow in this)
			{
                if (prRow.Operate != OperateType.Del && prRow.Operate != OperateType.Wrong)
					_useFulcount ++;
			}
            return _useFulcount;
		}


		/// <summary>
		/// 返回数据集合中可用的最后一行
		/// </summary>
		public PRRowData UsefulLastData()
		{
			int index=this.Count-1;
			while (index>=0) 
			{
				PRRowData row = (PRRowData)this[index];
                if (row.Operate != OperateType.Del && row.Operate != OperateType.Wrong)
					return row;
				index--;
			}
			return null;
		}


        public string TranslateToXml()
        {
            // Wraps the Data fragment in the ufinterface/PRDataXml envelope that TranslateFromXml
            // reads back.
            string _sXml = "<?xml version='1.0' encoding='gb2312'?>"
                    + "<ufinterface sender=''  roottag='PRDataXml'> <PRDataXml>"
                    + TranslateToXmlPart() + " </PRDataXml></ufinterface>";

            return _sXml;
        }


		/// <summary>
		/// 序列化集合至xml片段形式
		/// </summary>
		public string TranslateToXmlPart()
		{
			string strXml ="<Data>";
			foreach(PRRowData row in this)
			{
                // Del and Wrong rows are left out, so they do not return after a round trip.
                if (row.Operate != OperateType.Del && row.Operate != OperateType.Wrong)
					strXml = strXml +'\n'+ '\r'+row.TranslateToXmlPart(ColFields);
			}

			strXml = strXml+'\n'+ '\r'+"</Data>";

			return strXml;
		}

		/// <summary>
		/// 从xml结点生成集合
		/// </summary>
		/// <param name="nXml">输入的xml文本</param>
		public void TranslateFromXml(string nXml)
		{
            XmlDocument xmldom = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities.
            xmldom.XmlResolver = null;
            xmldom.LoadXml(nXml);
            XmlNode xmlnodepr = xmldom.DocumentElement.SelectSingleNode("PRDataXml");

			XmlNode data=xmlnodepr.SelectSingleNode("Data");

			// Existing rows are discarded first, so loading replaces the table rather than merging
			// into it.
			this.Clear();
			
			PRRowData prRow;
			foreach (XmlNode rowDatas in data.ChildNodes)
			{
				// Starting from GetNewPRRowData means reference fields already hold a PRValue for
				// TranslateFromXmlPart to fill. The XML Operate attribute then overrides the
				// default Add state.
				prRow = GetNewPRRowData();
				prRow.ModifyByUser = true;
				prRow.TranslateFromXmlPart(ColFields, rowDatas);
				this.Add(prRow);
			}
		}
		#endregion "函数定义"

		#region "方法定义"

		/// <summary>
		/// 获取一个PRRowData，并更新Add前PRRowData各字段的默认值
		/// </summary>
		/// <returns></returns>
		public virtual PRRowData GetNewPRRowData()
		{
                PRRowData rowData = new PRRowData();

                foreach (PRField fld in this.ColFields)
                {
                    // Only a key column of type uf_auto gets an uppercase Guid string, used both
                    // as Key and as its cell value. _key must have been set through the key
                    // constructor, or ToLower throws here.
                    if (fld.Code.ToLower() == _key.ToLower() && fld.DataType == (int)PRDataType.uf_auto)
                    {
                        rowData.Key = Guid.NewGuid().ToString().ToUpper().Trim();
                        rowData.Add(fld.Code, rowData.Key);
                    }
                    else
                    {
                        // Other columns get type defaults: "" for varchar and datetime, "0" for
                        // int, money and float, and an empty PRValue for references. Any other
                        // type gets no entry.
                        switch (fld.DataType)
                        {
                            case ((int)PRDataType.uf_varchar):
                            case ((int)PRDataType.uf_datetime):
                                rowData.Add(fld.Code, "");
                                break;
                            case ((int)PRDataType.uf_int):
                            case ((int)PRDataType.uf_money):
                            case ((int)PRDataType.uf_float):
                                rowData.Add(fld.Code, "0");
                                break;
                            case ((int)PRDataType.uf_refer):
                                PRValue pValue = new PRValue();
                                rowData.Add(fld.Code, pValue);
                                break;
                        }
                    }
            
                }
			
                rowData.NeedCheck =true;
                rowData.Operate = OperateType.Add;

                // A key column that is not uf_auto gets a new uppercase Guid as Key, while its
                // cell keeps the type default. For uf_auto the Key is read back from the cell,
                // which needs _key to match the column Code exactly, because the Hashtable lookup
                // is case-sensitive.
                if (((PRField)this.ColFields[_key]).Code.ToLower() == _key.ToLower() && ((PRField)this.ColFields[_key]).DataType != (int)PRDataType.uf_auto)
                    rowData.Key = Guid.NewGuid().ToString().ToUpper().Trim();
                else
                    rowData.Key = rowData[_key].ToString();
			    

			    return rowData;
			
		}


		#endregion "方法定义"
	}



}

/*
 * Caches the PRValue results of reference lookups in a Hashtable, keyed by reference name, input
 * value and limit condition joined by the Split separator. Add builds the key itself. The indexer
 * takes a ready key, so a caller must lowercase, trim and join the three parts with Split in the
 * same way. The cache is capped at _cacheCount entries.
 */
using System;
using System.Collections;

using System.Runtime.InteropServices;
namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// PRRefCaches 的摘要说明。
	/// </summary>
	/// 
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PRRefCaches
	{
		private Hashtable _refCache;
        private string _split="**##@@&&";
        private int _cacheCount= 5000;

		public PRRefCaches()
		{
			_refCache = new Hashtable();
		}

        public string Split
        {
            get { 
                return _split;
            }
        }

		#region 添加参照缓存
		/// <summary>
		/// 添加指定参照的值到缓存
		/// </summary>
		/// <param name="refObject">参照的名称,不能为空</param>
		/// <param name="strInput">要输入的值,不能为空</param>
		/// <param name="pValue">对应Input的PRValue对象</param>
		/// <param name="strLimit">当前行数据中对应当前参照针对对的当前参照表字段值范围约束条件</param>
		public void Add(string refObject, string strInput, PRValue pValue,string strLimit)
		{
            string keyValue;
            //e.g. 现根据员工编码得到员工姓名
            keyValue = refObject.ToLower().Trim() + _split + strInput.ToLower().Trim()+ _split + strLimit.ToLower().Trim();
            // An existing key keeps its first value; a repeated Add is ignored.
            if (_refCache[keyValue] == null)
            {
                _refCache.Add(keyValue, pValue);
                // Once an add makes Count reach _cacheCount + 1 (5001), the key at that position
                // in Hashtable enumeration order is removed, which brings Count back to
                // _cacheCount. Hashtable enumeration does not follow insertion order.
                if (_refCache.Count > _cacheCount)
                {
                    //超出缓存上限时移除一条缓存
                    ICollection keys = _refCache.Keys;
                    int i = 0;
                    foreach (object key in keys)
                    {
                        i++;
                        if (i > _cacheCount)
                        {
                            if (key.ToString() != keyValue)
                            {
                                keyValue = key.ToString();
                                break;
                            }
                        }
                    }
                    _refCache.Remove(keyValue);

                }
            }
		}

        /// <summary>
        /// A hit removes the entry and adds it again under the same key, then returns it; a miss
        /// returns null and changes nothing.
        /// </summary>
        public PRValue this[string keyValue]
        {
            get
            {
                try
                {
                    PRValue pValue;
                    pValue =(PRValue)_refCache[keyValue];
                    if (pValue != null)
                    {
                        _refCache.Remove(keyValue);
                        _refCache.Add(keyValue, pValue);
                    }
                    return pValue;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
        }
		#endregion 添加参照缓存
	}
}

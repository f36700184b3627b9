/*
 * Orders formula steps so that every step comes after the steps whose items its formula names, by
 * depth-first recursion that carries the chain of keys being visited and reports a cycle as a
 * failed Result. When a begin item is given, GetCalcOrder cuts the ordered list so that it starts
 * at the earliest step whose formula names that item. Steps is an ArrayList of Step with
 * case-insensitive key lookup. CalcPrecision turns a precision code into an SQL update that
 * rounds, floors or ceils a column to whole or tenth units.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using EVVOLIN.HR.PR.MultiLan;
using EVVOLIN.HR.PR.Model;
namespace EVVOLIN.HR.PR.CalcOrder
{
	#region 计算顺序类
	/// <summary>
	/// 计算顺序
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class CalcOrder
	{
		Steps _rtnSteps;
		/// <summary>
		/// Lowest position in calculatedItems of a step whose formula names the begin item; reset
		/// to -1 on each GetCalcOrder call and left at -1 when no step matches.
		/// </summary>
		int index;
		public  Result GetCalcOrder(ref Steps steps)
		{
			return GetCalcOrder(ref steps, "");
		}
		/// <summary>
		/// Joins lowercased keys into the pass path, so each key on the path sits between two
		/// separators once one is appended at the end.
		/// </summary>
		private string _split="##@@&&";
		public Result GetCalcOrder(ref Steps steps,string sBeginItem)
		{
			Result rtnResult=new Result();
			rtnResult.Success=true;
			_rtnSteps=new Steps();
			Steps calculatedItems=new Steps();
			index=-1;
			// Calculate skips steps already placed, so every step lands in calculatedItems once
			// even though each is visited here.
			foreach(Step step in steps)
			{
				rtnResult=this.Calculate(this._split+step.Key.ToLower(),step,steps,ref calculatedItems,sBeginItem);
				if(!rtnResult.Success)
					return rtnResult ;
			}
			// Example: order [A,B,C,D] where B and D name the begin item gives index 1 and result
			// [B,C,D]; if no formula names it, steps ends up empty.
			if(sBeginItem.Trim()==string.Empty)
			{
				steps=calculatedItems;
			}
			else
			{
				steps=new Steps();
				int countIndex=0;
				if(index>=0)
				{
					foreach(Step step in calculatedItems)
					{
						if(countIndex>=index)
							steps.Add(step);
						countIndex++;
					}
				}
			}
			return rtnResult;
		}


		private Result Calculate(string pass,Step step,Steps project,ref Steps calculatedItems,string sBeginItem )
		{
			Result rtnResult=new Result();
			rtnResult.Success=true;
			// Placed steps are skipped, which keeps shared dependencies from being visited twice.
			if(calculatedItems[step.Key]==null)
			{
				// Each project step whose Item appears in this formula as a whole word, ignoring
				// case, is a dependency and is placed first.
				foreach(Step innerStep in  project)
				{
	                
					//判断公式中包含此条目
					if(System.Text.RegularExpressions.Regex.Match(step.Formula.ToLower(),@"(?<!\w)"+Regex.Escape(innerStep.Item.ToLower())+@"(?!\w)").Length>0)
					{
						//判断此条目在当前执行过程中不曾被执行
						if((pass.ToLower()+_split).Contains(_split+innerStep.Key.ToLower()+_split))
						{
							// A dependency already on the current path is a circular reference,
							// including a formula that names its own item. Example: path
							// "##@@&&a##@@&&b" plus a trailing separator contains "##@@&&a##@@&&",
							// so a dependency on a fails.
							rtnResult.ErrMsg=MngMultiLan.LoadFormat("EVVOLIN.HR.WA.CalcOrder.calcorder.00139",innerStep.Display);
							rtnResult.ExceptionMsg="公式"+step.Key+"执行过程"+pass;
							rtnResult.Success=false;
							return rtnResult;
						}
						// The path is extended only for this branch, so sibling branches do not
						// see each other's keys.
						rtnResult=Calculate(pass+this._split+innerStep.Key.ToLower(),innerStep,project,ref calculatedItems,sBeginItem);
						if(!rtnResult.Success)
							return rtnResult ;
					}
				}
				// Added only after all its dependencies, so the list is in evaluation order.
				calculatedItems.Add(step);
				
				if(System.Text.RegularExpressions.Regex.Match(step.Formula.ToLower(),@"(?<!\w)"+Regex.Escape(sBeginItem.ToLower())+@"(?!\w)").Length>0)
				{
					// The step was just appended, so this is its position; only the smallest such
					// position is kept.
					int tmpIndex=calculatedItems.GetIndex(step.Key);
					if(tmpIndex<this.index ||this.index<0)
						this.index=tmpIndex;
				}
			}

			return rtnResult;
		}
	}

	/// <summary>
	/// Key identifies a step and Item is the name that formulas reference. Display is the text put
	/// into the cycle error message.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Step
	{
		private string _key;
		private string _item;
		private string _display;
		private string _formula;

		public string Key{get{return _key;}set{_key=value;}}
		public string Item{get{return _item;}set{_item=value;}}
		public string Formula{get{return _formula;}set{_formula=value;} }
		public string Display{get{return _display;}set{_display=value;} }
	}

    /// <summary>
    /// 描述单项计算结果处理的精度
    /// </summary>
    public enum PrecisionType
    {
        /// <summary>
        /// 不处理
        /// </summary>
        UnDeal = 1,
        /// <summary>
        /// 四舍五入到元
        /// </summary>
        RoundToYuan = 2,
        /// <summary>
        /// 四舍五入到角
        /// </summary>
        RoundToJiao = 3,
        /// <summary>
        /// 向下取整到元(当小于0时向负无穷大向下取整)
        /// </summary>
        FloorToYuan = 4,
        /// <summary>
        /// 向下取整到角(当小于0时向负无穷大向下取整)
        /// </summary>
        FloorToJiao = 5,
        /// <summary>
        /// 向上取整到元(当小于0时向正无穷大向上取整)
        /// </summary>
        CeilingToYuan =6,
        /// <summary>
        /// 向上取整到角(当小于0时向正无穷大向上取整)
        /// </summary>
        CeilingToJiao = 7

    }
    /// <summary>
    /// 计算精度处理帮助类
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CalcPrecision
    {
        /// <summary>
        /// 获取精度处理sql
        /// </summary>
        /// <param name="precision">精度枚举</param>
        /// <param name="tableCode">表</param>
        /// <param name="tableKey">处理数据列名</param>
        /// <returns>精度处理sql</returns>
        public string GetCalcPrecisionSql(int precision,string tableCode,string tableKey)
        {
            PrecisionType type ;
            // Codes outside 2 to 7, including 1, fall back to UnDeal, which yields a no-op
            // statement.
            switch(precision)
            {
                case (int)PrecisionType.RoundToYuan:
                    type= PrecisionType.RoundToYuan;
                    break;
                case (int)PrecisionType.RoundToJiao:
                    type= PrecisionType.RoundToJiao;
                    break;
                case (int)PrecisionType.FloorToYuan:
                    type= PrecisionType.FloorToYuan;
                    break;
                case (int)PrecisionType.FloorToJiao:
                    type= PrecisionType.FloorToJiao;
                    break;
                case (int)PrecisionType.CeilingToYuan:
                    type= PrecisionType.CeilingToYuan;
                    break;
                case (int)PrecisionType.CeilingToJiao:
                    type= PrecisionType.CeilingToJiao;
                    break;
                default:
                    type= PrecisionType.UnDeal;
                    break;
            }
            return this.GetCalcPrecisionSql(type,tableCode,tableKey);
        }

        /// <summary>
        /// 获取精度处理sql
        /// </summary>
        /// <param name="precision">精度枚举</param>
        /// <param name="tableCode">表</param>
        /// <param name="tableKey">处理数据列名</param>
        /// <returns>精度处理sql</returns>
        public string GetCalcPrecisionSql(PrecisionType precision,string tableCode,string tableKey)
        {
            string sql="";
            // Each update covers every row of the table and treats null as 0. Tenth-unit variants
            // scale by 10 first: 12.34 floors to 123 then 12.3, and 12.31 ceils to 124 then 12.4.
            switch(precision)
            {
                case PrecisionType.RoundToYuan:
                    sql="update "+tableCode+" set "+ tableKey +" = Round(isnull("+tableKey+",0),0)";
                    break;
                case PrecisionType.RoundToJiao:
                    sql="update "+tableCode+" set "+ tableKey +" = Round(isnull("+tableKey+",0),1)";
                    break;
                case PrecisionType.FloorToYuan:
                    sql="update "+tableCode+" set "+ tableKey +" = Floor(isnull("+tableKey+",0))";
                    break;
                case PrecisionType.FloorToJiao:
                    sql="update "+tableCode+" set "+ tableKey +" = Floor(isnull("+tableKey+",0)*10)/10";
                    break;
                case PrecisionType.CeilingToYuan:
                    sql="update "+tableCode+" set "+ tableKey +" = CEILING(isnull("+tableKey+",0))";
                    break;
                case PrecisionType.CeilingToJiao:
                    sql="update "+tableCode+" set "+ tableKey +" = CEILING(isnull("+tableKey+",0)*10)/10";
                    break;
                default:
                    // A harmless statement that is still valid SQL, so callers can run the result
                    // whatever the code.
                    sql="select 1";
                    break;
            }
            return sql;

        }

    }

	/// <summary>
	/// 计算步骤集合
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Steps:ArrayList
	{
		/// <summary>
		/// Keys are compared without case. The getter also strips braces from the requested key and
		/// returns null when no step matches.
		/// </summary>
		public virtual Step this[string keyValue]
		{
			get
			{
				try
				{
					foreach(Step innerStep in this)
					{
						if(innerStep.Key.ToLower()==keyValue.ToLower().Replace("{","").Replace("}",""))
							return innerStep;
					}
					return null;
				}
				catch(Exception ex)
				{
					throw ex;
				}
			}
			set 
			{
				try
				{
					int Index=0;
					foreach(Step innerStep in this)
					{
						if(innerStep.Key.ToLower()==keyValue.ToLower())
							break;
						Index=Index+1 ;
					}
					// Index equals Count when no key matched, so the step is appended instead of
					// replaced.
					if(Index<this.Count)
						this[Index]=value;
					else
						this.Add(value);
				}
				catch (Exception ex)
				{
					throw ex ;
				}
			}

		}
		/// <summary>
		/// 获得对象所在的索引
		/// </summary>
		/// <param name="keyValue"></param>
		/// <returns></returns>
		public int GetIndex(string keyValue)
		{
			// Returns Count, not -1, when no step has the key.
			int Index=0;
			foreach(Step innerStep in this)
			{
				if(innerStep.Key.ToLower()==keyValue.ToLower())
					break;
				Index=Index+1 ;
			}
			return Index;
		}
	}
	#endregion
}

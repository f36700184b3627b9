/*
 * Represents one step of a work-group assignment setup as a row of named cells, paired with a
 * formula that several setters keep in step with those cells. The constructor seeds the cells, and
 * the typed properties read and write them. AssignStepCode, ItemType and cItemName also push the
 * step code, query class and item code into the formula. MemberDeepClone copies cells, row flags
 * and the formula; SaveAnother builds on it and gives the copy a fresh GUID code.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// WGAssignStep 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    public class WGAssignStep : PRRowData
	{
        private Formula _formula;
        public Formula Formula
        {
            get { return _formula; }
            set { _formula = value; }
        }
		/// <summary>
		/// The cells seeded here exist on every new step, which lets the getters cast them
		/// directly; iorder is not seeded, hence the null test in Order.
		/// </summary>
		public WGAssignStep():base()
		{
            _formula = new Formula();
            Add("ckey",String.Empty);
            Add("cstepdesc",String.Empty);
            Add("cprojectname",new PRValue());
            Add("citemname",new PRValue());
            Add("citemtype",new PRValue());
            Add("cmembertype",String.Empty);
            Add("ccalctype",new PRValue());
        }

        public string AssignStepCode
        {
            get { return this["ckey"].ToString(); }
            set 
            {
                // One code is written to the formula key, the ckey cell and the row key, so all
                // three stay equal after every assignment.
                this.Formula.Key = value;
                this["ckey"]=value;
                this.Key = value;
            }

        }

        public string AssignStepDesc
        {
            get { return this["cstepdesc"].ToString(); }
            set { this["cstepdesc"]=value; }
        }

        public PRValue AssignProject
        {
            get 
            { 
                return (PRValue)this["cprojectname"];
            }
            set 
            { 
                this["cprojectname"]=value; 
            }
        }

        public PRValue ItemType
        {
            get 
            { 
                return (PRValue)this["citemtype"];
            }
            set 
            { 
                this["citemtype"]=value;
                // Only the values 6 and 7 change the query class; any other value leaves the
                // formula's existing query class in place.
                if(value.Value=="6")
                {
                    _formula.QueryClass=QueryClass.WorkGroupAssignResult;
                }
                if(value.Value=="7")
                {
                    _formula.QueryClass=QueryClass.WorkGroupAssignProcess;
                }
            
            }
        }

        public PRValue cItemName
        {
            get 
            { 
                return (PRValue)this["citemname"];
            }
            set 
            { 
                this["citemname"]=value;
                _formula.Code=value.Value;
            }
        }

        public String MemberType
        {
            get 
            { 
                return this["cmembertype"].ToString();
            }
            set 
            { 
                this["cmembertype"]=value;
                
            }
        }

        public PRValue CalcType
        {
            get 
            { 
                return (PRValue)this["ccalctype"];
            }
            set 
            { 
                this["ccalctype"]=value;
            }
        }
        public String Order
        {
            get 
            {
                // Returns "0" whenever the iorder cell reads as null.
                if(this["iorder"]==null)
                    return "0";
                else
                    return this["iorder"].ToString(); 
            }
            set 
            { 
                this["iorder"]=value;
            }
        }

		public override EVVOLIN.HR.PR.Model.PRRowData MemberDeepClone()
		{
            //复制格子数据
            WGAssignStep newAssignStep = new WGAssignStep();
            ICollection keys = Keys;
			//从哈希表中获取数据
			String strValue = "";
			foreach(Object key in keys)
			{
				// PRValue cells get a fresh PRValue with the same Value and Display, so the copy
				// shares no cell object; other cells are stored as their string text.
				if (this[key].GetType() == typeof(PRValue))
				{
                    PRValue prValue = new PRValue();
                    prValue.Value = ((PRValue)this[key]).Value;
                    prValue.Display=((PRValue)this[key]).Display;
					newAssignStep[key]=prValue;
				}
				else
				{
					strValue = this[key].ToString();
					newAssignStep[key] = strValue;
				}
			}
			newAssignStep.Key = Key;

            newAssignStep.Operate = Operate;
            newAssignStep.ErrMsg = ErrMsg;
            newAssignStep.ExistInBase = ExistInBase;
            newAssignStep.ModifyByUser = ModifyByUser;
            newAssignStep.NeedCheck = NeedCheck;

            // These setters rerun their side effects on the copy: cItemName sets its formula code,
            // ItemType may set the query class, and AssignStepCode sets the formula key and the
            // row key.
            newAssignStep.CalcType = CalcType.MemberDeepClone();
            newAssignStep.MemberType = MemberType;
            newAssignStep.cItemName = cItemName.MemberDeepClone();
            newAssignStep.ItemType=ItemType.MemberDeepClone();

            newAssignStep.AssignStepDesc=AssignStepDesc;

            newAssignStep.AssignStepCode=AssignStepCode;
            // Replacing the formula here drops those setter writes and leaves a deep copy of the
            // source formula in their place.
            newAssignStep.Formula=this.Formula.MemberDeepClone();
            // Because Order falls back to "0", the copy always ends up with an iorder cell, set to
            // "0" when the source had none.
            newAssignStep.Order=Order;


            return newAssignStep;
		}
        public WGAssignStep SaveAnother()
        {
            WGAssignStep newWGAssignStep = (WGAssignStep)this.MemberDeepClone();

            //复制格子数据
            newWGAssignStep.CalcType = CalcType.MemberDeepClone();
            newWGAssignStep.MemberType = MemberType;
            newWGAssignStep.cItemName = cItemName.MemberDeepClone();
            newWGAssignStep.ItemType = ItemType.MemberDeepClone();

            newWGAssignStep.AssignStepDesc = AssignStepDesc;
            newWGAssignStep.Formula = this.Formula.MemberDeepClone();
            // The GUID is assigned after the formula is replaced, so it becomes the key of the
            // copy's own formula as well as its ckey cell and row key; the source keeps its code.
            newWGAssignStep.AssignStepCode = Guid.NewGuid().ToString();
            newWGAssignStep.Order = Order;
            


            return newWGAssignStep;
        }


	}
}

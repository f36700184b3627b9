/*
 * Models a salary assignment project as a PRTableData whose rows are WGAssignStep objects, adding
 * a project code, name, description, preset flag and its own Operate state. Remove and the string
 * indexer repeat the base logic with WGAssignStep casts. SaveAnother makes a separate copy under a
 * new code.
 */
using System;
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// WGAssignProject 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class WGAssignProject:PRTableData
	{
		#region "内部变量"
		private string _projectCode;
		private string _projectName;
		private string _projectDesc;
        private bool _isPrefab;
		private OperateType _operate;
		#endregion "内部变量"

		#region "属性定义"
		/// <summary>
		/// 工资项目编码
		/// </summary>
		public string ProjectCode
		{
			get {return _projectCode;}
			set {_projectCode = value;}
		}

		/// <summary>
		/// 工资项目名称
		/// </summary>
		public string ProjectName
		{
			get {return _projectName;}
			set {_projectName = value;}
		}

		/// <summary>
		/// 工资项目描述
		/// </summary>
		public string ProjectDesc
		{
			get {return _projectDesc;}
			set {_projectDesc = value;}
		}

		/// <summary>
		/// 系统默认项目
		/// </summary>
		public bool IsPrefab
		{
			get {return _isPrefab;}
			set { _isPrefab = value;}
		}

		/// <summary>
		/// 操作类型
		/// </summary>
		public OperateType Operate
		{
			get {return _operate;}
			set {_operate = value;}
		}
		#endregion "属性定义"

		#region "方法定义"
		/// <summary>
		/// 根据Key值从此集合中移除行对象
		/// </summary>
        public override bool Remove(string keyValue)
		{
			int index = 0;
			// Each element is cast to WGAssignStep during the scan, so any other row type throws
			// InvalidCastException.
			foreach(WGAssignStep tmpRow in this)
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
		/// 根据指定的Key值得到行对象
		/// </summary>
		public new WGAssignStep this[string keyValue]
		{
			// This indexer hides rather than overrides the base one, so it runs only through a
			// WGAssignProject reference; through a PRTableData reference the base indexer runs
			// instead.
			get 
			{
				try 
				{
					 foreach(WGAssignStep tmpRow in this)
					{
                        if (tmpRow.Key.ToLower() == keyValue.ToLower().Replace("{", "").Replace("}", ""))
							return tmpRow;
					}
					return null;
				}
				catch (Exception ex) 
				{
					throw ex;
				}
			}
			set{
				try 
				{
					int index = 0;
					foreach(WGAssignStep tmpRow in this)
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
		#endregion "方法定义"

        public WGAssignProject SaveAnother()
        {
            // The copy comes from the parameterless constructor, so its key column name is unset
            // and its ColFields is a new, empty collection.
            WGAssignProject newProject = new WGAssignProject();
            // The new code is a Guid in default lowercase hyphenated form, and IsPrefab is cleared
            // so the copy starts as a non-preset project.
            newProject.ProjectCode = Guid.NewGuid().ToString();
            newProject.ProjectDesc = this.ProjectDesc;
            newProject.ProjectName = this.ProjectName;
            newProject.IsPrefab = false;
            WGAssignStep step;
            foreach (WGAssignStep tmpRow in this)
            {
                step =  tmpRow.SaveAnother();
                // Each copied step is linked to the copy by setting its AssignProject.Value to the
                // new project code.
                step.AssignProject.Value = newProject.ProjectCode;
                newProject.Add(step);
            }
            newProject.Operate = OperateType.Add;
            return newProject;

        }
    }
}

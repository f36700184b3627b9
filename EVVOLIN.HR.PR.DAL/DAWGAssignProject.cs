/*
 * Reads, saves and runs work-group fetch schemes: a scheme row in WA_PRAssignProject, its ordered
 * steps in wa_prassignstep, and one formula row per step in wa_prqueryresult. GetWGAssignProject
 * joins these tables into a WGAssignProject. SavePRData appends insert or delete statements to the
 * inherited _strSaveSql batch and then executes it. Assign reads the scheme's iAssignMode; for
 * mode 0, GetCalcObj builds each step's calculation SQL and stores it in the _daHRQuery cache,
 * CalcOrder orders the steps, and Calculate runs each step through a temporary table into the
 * target column. Item definitions are held in _wgItems, loaded at construction and reloaded by
 * RefreshWGItem, and both CheckQueryDataType and Calculate look items up there.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using ADODB;
using VBA;

using HRQueryDefine;
using HRRptDBWrap;
using EVVOLIN.HR.PR.MultiLan;
using EVVOLIN.HR.PR.Model;

namespace EVVOLIN.HR.PR.DAL
{
	/// <summary>
	/// 工作组取数方案的数据访问。
	/// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
	public class DAWGAssignProject: DAPRBaseClass
	{
		/// <summary>
		/// Shared query helper. Query items, XML filters and the calculation SQL cache are all
		/// reached through this one instance, so GetCalcObj and Calculate read and write the same
		/// cache entries.
		/// </summary>
		private DAHRQuery      _daHRQuery;
		/// <summary>
		/// Item definitions indexed by item code. CheckQueryDataType and Calculate look them up
		/// with step.cItemName.Value to get DataType, Name and Precision.
		/// </summary>
		private PRFields       _wgItems;
		/// <summary>
		/// Step table name. It is used in the select list, in the where and order clauses, and as
		/// the table whose fields LoadProjectFields returns.
		/// </summary>
		private string         _wgAssignStepTableCode = "wa_prassignstep";
		private string         _split="**##@@&&";
		
		/// <summary>
		/// 构造函数
		/// </summary>
		public DAWGAssignProject()
		{
            // Base-class settings. _keyCode is both the key of the scheme row and the step-key
            // column in the formula join, and _PRTableCode is the table that GetDelSql deletes the
            // scheme row from.
            _keyCode              = "ckey";
            _PRTableCode          = "WA_PRAssignProject";
			// Save methods append statements after this prefix, and the whole batch is executed by
			// SaveExecute.
			_strSaveSql           = "declare @i int ; set @i = 0; ";
			_daHRQuery            = new DAHRQuery();
			// The item list is a snapshot taken here. Later changes to item definitions are seen
			// only after RefreshWGItem.
			DAWGItem daWGItems = new DAWGItem();
			daWGItems.GetPRField(out _wgItems);
		}

		/// <summary>
		/// Read-only access to the step table name. GetWGAssignProject also uses it to build the
		/// order clause.
		/// </summary>
		public string WGAssignStepTableCode
		{
			get{return _wgAssignStepTableCode;}
		}

		/// <summary>
		/// 转义SQL字符串中的单引号
		/// </summary>
		private static string EscapeSql(string text)
		{
			// Null passes through unchanged. In the string concatenations that call this, a null
			// then becomes an empty literal N''.
			if(text == null) return null;
			// Doubles single quotes so that a value such as O'Neil goes into the SQL as N'O''Neil'
			// and stays inside its literal.
			return text.Replace("'", "''");
		}

		#region 取数作业定义数据========================================================================
        /// <summary>
        /// Reloads _wgItems from DAWGItem so that type and precision checks use the current item
        /// definitions instead of the constructor's snapshot.
        /// </summary>
        public void RefreshWGItem()
        {
            DAWGItem daWGItems = new DAWGItem();
            daWGItems.GetPRField(out _wgItems);
        }
	
		/// <summary>
		/// 获取工资设计方案
		/// 输入：PRRowData
		/// 输出：PRTableData
		/// </summary>
		public WGAssignProject GetWGAssignProject(PRRowData project)
		{
            //为方便取出数据,将计算公式相关项加入将要返回的PRTableData
            //这样使得屏幕显示相同中间过程变得十分简单
            string strSql = "select ";

            string wKeyName = "";
            string tableFrom = "";

            // The step table's cProjectName column holds the scheme key, not the scheme's display
            // name. SaveAddData writes AssignProject.Value there and SaveDelData deletes by
            // ProjectCode, so the filter uses the project's key value.
            string tableWhere = " " + _wgAssignStepTableCode + ".cProjectName='"
                                    + project[_keyCode] + "' ";

            // Steps are returned in their saved iOrder. GetSelectSql receives this by ref and may
            // extend it, just as it may extend the where clause.
            string tableOrder = " " + WGAssignStepTableCode + ".iOrder ";

            WGAssignProject ret = new WGAssignProject();

            //取得工资项字段信息，不包括xml结构的工资项200409
            PRFields TableFields = LoadPRFields(_wgAssignStepTableCode);

            //从四个表中得出所需的信息：工资方案、工资步骤、工资项定义、计算公式
            GetSelectSql(TableFields, _wgAssignStepTableCode, 
                out wKeyName, out tableFrom, ref tableWhere, ref tableOrder);

            //计算公式
            wKeyName +=
                ",isnull(wa_prqueryresult.cqueryclass,'') as cqueryclass, " +
                "isnull(wa_prqueryresult.iCalculateOrder,0) as iCalculateOrder, " +
                "isnull(wa_prqueryresult.iJoinMethod,0) as iJoinMethod," +
                "isnull(wa_prqueryresult.bRepeat,0) as bRepeat, " +
                "isnull(wa_prqueryresult.iStatWay,0) as iStatWay," +
                "isnull(wa_prqueryresult.nContent,'') as nContent, " +
                "isnull(wa_prqueryresult.iXmlID,0) as iXmlID ";
            // A left join keeps steps that have no formula row; the isnull defaults above then
            // give 0 or ''. Steps with cItemType 6 match formula rows of class
            // WorkGroupAssignResult, and all other steps match WorkGroupAssignProcess. This is the
            // same split that GetCalcObj and Calculate use.
            tableFrom +=
                " left join wa_prqueryresult on " + 
                _wgAssignStepTableCode + "." + _keyCode +
                " = wa_prqueryresult.ckey " +
                " and  case when "+_wgAssignStepTableCode+ ".cItemType = 6 then " +
                "'"+QueryClass.WorkGroupAssignResult + "'"+
                " else '"+QueryClass.WorkGroupAssignProcess + "'" +
                " end = wa_prqueryresult.cqueryclass  ";
			//取得完整的SQL语句

            //组合select wKeyName from tableFrom where tableWhere order by tableOrder
            strSql =
                "select " + wKeyName +
                " from " + tableFrom +
                " where " + tableWhere +
                " order by " + tableOrder + " ";

            try
            {
                // Header fields are copied from the caller's row before the query runs, so an
                // empty step list still yields a named scheme.
                ret.ProjectCode = project[KeyCode].ToString();
                ret.ProjectName = project["cprojectname"].ToString();
                ret.ProjectDesc = project["cprojectdesc"].ToString();
                // bsys counts as set when its text is "true" in any letter case or "1". For
                // example "True" gives true, while "0" or "" gives false.
                if (project["bsys"].ToString().ToLower() == "true"
                    || project["bsys"].ToString() == "1")
                    ret.IsPrefab = true;
                else
                    ret.IsPrefab = false;

                // Runs the joined query. The recordset is closed after the loop.
                Recordset rs = MngDataAccess.ExecuteReader(strSql);

                // With no rows, the loop is skipped and ret keeps only the header fields.
                if (!rs.EOF && !rs.BOF)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        //工资方案步骤
                        WGAssignStep wgs = new WGAssignStep();
                        // Braces are stripped from the key, so "{A-B}" becomes "A-B". This
                        // stripped form becomes the step code, which is used as the cache key in
                        // GetCalcObj and written back as wa_prqueryresult.ckey on save.
                        wgs.AssignStepCode = rs.Fields["ckey"].Value.ToString().Replace("{","").Replace("}","");
                        wgs.AssignStepDesc = rs.Fields["cStepDesc"].Value.ToString();

                        PRValue pr = new PRValue();

                        // Each PRValue pairs the stored code (Value) with its display text
                        // (Display), taken from the _code column and its partner column.
                        pr.Value = rs.Fields["cProjectName_code"].Value.ToString();
                        pr.Display = rs.Fields["cProjectName"].Value.ToString();
                        wgs.AssignProject = pr;

                        pr = new PRValue();
                        pr.Value = rs.Fields["cItemName_code"].Value.ToString();
                        pr.Display = rs.Fields["cItemName"].Value.ToString();
                        wgs.cItemName = pr;

                        pr = new PRValue();
                        pr.Value = rs.Fields["cItemType_code"].Value.ToString();
                        pr.Display = rs.Fields["cItemType"].Value.ToString();
                        wgs.ItemType = pr;

                        // The member type is kept as raw text. GetCalcObj splits it on ';' into an
                        // IN list.
                        wgs.MemberType = rs.Fields["cMemberType"].Value.ToString();

                        pr = new PRValue();
                        pr.Value = rs.Fields["cCalcType_code"].Value.ToString();
                        pr.Display = rs.Fields["cCalcType"].Value.ToString();
                        wgs.CalcType = pr;

                        // The order is kept as text. SaveAddData concatenates it unquoted into the
                        // insert, so it must stay numeric.
                        wgs.Order = rs.Fields["iorder"].Value.ToString();
                        //--工资计算公式

                        if (rs.Fields["iCalculateOrder"].Value.ToString() == "" ||
                            rs.Fields["iCalculateOrder"].Value.ToString() == null)
                            wgs.Formula.CalculateOrder = 0;
                        else
                            wgs.Formula.CalculateOrder
                                = Convert.ToInt32(rs.Fields["iCalculateOrder"].Value.ToString());

                        // Empty text, which is also what a DBNull gives from ToString, maps to 0.
                        // Text that is not numeric makes Convert.ToInt32 throw, and the exception
                        // leaves the method through the catch.
                        if (rs.Fields["iJoinMethod"].Value.ToString() == "" ||
                            rs.Fields["iJoinMethod"].Value.ToString() == null)
                            wgs.Formula.JoinMethod = 0;
                        else
                            wgs.Formula.JoinMethod
                                = Convert.ToInt32(rs.Fields["iJoinMethod"].Value.ToString());

                        // Only the exact text "True" sets Repeat. Any other value, including "1"
                        // or "true", leaves it false.
                        if (rs.Fields["bRepeat"].Value.ToString() == "True")
                            wgs.Formula.Repeat = true;
                        else
                            wgs.Formula.Repeat = false;

                        if (rs.Fields["iStatWay"].Value.ToString() == "" ||
                            rs.Fields["iStatWay"].Value.ToString() == null)
                            wgs.Formula.StatWay = 0;
                        else
                            wgs.Formula.StatWay
                                = Convert.ToInt32(rs.Fields["iStatWay"].Value.ToString());

                        // nContent is already isnull-ed to '' in the select, so an absent formula
                        // gives empty content.
                        if (rs.Fields["nContent"].Value.ToString() == "" ||
                            rs.Fields["nContent"].Value.ToString() == null)
                            wgs.Formula.Content = "";
                        else
                            wgs.Formula.Content
                                = rs.Fields["nContent"].Value.ToString();

                        // 0 means no stored XML filter. This value is what SaveDelData later
                        // passes to DelXmlFilter.
                        if (rs.Fields["iXmlID"].Value.ToString() == "" ||
                            rs.Fields["iXmlID"].Value.ToString() == null)
                            wgs.Formula.XmlID = 0;
                        else
                            wgs.Formula.XmlID
                                = Convert.ToInt32(rs.Fields["iXmlID"].Value.ToString());

                        //取得查询条件
                        wgs.Formula.QueryItem
                             = _daHRQuery.GetQueryItem(wgs.Formula);
                        // The step is added only after its query item has been rebuilt from the
                        // formula values read above.
                        ret.Add(wgs);

                        // Advances the recordset; the loop ends when it reaches EOF.
                        rs.MoveNext();
                    }
                }
                // Closes the recordset after all rows are read, or immediately when there were
                // none.
                rs.Close();

                return ret;
            }
            catch (Exception er)
            {
                throw er;
            }
		}
		#endregion

		#region 查询工作组审批记录==================================================
        /// <summary>
        /// Returns the same step-table field list that GetWGAssignProject uses to build its query.
        /// </summary>
        public PRFields LoadProjectFields()
        {
            return LoadPRFields(this._wgAssignStepTableCode);
        }
		#endregion

		#region 保存作业定义数据========================================================

        /// <summary>
        /// Dispatches on the scheme's Operate value. Any other value skips all three branches and
        /// goes straight to the final execute with myRet still successful.
        /// </summary>
        public override Result SavePRData(PRTableData td)
        {
            Result myRet = new Result();
            myRet.Success = true;

            WGAssignProject patb = (WGAssignProject)td;
            switch (patb.Operate)
            {
                case OperateType.Add:
                    myRet = SaveAddData(patb);

                    break;
                case OperateType.Del:
                    myRet = SaveDelData(patb);
                    break;
                case OperateType.Modify:
                    myRet = SaveModifyData(patb);
                    break;
            }

            // A failed branch returns its result without the final execute.
            if(! myRet.Success) return myRet;
            // Each branch has already called SaveExecute(false) on its own statements; this second
            // call passes true.
            myRet = SaveExecute(true);
            return myRet;
        }
		/// <summary>
		/// 保存新增的工资方案
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		private Result SaveAddData(WGAssignProject project)
		{
			//保存方案
			//保存步骤
			//保存计算公式
			this._strSaveSql += " insert into wa_prassignproject(ckey,cprojectname,cprojectdesc,bsys) ";
			// The scheme row is always inserted with bsys 0, so schemes saved here are never
			// marked prefab. The name and description go through EscapeSql, while the key is
			// concatenated as is.
			this._strSaveSql +=	" values(N'" + 
				project.ProjectCode + "',N'" + 
				EscapeSql(project.ProjectName) + "',N'" + 
                EscapeSql(project.ProjectDesc) + "',0) ;\r\n ";

			//保存步骤
			foreach(WGAssignStep step in project)
			{
				// Steps marked deleted are not inserted. Because a modify deletes everything
				// first, such steps disappear from the saved scheme.
				if(step.Operate == OperateType.Del)continue;

				// cprojectname receives AssignProject.Value, which is the scheme key read by
				// GetWGAssignProject. This link is what loading and deleting rely on.
				this._strSaveSql += " insert into wa_prassignstep(ckey,cprojectname,cstepdesc,citemname,citemtype,cmembertype,ccalctype,iorder) ";
				this._strSaveSql +=	" values(N'"+ 
					step.AssignStepCode + "',N'" + 
					step.AssignProject.Value +"',N'"+
					EscapeSql(step.AssignStepDesc) + "','" +
                    step.cItemName.Value + "','" + 
					step.ItemType.Value + "',N'" + 
					step.MemberType + "','" + 
					step.CalcType.Value + "'," +
					step.Order + ") ;\r\n ";

				// CalcType 99 steps carry a user-built query. Their values are pushed into the
				// query fields, the XML filter is stored to obtain a new id, and the formula row
				// keeps the full settings. All other calc types get a formula row with zeroed
				// settings and ixmlid -1.
				if(step.CalcType.Value == "99")
				{
                    //保存插入的语句
                    Formula f = step.Formula;

					// On failure the method returns at once. Statements already appended for
					// earlier rows stay in _strSaveSql.
					Result ret = _daHRQuery.SetQueryValueToField(ref f);
					if(!ret.Success)return ret;

					int xmlID;
					// The step's query item is cast to clsNormalQuery to get its XML. Any other
					// query type throws InvalidCastException here.
					ret = _daHRQuery.InsertXmlFilter(
                        ((clsNormalQuery)step.Formula.QueryItem).vXml,
                        out xmlID);
					if(!ret.Success)return ret;

                    // The new id is written back to the step so the formula row below references
                    // it. A later delete of the scheme passes this id to DelXmlFilter.
                    step.Formula.XmlID = xmlID;

					// csql and csqlgroup are stored empty. The runnable SQL is built at
					// calculation time by GetCalcObj.
					this._strSaveSql += " insert into wa_prqueryresult(cqueryclass,ckey,csql,csqlgroup,icalculateorder,ijoinmethod,brepeat,istatway,ncontent,ixmlid) ";
					this._strSaveSql +=	" values('"+ 
                        step.Formula.QueryClass + "','" + 
						step.AssignStepCode +"','','',"+
						step.Formula.CalculateOrder + "," +
						step.Formula.JoinMethod +"," ;

					// Repeat is stored as 1 or 0 to match the bit column.
					if(step.Formula.Repeat)
						this._strSaveSql += "1,";
					else
						this._strSaveSql += "0,";

					// Content quotes are doubled by hand, matching what EscapeSql does for the
					// other text fields.
					this._strSaveSql += " " + 
						step.Formula.StatWay + ",'" +
						step.Formula.Content.Replace("'","''") + "'," 
						+ step.Formula.XmlID + ") ;\r\n ";
				}
				else 
				{
					// Non-99 steps only need the query class, step key and calculation order. Join
					// method, repeat and stat way are stored as 0, content as empty, and the XML
					// id as -1.
					this._strSaveSql += " insert into wa_prqueryresult(cqueryclass,ckey,csql,csqlgroup,icalculateorder,ijoinmethod,brepeat,istatway,ncontent,ixmlid) ";
					this._strSaveSql +=	" values('"+ 
                        step.Formula.QueryClass + "','" + 
						step.AssignStepCode +"','','',"+
						step.Formula.CalculateOrder + "," +
						"0,0,0" + ",'',-1)";
				}
			}

			// Executes every statement appended so far, including the scheme row and all step and
			// formula rows.
			return SaveExecute(false);
		}

		/// <summary>
		/// 保存删除的工资方案
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		private Result SaveDelData(WGAssignProject project)
		{
			//删除计算公式相关表中的信息
			this._strSaveSql += 
				" delete wa_prqueryresult where ckey in" +
				"(select cast(ckey as nvarchar(36)) from wa_prassignstep where cprojectname = '" +
				project.ProjectCode + "')";

			//删除步骤
			this._strSaveSql += 
				" delete wa_prassignstep where cprojectname = '" +
				project.ProjectCode + "'";

			//删除方案
			this._strSaveSql += this.GetDelSql(
				_PRTableCode, 
				this._keyCode, 
				project.ProjectCode);

			//删除可能存在的XMLDF列表
			foreach(WGAssignStep step in project)
			{
				// Runs for every step in the object, including those marked deleted, because the
				// loop does not filter on Operate. Steps without a filter pass 0 or -1 from
				// loading.
				Result ret = _daHRQuery.DelXmlFilter(step.Formula.XmlID);
			}

			// The statements appended above run in dependency order: formula rows selected through
			// the scheme's step keys, then the step rows, then the scheme row through GetDelSql.
			return SaveExecute(false);
		}

		/// <summary>
		/// 保存更改的工资方案：采用先删除后增加的方式实现
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		private Result SaveModifyData(WGAssignProject project)
		{
			// A modify deletes the whole scheme and re-adds it. Step keys are reused as they are,
			// so the new formula rows take the same ckey values.
			Result ret = SaveDelData(project);
			if(ret.Success)
				ret = SaveAddData(project);
			return ret;
		}

        /// <summary>
        /// 取得计算方式列表
        /// </summary>
        /// <returns></returns>
        public PRTableData GetCalcType()
        {
            string strSql = "";
            PRTableData ret = new PRTableData();
            // Calculation types come from code table hr_ct375, ordered by code. The codes compared
            // in GetCalcObj (99 and 1 to 4) are values from this table.
            strSql = "select cCodeid,vdescription from hr_ct375";
            strSql += " order by cCodeid";
            try
            {
                PRRowData row;
                Recordset rs = MngDataAccess.ExecuteReader(strSql);
                // An empty table returns an empty PRTableData.
                if (!rs.EOF)
                {
                    rs.MoveFirst();
                    while (!rs.EOF && !rs.BOF)
                    {
                        row = new PRRowData();
                        // Each row is keyed by its code, so callers can look a calc type up
                        // directly.
                        row.Key = rs.Fields["cCodeid"].Value.ToString();
                        row.Add("ccodeid", rs.Fields["cCodeid"].Value.ToString());
                        row.Add("vdescription", rs.Fields["vdescription"].Value.ToString());
                        ret.Add(row);
                        rs.MoveNext();
                    }
                }
                rs.Close();
                return ret;
            }
            catch (Exception er)
            {
                throw er;
            }
        }

		#endregion
		#region 验证从屏幕输入的步骤==================
        /// <summary>
        /// 检查计算方式为设置时的查询结果数据类型与工资项数据类型是否一致
        /// 临时实现
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        public Result CheckQueryDataType(WGAssignStep step)
        {
            // Compares the type of a step's query result with the type of the item the result will
            // be written to.
            Result ret = new Result();
            // The step's item is looked up in the item snapshot loaded at construction or by
            // RefreshWGItem.
            WGItem WgItem = (WGItem)_wgItems[step.cItemName.Value];

            ret.Success = true;

            // The query class and query values are pushed into _daHRQuery, and then the combined
            // SQL parts are built. Their iDataType gives the result type that the checks below
            // use.
            Formula formula = step.Formula;

            //设置查询类型
            _daHRQuery.SetQueryClass = formula.QueryClass;
            //设置查询条件供字典数据查询
            _daHRQuery.SetQueryValueToField(ref formula);	
			
            //取得组合查询条件
            formula.SqlPart= _daHRQuery.GetQueryItem(ref formula);

            //200306 数值型及文本型在长度检查之前需要检查数据类型的匹配
            //		 需要数值型的工资项，必须指定返回值为数值型或逻辑型的查询结果

            #region 数据类型检查
            if(((WgItem.DataType == RptDataType.s_number) 
                ||(WgItem.DataType == RptDataType.s_logical))
                &&(formula.Content != ""))
            {
                // Numeric and logical items with non-empty content accept only numeric results,
                // plus logical results for numeric items. A formula with empty content skips every
                // check and passes.
                switch(((clsSqlPart)formula.SqlPart).iDataType)
                {
                    //需要数值型的工资项，则直接过
                    case eumRptDataType.s_number:
                        // A numeric result suits both numeric and logical items.
                        ret.Success = true;
                        break;
                        //需要数值型的工资项，公式返回值如果却是逻辑型，则可以尝试转换
                    case eumRptDataType.s_logical:
                        //只有数值型需要此类判断
                        if (WgItem.DataType == RptDataType.s_number)
                        {
                            // A logical result passes only for a numeric item. A logical item
                            // receiving a logical result falls into the else branch and gets
                            // message 00045.
                            ret.Success = true;
                        }
                        else
                        {
                            ret.Success = false;
                            ret.ErrMsg = WgItem.Name + MngMultiLan.LoadID("U8.HR.WA.DAL.dapritem.00045");
                        }
                        break;
                    // Any other result type fails. The message is 00044 for a numeric item and
                    // 00045 for a logical item.
                    default:
                        ret.Success = false;
                        if (WgItem.DataType == RptDataType.s_number)
                        {
                            ret.ErrMsg = WgItem.Name + MngMultiLan.LoadID("U8.HR.WA.DAL.dapritem.00044");
                        }
                        else
                        {
                            ret.ErrMsg = WgItem.Name + MngMultiLan.LoadID("U8.HR.WA.DAL.dapritem.00045");
                        }
                        break;
                }
            }
            else if(((WgItem.DataType == RptDataType.s_text)
                ||(WgItem.DataType == RptDataType.s_choice))
                &&(formula.Content != ""))
            {
                // Text and choice items reject date, time, GUID, binary and image results. Every
                // other result type passes.
                switch(((clsSqlPart)formula.SqlPart).iDataType)
                {
                    case eumRptDataType.s_datetime:
                    case eumRptDataType.s_guid:
                    case eumRptDataType.s_date:
                    case eumRptDataType.s_time:
                    case eumRptDataType.s_binary:
                    case eumRptDataType.s_image:
                        ret.Success = false;
                        // Message 00046 is used for text items and 00047 for choice items.
                        if (WgItem.DataType == RptDataType.s_text)
                        {
                            ret.ErrMsg = WgItem.Name + MngMultiLan.LoadID("U8.HR.WA.DAL.dapritem.00046");
                        }
                        else
                        {
                            ret.ErrMsg = WgItem.Name + MngMultiLan.LoadID("U8.HR.WA.DAL.dapritem.00047");
                        }
                        break ;
                    default:
                        // Numeric, logical and text results are all accepted for text and choice
                        // items.
                        ret.Success = true;
                        break;
                }
            }
            else
            {
                // Item types outside these groups, and formulas with empty content, are not
                // checked.
                ret.Success = true;
            }
            #endregion
            //只有类型正确时，检查长度
            if(!ret.Success)
            {
                //还原查询SQL语句
                //这里将查询语句先清空
                formula.SqlPart = null;
                // On a type mismatch, the formula's SQL parts are cleared and its query item is
                // replaced by a fresh empty query, so the rejected query is not kept.
                formula.QueryItem
                    = _daHRQuery.GetNewClsNormalQuery();
                // Returns the failure with its message.
                return ret;
            }

            // Returns the successful result.
            return ret;
        }
		#endregion
		#region 步骤是否被使用==================

        /// <summary>
        /// 判断方案是否被工作组使用
        /// </summary>
        /// <returns></returns>
		public bool CheckProjectIsBeUsed(WGAssignProject rd)
		{
            // A scheme counts as used when any work group names its key in cAssignProject.
            string projectCode = rd.ProjectCode;
        
            //判断方案是否被工作组使用
			string strSql=
                "select 1 from wa_prworkgroup where cAssignProject = '" + 
                projectCode + "'";

			// The value is treated as a row count. Any positive value means at least one work
			// group refers to the scheme.
			long lRslt=MngDataAccess.ExecuteReadRow(strSql);
			if(lRslt>0)
				return true;
			else
                return false;
		}
		#endregion
		#region 工资方案名称是否被占用==================
		/// <summary>
		/// Checks whether another scheme already uses this name.
		/// </summary>
		public bool CheckProjectNameIsExist(WGAssignProject rd)
		{
			
			// Rows with the scheme's own key are excluded, so saving a scheme under its unchanged
			// name is not reported as a clash.
			string strSql=
				"select 0 from wa_prassignproject where ckey <> '" + 
                rd.ProjectCode + "' and cprojectname = N'" + EscapeSql(rd.ProjectName) + "'";
			// Any positive count means another scheme already holds the name.
			long lRslt = MngDataAccess.ExecuteReadRow(strSql);
			if(lRslt>0)
				return true;
			else
				return false;
        }
		#endregion
		#region 查询中间过程==================

        /// <summary>
        /// Passes a new, empty query object through from the shared query helper.
        /// </summary>
        public clsNormalQuery GetNewClsNormalQuery()
        {
            return _daHRQuery.GetNewClsNormalQuery();
        }
		#endregion
        //取数作业
        //区分工作组取数需要重新定义，此时在工作组取数时根据方案确定取数计算方式

        #region 工作组取数
        /// <summary>
        /// 根据方案目前支持三种取数的方式：1、过程计算；2、计算存储过程；3、单步计算C#代码（不支持定制）
        /// </summary>
        /// <param name="project"></param>
        /// <param name="sqlWherePsn"></param>
        /// <param name="sqlWhereWG"></param>
        /// <param name="assignType"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="cPRItem"></param>
        /// <returns></returns>
        public Result Assign(PRRowData project, 
            string sqlWherePsn,string sqlWhereWG, 
            int assignType,string beginDate, string endDate, string cPRItem)
		{
			// With an iAssignMode outside 0 to 2, this default Result is what the caller receives.
			Result ret = new Result();

            // The mode is read from the database on each call, not from the passed row.
            switch (GetWGAssignMode(project))
            {
                // Mode 0 builds the calculation SQL for each step from the scheme itself.
                case 0:
                    ret = AssignByProject(project, sqlWherePsn, sqlWhereWG, assignType, beginDate, endDate, cPRItem);
                    break;
                // AssignByProcdure returns null, so mode 1 hands null to the caller.
                case 1:
                    ret = AssignByProcdure(project, sqlWherePsn, sqlWhereWG, assignType, beginDate, endDate, cPRItem);
                    break;
                // AssignByUserDevelop returns null, so mode 2 also hands null to the caller.
                case 2:
                    ret = AssignByUserDevelop(project, sqlWherePsn, sqlWhereWG, assignType, beginDate, endDate, cPRItem);
                    break;
            }
			return ret;
		}

        private int GetWGAssignMode(PRRowData project)
        {
            // The scheme is found by project.Key. isnull turns a missing mode into 0, which
            // selects AssignByProject.
            string strSql = "select isnull(iAssignMode,0) from wa_prassignproject where ckey ='" + project.Key + "' ";
            return Convert.ToInt16(MngDataAccess.ExecuteScalarByDotNetAdo(strSql));
        }

        /// <summary>
        /// 以方案计算方式取数
        /// </summary>
        /// <param name="project"></param>
        /// <param name="sqlWherePsn"></param>
        /// <param name="sqlWhereWG"></param>
        /// <param name="assignType"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="cPRItem"></param>
        /// <returns></returns>
        public Result AssignByProject(PRRowData project,
            string sqlWherePsn, string sqlWhereWG,
            int assignType, string beginDate, string endDate, string cPRItem)
        {
            // The scheme and its steps are loaded again, so the calculation uses the saved
            // definition.
            Result ret = new Result();

            // 取出选人类型
			WGAssignProject wgs = this.GetWGAssignProject(project);
              
            //Hashtable用来保存已经计算过的指标名
            Hashtable htCalced = new Hashtable();

            // 建立一个steps对象，该对象用于以不同的计算步骤来保存计算依赖的工资项
            CalcOrder.Steps Steps = new CalcOrder.Steps();

            //保存计算公式对象
            PRCalculateCache calCache;

            //用临时查询对象保存当前步骤
            WGAssignStep TempWgsStep;

            //把所涉及的工资项定位在不同的步骤之中，用以解决依赖关系
            foreach (PRRowData step in wgs)
            {
                // Each step is registered as a CalcOrder step before anything runs, so ordering
                // can take every step's target column and SQL into account.
                TempWgsStep = (WGAssignStep)step;

                // Carries the step key, the target column, the display name and the generated SQL
                // into the CalcOrder step list.
                CalcOrder.Step WorkStep = new CalcOrder.Step();
                
                //取得计算公式
                calCache = this.GetCalcObj(TempWgsStep);

                //判断计算公式是否为空
                if(calCache == null)
                {
                    // If any step lacks usable SQL, the whole fetch stops before any calculation
                    // runs, and the error names that item.
                    ret = new Result();
                    ret.Success =false;
                    ret.ErrMsg =
                        string.Format(MngMultiLan.LoadID("U8.HR.WA.DAL.daprdetail.00026"),TempWgsStep.cItemName.Display)
                         +MngMultiLan.LoadID("U8.WA.GZSQL.jk_mdl.00826");
                    return ret;
                }

                // The step code becomes the key. The execution loop uses it to look the step up in
                // wgs again.
                WorkStep.Key = TempWgsStep.AssignStepCode;
			
                //指标是工作组附加信息？还是工作组对应的工资项
                //设置当前盘点工资项所在的表
                if (TempWgsStep.ItemType.Value == "6" )
                {
                    // The target is written as table.column in lower case. For example, item F_1
                    // of type 6 becomes wa_prassignresult.f_1, and the same item of any other type
                    // becomes wa_prassignprocess.f_1.
                    WorkStep.Item =
                            "wa_prassignresult." + TempWgsStep.cItemName.Value.ToLower();
                }
                else
                {
                    WorkStep.Item =
					    "wa_prassignprocess." + TempWgsStep.cItemName.Value.ToLower();
                }

                //设置盘点的工资流程
                WorkStep.Display = TempWgsStep.cItemName.Display;
                // The generated SQL goes to CalcOrder alongside the target column.
                WorkStep.Formula = calCache.StrSql;
                
                //加入步骤
                Steps.Add(WorkStep);
            }

            //按顺序开始计算
            try
            {
                // GetCalcOrder rearranges Steps through ref, given cPRItem. The steps then run in
                // that new order, not in iOrder.
                CalcOrder.CalcOrder calOrder = new CalcOrder.CalcOrder();
                ret = calOrder.GetCalcOrder(
                    ref Steps,
                    cPRItem);

                // Nothing is calculated when ordering fails.
                if (ret.Success)
                {
                    //执行计算
                    foreach (CalcOrder.Step sta in Steps)
                    {
                        // Each ordered step is mapped back to its full WGAssignStep by its key.
                        TempWgsStep = (WGAssignStep)wgs[sta.Key];

                        //计算
                        ret = Calculate(TempWgsStep,
                            sqlWherePsn, sqlWhereWG, 
                            assignType,
                            beginDate, endDate);
                        // The first failing step stops the run. Updates made by earlier steps
                        // remain in the database.
                        if (!ret.Success)
                            return ret;
                    }
                }
            }
            catch (Exception er)
            {
                // Exceptions from ordering or calculation are returned as a failed Result rather
                // than rethrown.
                ret.ExceptionMsg = er.Message;
                ret.Success = false;
            }
            return ret;
        }

        /// <summary>
        /// 取出计算Sql
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
		private PRCalculateCache GetCalcObj(WGAssignStep step)
		{   
			// Returns the step's cached calculation object, building and caching it when the cache
			// has none.
			PRCalculateCache obj;
			
			string strSql = "";
			string strQueryClass = "";
            
            //工作组附加信息和工作组标准工资项的参照表不同
            //工作组附加信息参照wa_prassignresult
			string strTableName = "";
			string strCkeyName = "";
            string strExtended = "";

            // This class and table choice must match Calculate, which reads the cache with the
            // same query class and step code.
            if (step.ItemType.Value == "6")
            {
                strQueryClass = QueryClass.WorkGroupAssignResult;
                strTableName = "wa_prassignresult";
                strCkeyName = "ckey";
            }
            else
            {
                strQueryClass = QueryClass.WorkGroupAssignProcess;
                strTableName = "wa_prassignprocess";
                strCkeyName = "ckey";
            }

			//读计算公式的缓存，并比较
			_daHRQuery.GetCalSqlCache(
                strQueryClass, 
                step.AssignStepCode, 
                out obj);

            // The cache is read first. A cached object is returned as it is, without rebuilding.
            try
            {
                //缓存中没有计算公式时重新生成
                if (obj == null)
                {
                    // For CalcType 99, the query item is rebuilt into SQL parts and assigned back
                    // to the step.
                    if (step.CalcType.Value == "99")
                    {
                        Formula f = step.Formula;
                        _daHRQuery.GetQueryItem(ref f);
                        step.Formula = f;

                        // When the query yields no select expression, null is returned, and
                        // AssignByProject reports the step as having no formula.
                        if (step.Formula.SqlPart != null &&
                            ((clsSqlPart)step.Formula.SqlPart).strSelect.Length > 0)
                        {
                            // Builds "select table.ckey,<expr> as vCalculate into
                            // WA_PRCalculateTmp from <from>". For example, a type 6 step with
                            // select a+b and from wa_prassignresult gives "select
                            // wa_prassignresult.ckey,a+b as vCalculate into WA_PRCalculateTmp from
                            // wa_prassignresult". Calculate later replaces the table name
                            // WA_PRCalculateTmp.
                            strSql =
                                "select " +
                                strTableName + "." + strCkeyName + "," +
                                ((clsSqlPart)step.Formula.SqlPart).strSelect +
                                " as vCalculate into WA_PRCalculateTmp from " +
                                ((clsSqlPart)step.Formula.SqlPart).strFrom;

                            //计算表中存在人员编码和流水号
                            //目前可以用查询生成相应的sql的方法只有两种：过滤和组合查询
                            //按目前查询的实现，当含有组合查询时，最终实现的SQL中一定含有
                            //查询表：当含有过滤时，最终的SQL中也一定包含过滤数据的表
                            //目前过滤数据最多只能与一个表相关联，并且还要求必须与用户
                            //所要计算的属性的最高层次一致

                            //这里已经把相关的过滤表已经添加进SQL中。取得查询语句。

                            //增加人员组参与者
                            if (step.ItemType.Value == "6"
                                && step.MemberType != string.Empty)
                            {
                                // Type 6 steps with a member type join the work-group members on
                                // group name and person code, so the result can be restricted by
                                // the member's cEmpType.
                                strSql += " left join WA_PRWorkGroupMember as prmember on " +
                                    strTableName + ".cwgname = prmember.cwgname and " +
                                    strTableName + ".cpsn_num = prmember.cpsn_num ";
                                // A member type such as "A;B" becomes " and prmember.cEmpType
                                // in(N'A',N'B') ".
                                if (step.MemberType != string.Empty)
                                    strExtended = " and prmember.cEmpType in(N'" +
                                        step.MemberType.Replace(";", "',N'") + "') " + " ";
                            }
                            else
                            {
                                // Other steps join the member table only when their lower-cased
                                // from clause mentions wa_prassignresult, because the join refers
                                // to that table's columns.
                                Match match = System.Text.RegularExpressions.Regex.Match(
                                    ((clsSqlPart)step.Formula.SqlPart).strFrom.ToLower(), "wa_prassignresult");
                                if (match.Length > 0)
                                {
                                    strSql += " left join WA_PRWorkGroupMember as prmember on "
                                        + "wa_prassignresult.cwgname = prmember.cwgname and wa_prassignresult.cpsn_num = prmember.cpsn_num ";
                                    if (step.MemberType != string.Empty)
                                        strExtended = " and prmember.cEmpType in(N'" +
                                            step.MemberType.Replace(";", "',N'") + "') " + " ";
                                }
                                else
                                {
                                    // Without the result table, no member filter applies and a
                                    // neutral condition is used.
                                    strExtended = " and 1=1 ";
                                }

                            }

                            // The always-true condition lets every later filter, both here and in
                            // Calculate, start with " and".
                            strSql += " where 0 = 0 ";
                            strSql += strExtended;

							//增加过滤条件(是否该增加？)
							if(((clsSqlPart)step.Formula.SqlPart).strWhere.Length > 0)
							{
                                // The query's own filter is appended after the member filter.
                                strSql += " and " + ((clsSqlPart)step.Formula.SqlPart).strWhere;
							}

                            // A new cache entry is created for this step.
                            obj = new PRCalculateCache();

                            //保存查询语句
                            obj.QueryClass = strQueryClass;
                            // The cache entry takes the step key, while the cache lookups above
                            // use the query class and step code.
                            obj.KeyCode = step.Key;
                            // StrSql is captured here, before any group by is added. The cached
                            // SQL therefore has no grouping, and Calculate appends StrGroup only
                            // after its own filters.
                            obj.StrSql = strSql;

                            //20040930 加入统计是否只与更低一层级的工资项相关
                            //如果仅与小于当前计算工资项层的工资项相关，如果含有sum/count/max/min,或该层级的工资项，则仍需分组
                            //如果计算中含有本层的工资项，则需要分组
                            if (((clsSqlPart)step.Formula.SqlPart).iStatWay == 0
                                && System.Text.RegularExpressions.Regex.Match(((clsSqlPart)step.Formula.SqlPart).strSelect.ToLower(), @"sum[\(]").Length == 0
                                && System.Text.RegularExpressions.Regex.Match(((clsSqlPart)step.Formula.SqlPart).strSelect.ToLower(), @"avg[\(]").Length == 0
                                && System.Text.RegularExpressions.Regex.Match(((clsSqlPart)step.Formula.SqlPart).strSelect.ToLower(), @"count[\(]").Length == 0
                                && System.Text.RegularExpressions.Regex.Match(((clsSqlPart)step.Formula.SqlPart).strSelect.ToLower(), @"max[\(]").Length == 0
                                && System.Text.RegularExpressions.Regex.Match(((clsSqlPart)step.Formula.SqlPart).strSelect.ToLower(), @"min[\(]").Length == 0)
                            {
                                // No grouping is needed when StatWay is 0 and the select list
                                // contains no sum(, avg(, count(, max( or min(. For example, "a+b"
                                // stays ungrouped, while "sum(x)" is grouped by ckey.
                                obj.StrGroup = "";
                            }
                            else
                            {
                                //增加返回记录的人员编码和流水号
                                strSql += " group by " + strTableName + "." + strCkeyName + " ";

                                // Grouping is by the target row key, so each target row gets one
                                // vCalculate value.
                                obj.StrGroup = " group by " + strTableName + "." + strCkeyName + " ";
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else if (step.CalcType.Value == "1")
                    {
                        //工作量
                        strSql = "select " + strTableName + "." + strCkeyName + ",sum(wa_prworknum.iworknum) as vCalculate into WA_PRCalculateTmp ";
                        // CalcType 1 sums wa_prworknum.iworknum per target key. The inner join
                        // keeps only people listed in wa_prworkgroupmember. Calculate later
                        // filters on wa_prworknum.cday.
                        strSql += " from wa_prassignresult "
                            + " left join wa_prassignprocess on wa_prassignresult.cassignkey = wa_prassignprocess.ckey "
                            + " left join wa_prworknum on wa_prworknum.cwgname = wa_prassignresult.cwgname and wa_prassignresult.cpsn_num = wa_prworknum.cpsn_num "
                            + " inner join wa_prworkgroupmember on wa_prassignresult.cwgname = wa_prworkgroupmember.cwgname and wa_prassignresult.cpsn_num = wa_prworkgroupmember.cpsn_num ";
                        // The neutral where lets the member filter and Calculate's filters start
                        // with " and".
                        strSql += " where 1=1 ";

                        // A ';'-separated member type becomes an IN list on cEmpType. An empty
                        // member type adds no filter.
                        if (step.MemberType != string.Empty)
                            strExtended = " and wa_prworkgroupmember.cEmpType in(N'" +
                                step.MemberType.Replace(";", "',N'") + "') " + " ";

                        // A new cache entry is created for this calc type.
                        obj = new PRCalculateCache();

                        //保存查询语句
                        obj.QueryClass = strQueryClass;
                        obj.KeyCode = step.Key;
                        // The member filter is part of the cached SQL, while the grouping is kept
                        // apart in StrGroup.
                        obj.StrSql = strSql + strExtended;
                        // Always grouped, because the select uses sum.
                        obj.StrGroup = " group by " + strTableName + "." + strCkeyName + " ";
                    }
                    else if (step.CalcType.Value == "2")
                    {
                        //人数
                        strSql = "select " + strTableName + "." + strCkeyName + ",count(distinct wa_prassignresult.cpsn_num) as vCalculate into WA_PRCalculateTmp ";
                        // CalcType 2 counts distinct person codes per target key.
                        strSql += " from wa_prassignresult "
                            + " left join wa_prassignprocess on wa_prassignresult.cassignkey = wa_prassignprocess.ckey "
                            + " inner join wa_prworkgroupmember on wa_prassignresult.cwgname = wa_prworkgroupmember.cwgname and wa_prassignresult.cpsn_num = wa_prworkgroupmember.cpsn_num ";

                        // The neutral where lets the member filter and Calculate's filters start
                        // with " and".
                        strSql += " where 1=1 ";

                        // The member type filter is built the same way as for CalcType 1.
                        if (step.MemberType != string.Empty)
                            strExtended = " and wa_prworkgroupmember.cEmpType in(N'" +
                                step.MemberType.Replace(";", "',N'") + "') " + " ";

                        // A new cache entry is created for this calc type.
                        obj = new PRCalculateCache();

                        //保存查询语句
                        obj.QueryClass = strQueryClass;
                        obj.KeyCode = step.Key;
                        // The member filter is stored with the SQL.
                        obj.StrSql = strSql + strExtended;
                        // Grouped by ckey, because the select uses count.
                        obj.StrGroup = " group by " + strTableName + "." + strCkeyName + " ";
                    }
                    else if (step.CalcType.Value == "3")
                    {
                        //人力资源
                        strSql = "select " + strTableName + "." + strCkeyName + ",sum(WA_PRWorkGroupMember.nModulus) as vCalculate into WA_PRCalculateTmp ";
                        // CalcType 3 sums the members' nModulus per target key.
                        strSql += " from wa_prassignresult "
                            + " left join wa_prassignprocess on wa_prassignresult.cassignkey = wa_prassignprocess.ckey "
                            + " inner join wa_prworkgroupmember on wa_prassignresult.cwgname = wa_prworkgroupmember.cwgname and wa_prassignresult.cpsn_num = wa_prworkgroupmember.cpsn_num ";

                        // The neutral where lets the member filter and Calculate's filters start
                        // with " and".
                        strSql += " where 1=1 ";

                        // The member type filter is built the same way as for CalcType 1.
                        if (step.MemberType != string.Empty)
                            strExtended = " and wa_prworkgroupmember.cEmpType in(N'" +
                                step.MemberType.Replace(";", "',N'") + "') " + " ";

                        // A new cache entry is created for this calc type.
                        obj = new PRCalculateCache();

                        //保存查询语句
                        obj.QueryClass = strQueryClass;
                        obj.KeyCode = step.Key;
                        // The member filter is stored with the SQL.
                        obj.StrSql = strSql + strExtended;
                        // Grouped by ckey, because the select uses sum.
                        obj.StrGroup = " group by " + strTableName + "." + strCkeyName + " ";
                    }
                    else if (step.CalcType.Value == "4")
                    {
                        //评分
                        strSql = "select " + strTableName + "." + strCkeyName + ",sum(WA_PRScore.iscore) as vCalculate into WA_PRCalculateTmp ";
                        // CalcType 4 sums WA_PRScore.iscore per target key. Calculate later
                        // filters on WA_PRScore.cday.
                        strSql += " from wa_prassignresult "
                            + " left join wa_prassignprocess on wa_prassignresult.cassignkey = wa_prassignprocess.ckey "
                            + " inner join wa_prworkgroupmember on wa_prassignresult.cwgname = wa_prworkgroupmember.cwgname and wa_prassignresult.cpsn_num = wa_prworkgroupmember.cpsn_num "
                            + " left join WA_PRScore on WA_PRScore.cwgname = wa_prassignresult.cwgname and WA_PRScore.cpsn_num = wa_prassignresult.cpsn_num ";
                        // The neutral where lets the member filter and Calculate's filters start
                        // with " and".
                        strSql += " where 1=1 ";

                        // The member type filter is built the same way as for CalcType 1.
                        if (step.MemberType != string.Empty)
                            strExtended = " and wa_prworkgroupmember.cEmpType in(N'" +
                                step.MemberType.Replace(";", "',N'") + "') " + " ";

                        // A new cache entry is created for this calc type.
                        obj = new PRCalculateCache();

                        //保存查询语句
                        obj.QueryClass = strQueryClass;
                        obj.KeyCode = step.Key;
                        // The member filter is stored with the SQL.
                        obj.StrSql = strSql + strExtended;
                        // Grouped by ckey, because the select uses sum.
                        obj.StrGroup = " group by " + strTableName + "." + strCkeyName + " ";
                    }

                    //保存到缓存中去
                    _daHRQuery.SaveCalSqlCache(obj);
                }
            }
            catch (Exception er)
            {
                Result ret = new Result();
                ret.ExceptionMsg = er.Message;
                ret.ErrMsg =
                    MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprdetail.00026", new string[] { step.cItemName.Display })
                     + MngMultiLan.LoadID("U8.WA.GZSQL.jk_mdl.00826");
            }
            // For a CalcType other than 99 and 1 to 4, obj is still null here. That null is passed
            // to SaveCalSqlCache and returned, and AssignByProject then stops with its error.
            return obj;
		}

        /// <summary>
        /// 执行从查询中心取得的Sql语句
        /// </summary>
        /// <param name="step"></param>
        /// <param name="sqlWherePsn"></param>
        /// <param name="sqlWhereWG"></param>
        /// <param name="assignType"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public Result Calculate(WGAssignStep step,
            string sqlWherePsn, string sqlWhereWG, 
            int assignType,string beginDate, string endDate)
		{
			// Reads the cached SQL for the step, adds the run's filters and date conditions, and
			// writes the computed values into the target column.
			PRCalculateCache calObj;
			string strSql = "";
			string strQueryClass = "";

			string strTableName = "";
			string strCkeyName = "";
            string tmpTableName="";

			Result ret = new Result();
			// Produces the SQL that adjusts vCalculate in the temporary table to the item's
			// precision.
			CalcOrder.CalcPrecision precision=new CalcOrder.CalcPrecision();
			ret.Success = true;

            // The base name is passed to GetTmpTableName, which replaces it by ref. Every
            // occurrence of WA_PRCalculateTmp in the cached SQL is later replaced with this name.
            tmpTableName = "WA_PRCalculateTmp";
            GetTmpTableName(ref tmpTableName, 10);

            // The item definition supplies the Precision used before the update.
            WGItem WgItem = (WGItem)_wgItems[step.cItemName.Value];

            // This must choose the same query class as GetCalcObj, otherwise the cache read below
            // finds a different entry.
            if (step.ItemType.Value == "6")
            {
                strQueryClass = QueryClass.WorkGroupAssignResult;
                strTableName = "wa_prassignresult";
                strCkeyName = "ckey";
            }
            else
            {
                strQueryClass = QueryClass.WorkGroupAssignProcess;
                strTableName = "wa_prassignprocess";
                strCkeyName = "ckey";
            }

			// Reads the entry that GetCalcObj cached for this step during AssignByProject.
			_daHRQuery.GetCalSqlCache(strQueryClass,step.AssignStepCode,out calObj);

			//这里是判断计算语句是否为空
			if(calObj.StrSql != "")
			{
				// An empty cached SQL, which is left behind by an earlier failure, skips this
				// block, and the empty text is what gets executed below.
				strSql = calObj.StrSql;
                
                //工作组附加信息时已经包含where条件
                if (step.ItemType.Value == "6" )
                {
                    //增加人员过滤
                    if (sqlWherePsn.Length > 0)
                    {
                        // Type 6 targets are person-level rows, so the person filter applies to
                        // them.
                        strSql = strSql + " and " + sqlWherePsn;
                    }
                }
                else
                {
                    //增加工作组过滤
                    if (sqlWhereWG.Length > 0)
                    {
                        // Other targets are process rows, so the work-group filter applies to them
                        // instead.
                        strSql = strSql + " and " + sqlWhereWG;
                    }
                }

                //增加方案计算参数,包括多日工作量、多日平均分数等的起始计划日期的过滤
                if (step.CalcType.Value == "1")
                {
                    // Daily fetch (assignType 0) matches the result row's cprdate to the workload
                    // day. Any other value takes the monthly branch, which keeps members whose
                    // membership period overlaps the date range.
                    if (assignType == 0)//日取数
                        strSql = strSql + " and wa_prassignresult.cprdate = wa_prworknum.cday ";
                    else//月取数
                    {
                        //参与履历起始日必须小于月取数截至日
                        //参与履历截至日必须大于月取数起始日
                        //若参与履历截至日未指定，则认为其为2099-12-31
                        strSql = strSql
                            + " and WA_PRWorkGroupMember.cEnterDate <='" + endDate
                            + "' and case when isnull(WA_PRWorkGroupMember.cLeaveDate,'') = '' then '2099-12-31' else WA_PRWorkGroupMember.cLeaveDate end >='" + beginDate + "' ";
                    }

                    // In both modes, only workload days from beginDate to endDate inclusive are
                    // counted.
                    strSql = strSql + " and wa_prworknum.cday >='" + beginDate + "' and wa_prworknum.cday <='" + endDate + "' ";
                }
                else if (step.CalcType.Value == "4")
                {
                    // Scores are filtered the same way as workload, using WA_PRScore.cday.
                    if (assignType == 0)//日取数
                        strSql = strSql + " and wa_prassignresult.cprdate = WA_PRScore.cday ";
                    else//月取数
                    {
                        //参与履历起始日必须小于月取数截至日
                        //参与履历截至日必须大于月取数起始日
                        //若参与履历截至日未指定，则认为其为2099-12-31
                        strSql = strSql
                            + " and WA_PRWorkGroupMember.cEnterDate <='" + endDate
                            + "' and case when isnull(WA_PRWorkGroupMember.cLeaveDate,'') = '' then '2099-12-31' else WA_PRWorkGroupMember.cLeaveDate end >='" + beginDate + "' ";
                    }

                    // In both modes, only score days from beginDate to endDate inclusive are
                    // counted.
                    strSql = strSql + " and WA_PRScore.cday >='" + beginDate + "' and WA_PRScore.cday <='" + endDate + "' ";
                }

				//拼接group句子
				strSql += calObj.StrGroup;
			}

            // The group by has now been appended last, after every where condition.
            try
            {
                // A temporary table left over from an earlier run would make SELECT INTO fail, so
                // it is dropped first if it exists.
                string dropSql =
                    "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tmpTableName + "]') "
                    + "and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableName + "]";
                MngDataAccess.ExecuteByDotNetAdo(dropSql);

                // Creates the temporary table of ckey and vCalculate under this run's table name.
                // The precision statement that follows then adjusts vCalculate to the item's
                // Precision.
                MngDataAccess.ExecuteByDotNetAdo(strSql.Replace("WA_PRCalculateTmp", tmpTableName));

                //新修改的语句
                MngDataAccess.ExecuteByDotNetAdo(precision.GetCalcPrecisionSql(
                    Convert.ToInt16(WgItem.Precision),
                    tmpTableName, "vCalculate"));

                //已经计算了结果
                strSql = "update " + strTableName +
                    " set " + step.cItemName.Value + " = " +
                    tmpTableName + ".vCalculate from " + tmpTableName + " where " +
                    tmpTableName + "." + strCkeyName + " = " + strTableName + "." + strCkeyName;
                // Only target rows whose ckey appears in the temporary table are changed. Rows
                // with no computed value keep their previous content.
                MngDataAccess.ExecuteByDotNetAdo(strSql);

                // The temporary table is dropped after a successful update.
                dropSql =
                    "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tmpTableName + "]') "
                    + "and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableName + "]";
                // Executes the drop of the temporary table.
                MngDataAccess.ExecuteByDotNetAdo(dropSql);
            }
            catch (Exception er)
            {
                // The temporary table is also dropped when any statement fails.
                string dropSql =
                    "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tmpTableName + "]') "
                    + "and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [dbo].[" + tmpTableName + "]";
                MngDataAccess.ExecuteByDotNetAdo(dropSql);

                //增加打印SQL的功能
                ret.ExceptionMsg = ret.ExceptionMsg + '\n'+'\r' + @"Calculate 执行sql语句" + strSql + "时出错" + er.Message;
                // The failing SQL and the driver's message go into ExceptionMsg, and a localized
                // message naming the item goes into ErrMsg.
                ret.ErrMsg = ret.ErrMsg + '\n' + '\r' +
                    MngMultiLan.LoadFormat("U8.HR.WA.DAL.daprdetail.00026", new string[] { step.cItemName.Display })
                    + MngMultiLan.LoadID("U8.WA.GZSQL.jk_mdl.00826");
                // Marks the step as failed, which stops AssignByProject.
                ret.Success = false;
            }

			//发生错误时将保存的缓存公式设置为空
			if(!ret.Success)
			{
                // On failure the cached SQL and grouping are blanked and saved, so later reads of
                // this step's cache entry get empty SQL.
                calObj.StrSql = "";
                calObj.StrGroup = "";

				_daHRQuery.SaveCalSqlCache(calObj);
			}

			// Returns the step's result to AssignByProject.
			return ret;
		}

        /// <summary>
        /// 处理用户自定义取数，用户自定义取数暂没有
        /// </summary>
        /// <param name="project"></param>
        /// <param name="sqlWherePsn"></param>
        /// <param name="sqlWhereWG"></param>
        /// <param name="assignType"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="cPRItem"></param>
        /// <returns></returns>
        public Result AssignByUserDevelop(PRRowData project,
            string sqlWherePsn, string sqlWhereWG,
            int assignType, string beginDate, string endDate, string cPRItem)
        {
            // Returns null, which Assign passes on unchanged for iAssignMode 2.
            return null;
        }

        /// <summary>
        /// 处理存储过程取数，存储过程取数暂没有
        /// </summary>
        /// <param name="project"></param>
        /// <param name="sqlWherePsn"></param>
        /// <param name="sqlWhereWG"></param>
        /// <param name="assignType"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="cPRItem"></param>
        /// <returns></returns>
        public Result AssignByProcdure(PRRowData project,
            string sqlWherePsn, string sqlWhereWG,
            int assignType, string beginDate, string endDate, string cPRItem)
        {
            // Returns null, which Assign passes on unchanged for iAssignMode 1.
            return null;
        }

		#endregion
	}
}

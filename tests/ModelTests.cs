/*
 * Exercises the model layer with xUnit and no database. Small helpers build step chains, typed
 * column definitions, rows and assign steps. Each test then calls one model operation and asserts
 * on what comes back: ordering steps by the items their formulas name, precision SQL, XML round
 * trips of rows and field defaults, deep clones, copying an assign project, the reference cache
 * and message lookup. Every test builds its own objects and they share no state, so they can run
 * in any order.
 */
using System;
using System.Linq;
using EVVOLIN.HR.PR.CalcOrder;
using EVVOLIN.HR.PR.Model;
using EVVOLIN.HR.PR.MultiLan;
using Xunit;

namespace EVVOLIN.HR.PR.Tests
{
	/// <summary>
	/// The model's own jobs, without a database: calculation order, precision SQL, table data as XML,
	/// copy of an assign project, reference cache, messages.
	/// </summary>
	public class ModelTests
	{
		/// <summary>
		/// Table prefix that the helpers join to every item name and formula term, so item paths
		/// and formula references are spelled the same way.
		/// </summary>
		const string P = "wa_prassignprocess.";

		/// <summary>
		/// The display text is the step key after a fixed label; the circular-reference test
		/// expects that display text inside its error message.
		/// </summary>
		static Step NewStep(string key, string item, string formula)
		{
			return new Step { Key = key, Item = P + item, Display = "项目" + key, Formula = formula };
		}

		/// <summary>A needs the input npieces, B needs A's item, C needs B's item; given in the order C, B, A.</summary>
		static Steps Chain()
		{
			Steps steps = new Steps();
			// C also names nrate, which no step writes, so it acts as an outside input and adds no
			// dependency.
			steps.Add(NewStep("C", "nc", P + "nb*" + P + "nrate"));
			steps.Add(NewStep("B", "nb", P + "na+1"));
			// A names only npieces, which no step writes, so nothing has to come before A.
			steps.Add(NewStep("A", "na", P + "npieces*2"));
			return steps;
		}

		/// <summary>
		/// Cast&lt;Step&gt; lets LINQ read the collection's elements as steps, in the order they
		/// are in after GetCalcOrder.
		/// </summary>
		static string[] Keys(Steps steps)
		{
			return steps.Cast<Step>().Select(s => s.Key).ToArray();
		}

		/// <summary>
		/// Steps is passed by ref, so the keys read afterwards come from the list GetCalcOrder
		/// leaves behind, which can be shorter than the three steps given.
		/// </summary>
		static string[] OrderFrom(string beginItem)
		{
			Steps steps = Chain();
			Result r = new CalcOrder.CalcOrder().GetCalcOrder(ref steps, beginItem);
			Assert.True(r.Success);
			return Keys(steps);
		}

		[Fact]
		public void CalcOrder_PutsEachStepAfterTheStepsItsFormulaNames()
		{
			// Given C, B, A, the result must be A (needs only the input), then B (needs na), then
			// C (needs nb).
			Steps steps = Chain();
			Result r = new CalcOrder.CalcOrder().GetCalcOrder(ref steps);
			Assert.True(r.Success);
			Assert.Equal(new[] { "A", "B", "C" }, Keys(steps));
		}

		[Fact]
		public void CalcOrder_WithBeginItem_KeepsTheStepsFromTheFirstThatNamesIt()
		{
			// na is A's item and is first named by B's formula, so B and every step after it (C)
			// stay and A is dropped.
			Assert.Equal(new[] { "B", "C" }, OrderFrom(P + "na"));
			// named by the very first step in the order: all steps run again
			Assert.Equal(new[] { "A", "B", "C" }, OrderFrom(P + "npieces"));
			// named by no step: nothing to run
			Assert.Empty(OrderFrom(P + "nother"));
			// npiece is a prefix of npieces; the empty result shows that an item name is matched
			// whole, not as a substring.
			Assert.Empty(OrderFrom(P + "npiece"));
		}

		[Fact]
		public void CalcOrder_KeysAndItemNamesAreMatchedWhole()
		{
			// item1 inside item10's path is no circular reference; na inside nab is no dependency
			Steps steps = new Steps();
			// item10 is listed first but needs nb, which item1 writes, so item1 must be ordered
			// before it.
			steps.Add(NewStep("item10", "na", P + "nb*2"));
			steps.Add(NewStep("item1", "nb", P + "nab+1"));
			Result r = new CalcOrder.CalcOrder().GetCalcOrder(ref steps);
			Assert.True(r.Success, r.ErrMsg);
			// Substring matching would either report a false cycle and fail the call or put item1
			// after item10.
			Assert.Equal(new[] { "item1", "item10" }, Keys(steps));
		}

		[Fact]
		public void CalcOrder_CircularReference_FailsNamingTheStep()
		{
			Steps steps = new Steps();
			// A needs nb and B needs na, so neither can go first.
			steps.Add(NewStep("A", "na", P + "nb+1"));
			steps.Add(NewStep("B", "nb", P + "na*2"));
			Result r = new CalcOrder.CalcOrder().GetCalcOrder(ref steps);
			Assert.False(r.Success);
			// The message names the step by the display text that NewStep gave it.
			Assert.Equal("项目[项目A]的计算公式存在循环引用，无法确定计算顺序！", r.ErrMsg);
		}

		/// <summary>
		/// Codes map to fixed SQL: 1 updates nothing, 2 and 3 round to 0 and 1 decimals, 4 and 5
		/// floor to a whole number and to tenths, 6 and 7 take the ceiling the same way, and isnull
		/// treats nulls as 0; for example code 5 on 3.47 gives Floor(34.7)/10 = 3.4.
		/// </summary>
		[Theory]
		[InlineData(1, "select 1")]
		[InlineData(2, "update t_pr set nmoney = Round(isnull(nmoney,0),0)")]
		[InlineData(3, "update t_pr set nmoney = Round(isnull(nmoney,0),1)")]
		[InlineData(4, "update t_pr set nmoney = Floor(isnull(nmoney,0))")]
		[InlineData(5, "update t_pr set nmoney = Floor(isnull(nmoney,0)*10)/10")]
		[InlineData(6, "update t_pr set nmoney = CEILING(isnull(nmoney,0))")]
		[InlineData(7, "update t_pr set nmoney = CEILING(isnull(nmoney,0)*10)/10")]
		public void CalcPrecision_GivesTheUpdateForEachCode(int code, string sql)
		{
			CalcPrecision p = new CalcPrecision();
			Assert.Equal(sql, p.GetCalcPrecisionSql(code, "t_pr", "nmoney"));
			// The int and PrecisionType overloads must give the same SQL, so each enum value
			// equals its code here.
			Assert.Equal(sql, p.GetCalcPrecisionSql((PrecisionType)code, "t_pr", "nmoney"));
		}

		/// <summary>
		/// DataType is held as an int, so the enum is cast.
		/// </summary>
		static PRField Field(string code, PRDataType type, string defaultValue = "")
		{
			return new PRField { Code = code, DataType = (int)type, DefaultValue = defaultValue };
		}

		static PRTableData Table()
		{
			// ckey is the key column and is typed uf_auto, so a new row's key is also written into
			// this column.
			PRTableData td = new PRTableData("ckey");
			td.ColFields.Add(Field("ckey", PRDataType.uf_auto));
			td.ColFields.Add(Field("cName", PRDataType.uf_varchar));
			td.ColFields.Add(Field("nqty", PRDataType.uf_money));
			// A reference column's cell is a PRValue that holds a code and a display text.
			td.ColFields.Add(Field("cdept", PRDataType.uf_refer));
			return td;
		}

		static PRRowData Row(PRTableData td, OperateType operate, string name)
		{
			// The row comes with type defaults and a new key; text and quantity are set as
			// strings, and the reference is set through its PRValue.
			PRRowData row = td.GetNewPRRowData();
			row.Operate = operate;
			row["cName"] = name;
			row["nqty"] = "12.5";
			((PRValue)row["cdept"]).Value = "01";
			((PRValue)row["cdept"]).Display = "一车间";
			td.Add(row);
			return row;
		}

		[Fact]
		public void TableData_XmlRoundTrip_BringsBackUsefulRows()
		{
			PRTableData td = Table();
			// The name and display text contain <, >, & and quotes, so the round trip also checks
			// XML escaping.
			PRRowData kept = Row(td, OperateType.Modify, "张三 <O'Neil & Co>");
			((PRValue)kept["cdept"]).Display = "一车间 'A&B'";
			Row(td, OperateType.Del, "删除行");
			Row(td, OperateType.Add, "李四");
			Row(td, OperateType.Wrong, "错误行");

			PRTableData back = Table();
			back.TranslateFromXml(td.TranslateToXml());

			// Only the Modify and Add rows come back, in the order they were written; the Del and
			// Wrong rows are left out, which leaves 2 rows.
			Assert.Equal(2, back.Count);
			PRRowData modified = (PRRowData)back[0];
			Assert.Equal(OperateType.Modify, modified.Operate);
			Assert.Equal(kept["ckey"], modified["ckey"]);
			Assert.Equal("张三 <O'Neil & Co>", modified["cName"]);
			Assert.Equal("12.5", modified["nqty"]);
			Assert.Equal("01", ((PRValue)modified["cdept"]).Value);
			Assert.Equal("一车间 'A&B'", ((PRValue)modified["cdept"]).Display);
			PRRowData added = (PRRowData)back[1];
			Assert.Equal(OperateType.Add, added.Operate);
			Assert.Equal("李四", added["cName"]);
			// For an added row the key column equals the row's Key, as GetNewPRRowData set them.
			Assert.Equal(added.Key, added["ckey"].ToString());
		}

		[Fact]
		public void Fields_XmlRoundTrip_BringsBackDefaultValues()
		{
			PRFields fields = new PRFields();
			fields.Add(Field("cName", PRDataType.uf_varchar, "无名 'A&B<C'"));
			fields.Add(Field("nqty", PRDataType.uf_money, "1"));
			PRFields back = new PRFields();
			// back has the same fields with empty defaults, so the asserts show that the defaults
			// were read from the XML.
			back.Add(Field("cName", PRDataType.uf_varchar));
			back.Add(Field("nqty", PRDataType.uf_money));

			back.TranslateFromXml(fields.TranslateToXml());

			Assert.Equal("无名 'A&B<C'", ((PRField)back["cName"]).DefaultValue);
			Assert.Equal("1", ((PRField)back["nqty"]).DefaultValue);
		}

		[Fact]
		public void Fields_MemberDeepClone_KeepsAnElementsBatchSelection()
		{
			PRFields fields = new PRFields();
			fields.Add(new PRElement { Code = "cinvcode", SelByBatch = true });
			// SelByBatch exists only on PRElement, so the clone has to keep the subtype and its
			// flag.
			Assert.True(((PRElement)fields.MemberDeepClone()["cinvcode"]).SelByBatch);
		}

		[Fact]
		public void GetNewPRRowData_GivesDefaultsByTypeAndANewKey()
		{
			PRTableData td = new PRTableData("ckey");
			td.ColFields.Add(Field("ckey", PRDataType.uf_auto));
			td.ColFields.Add(Field("ctext", PRDataType.uf_varchar));
			td.ColFields.Add(Field("iint", PRDataType.uf_int));
			td.ColFields.Add(Field("nmoney", PRDataType.uf_money));
			td.ColFields.Add(Field("ddate", PRDataType.uf_datetime));
			td.ColFields.Add(Field("bflag", PRDataType.uf_float));
			td.ColFields.Add(Field("cref", PRDataType.uf_refer));

			PRRowData row = td.GetNewPRRowData();

			// Text and date columns default to an empty string; int, money and float columns
			// default to "0"; a reference defaults to a PRValue with an empty code; the new key is
			// a Guid that is also written into the uf_auto column.
			Assert.Equal(OperateType.Add, row.Operate);
			Assert.Equal("", row["ctext"]);
			Assert.Equal("0", row["iint"]);
			Assert.Equal("0", row["nmoney"]);
			Assert.Equal("", row["ddate"]);
			Assert.Equal("0", row["bflag"]);
			Assert.Equal("", ((PRValue)row["cref"]).Value);
			Assert.True(Guid.TryParse(row.Key, out _));
			Assert.Equal(row.Key, row["ckey"]);
			// Each call makes a new key.
			Assert.NotEqual(row.Key, td.GetNewPRRowData().Key);

			// a key column that is not generated: the row still gets a new key, the column stays empty
			PRTableData coded = new PRTableData("ccode");
			coded.ColFields.Add(Field("ccode", PRDataType.uf_varchar));
			PRRowData codedRow = coded.GetNewPRRowData();
			Assert.True(Guid.TryParse(codedRow.Key, out _));
			Assert.Equal("", codedRow["ccode"]);
		}

		[Fact]
		public void MemberDeepClone_CopiesRowsWithoutSharingValues()
		{
			PRTableData td = Table();
			PRRowData row = Row(td, OperateType.Modify, "张三");

			PRRowData copy = (PRRowData)td.MemberDeepClone()[0];
			((PRValue)copy["cdept"]).Value = "02";

			// Key, operation, text and display are carried over, but changing the copy's code
			// leaves the original's at 01, so reference cells are not shared.
			Assert.Equal(row.Key, copy.Key);
			Assert.Equal(OperateType.Modify, copy.Operate);
			Assert.Equal("张三", copy["cName"]);
			Assert.Equal("一车间", ((PRValue)copy["cdept"]).Display);
			Assert.Equal("01", ((PRValue)row["cdept"]).Value);

			// a step of an assign project
			WGAssignProject project = new WGAssignProject();
			project.Add(AssignStep("S1", "nwage"));
			((WGAssignStep)project.MemberDeepClone()[0]).cItemName.Value = "nbonus";
			// The same holds for an assign step's cItemName.
			Assert.Equal("nwage", ((WGAssignStep)project[0]).cItemName.Value);
		}

		/// <summary>
		/// Builds a step of project P1 whose formula assigns to the step's own item.
		/// </summary>
		static WGAssignStep AssignStep(string code, string item)
		{
			WGAssignStep step = new WGAssignStep();
			step.AssignStepCode = code;
			step.AssignProject.Value = "P1";
			step.cItemName = new PRValue { Value = item, Display = "计件工资" };
			step.Formula.Content = item + " = nqty*nprice";
			return step;
		}

		[Fact]
		public void AssignProject_SaveAnother_CopiesStepsUnderANewProject()
		{
			WGAssignProject project = new WGAssignProject { ProjectCode = "P1", ProjectName = "计件方案" };
			project.Add(AssignStep("S1", "nwage"));
			project.Add(AssignStep("S2", "nbonus"));

			// The copy gets a new Guid as its project code, keeps the name and is marked Add; each
			// step gets its own new Guid as code and key, points to the new project, keeps its
			// item and formula content, and its formula is keyed by the new step code.
			WGAssignProject copy = project.SaveAnother();

			Assert.True(Guid.TryParse(copy.ProjectCode, out _));
			Assert.Equal("计件方案", copy.ProjectName);
			Assert.Equal(OperateType.Add, copy.Operate);
			Assert.Equal(2, copy.Count);
			for (int i = 0; i < 2; i++)
			{
				WGAssignStep from = (WGAssignStep)project[i];
				WGAssignStep step = (WGAssignStep)copy[i];
				Assert.True(Guid.TryParse(step.AssignStepCode, out _));
				Assert.Equal(step.AssignStepCode, step.Key);
				Assert.Equal(copy.ProjectCode, step.AssignProject.Value);
				Assert.Equal(from.cItemName.Value, step.cItemName.Value);
				Assert.Equal(from.Formula.Content, step.Formula.Content);
				Assert.Equal(step.AssignStepCode, step.Formula.Key);
				// Editing the copy's display text leaves the original's unchanged, so item values
				// are not shared between the projects.
				step.cItemName.Display = "改";
				Assert.Equal("计件工资", from.cItemName.Display);
				// the original project keeps its steps
				Assert.Equal("P1", from.AssignProject.Value);
			}
			// The two new step codes differ, so each step gets its own Guid.
			Assert.NotEqual(((WGAssignStep)copy[0]).AssignStepCode, ((WGAssignStep)copy[1]).AssignStepCode);
		}

		[Fact]
		public void Item_WithoutAKey_KeepsItsFormulaUnderTheEmptyKey()
		{
			PRItem item = new PRItem { Code = "nwage" };
			// Content written on the item is read back through item.Formula.Content, and a
			// QueryClass that was never set reads as an empty string.
			item.Content = "nqty*nprice";
			Assert.Equal("nqty*nprice", item.Formula.Content);
			Assert.Equal("", item.QueryClass);
		}

		[Fact]
		public void RefCaches_FindsAValueUnderTheKeyItWasAddedWith()
		{
			PRRefCaches cache = new PRRefCaches();
			PRValue person = new PRValue { Value = "001", Display = "张三" };
			// The key is trimmed and lower-cased: " A001 " and the filter are found as a001 and
			// cdeptnum='01', with the parts joined by cache.Split; the second Add under the same
			// key does not replace the first, so the lookup still returns person.
			cache.Add("hr_hi_person", " A001 ", person, "cDeptNum='01'");
			cache.Add("hr_hi_person", "A001", new PRValue { Value = "002" }, "cDeptNum='01'");

			string s = cache.Split;
			Assert.Same(person, cache["hr_hi_person" + s + "a001" + s + "cdeptnum='01'"]);
			// A different filter makes a different key, and a miss returns null.
			Assert.Null(cache["hr_hi_person" + s + "a001" + s + "cdeptnum='02'"]);
		}

		[Fact]
		public void Messages_GiveTheTextOfAnIdFormattedWithItsArguments()
		{
			// An id's text is found either directly or through a model class's SubName; LoadFormat
			// puts its argument into the text.
			Assert.Equal("计件工资", MngMultiLan.LoadID("EVVOLIN.HR.WA.MODEL.wadescription.00001"));
			Assert.Equal("计件工资", new WADescription().SubName);
			Assert.Equal("工资发放表中：三月已经进行了工资核算审核操作，不能重新校正数据！",
				MngMultiLan.LoadFormat("EVVOLIN.HR.WA.DAL.dapramount.00058", "三月"));
		}
	}
}

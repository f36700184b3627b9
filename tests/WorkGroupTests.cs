/*
 * Tests the work-group data-access classes against a Database fixture. Raw SQL seeds and inspects
 * tables, and the DAL calls stage PRRowData in a PRTableData and persist it through SavePRData
 * according to each row's Operate flag. DAWGWorkGroup keeps groups and members, and
 * DAWGStatWorkDay generates daily work and score rows. DAWGAssignProject stores projects whose
 * formula steps DAWGAssign evaluates into per-person results and per-group process rows.
 * WorkGroupAssignTests.Setup seeds a project, groups, members, work, scores and amounts once per
 * database, and both assign test classes call it.
 */
using System;
using System.Linq;
using EVVOLIN.HR.PR.DAL;
using EVVOLIN.HR.PR.Model;
using HRQueryDefine;
using Xunit;

namespace EVVOLIN.HR.PR.Tests
{
	/// <summary>Work groups and their members (DAWGWorkGroup).</summary>
	public class WorkGroupTests : IClassFixture<Database>
	{
		/// <summary>
		/// Fixture used for raw SQL beside the DAL calls; xUnit gives every fact of this class the
		/// same instance, so rows written by one fact remain for the next.
		/// </summary>
		private readonly Database _db;

		public WorkGroupTests(Database db)
		{
			_db = db;
		}

		/// <summary>
		/// Casts a cell to PRValue so its code (Value) and its shown text (Display) can be set or
		/// read separately; the reference columns such as department, assign type and group name
		/// get their Display filled on read.
		/// </summary>
		internal static PRValue V(object o) { return (PRValue)o; }

		/// <summary>
		/// Builds a group row in department 01, valid from 2026-01-01, with assign type 0 and grade
		/// 001; reference columns take their code through Value, plain columns a string.
		/// </summary>
		static PRRowData NewGroup(PRTableData td, string code, string name)
		{
			PRRowData g = td.GetNewPRRowData();
			g["cwgcode"] = code;
			g["cwgname"] = name;
			V(g["cdepcode"]).Value = "01";
			g["cbegindate"] = "2026-01-01";
			V(g["cassigntype"]).Value = "0";
			g["cgzgradenum"] = "001";
			td.Add(g);
			return g;
		}

		/// <summary>
		/// Builds a member row of type A with modulus 1 but does not add it, so a caller can add it
		/// for saving or pass it straight to a duplicate check.
		/// </summary>
		static PRRowData NewMember(PRTableData td, string group, string psn)
		{
			PRRowData m = td.GetNewPRRowData();
			V(m["cwgname"]).Value = group;
			m["cpsn_num"] = psn;
			m["cemptype"] = "A";
			m["nmodulus"] = "1";
			m["centerdate"] = "2026-01-01";
			return m;
		}

		[Fact]
		public void DAWGWorkGroup_GroupsAndMembers()
		{
			// The department name later shows as the group's department Display, and the person's
			// enter-unit date is read back by GetPsnEnterUnitDate.
			_db.Exec("insert into department (cDepCode, cDepName) values ('01', N'一车间')");
			_db.Exec("insert into hr_hi_person (cPsn_Num, cPsn_Name, dEnterUnitDate) values ('P1', N'张三', '2025-06-01')");
			DAWGWorkGroup wg = new DAWGWorkGroup(WGDocType.WorkGroup);
			PRTableData td;
			// Reading with -1, -1 yields the table that new rows are created from; both groups
			// added next are saved by one SavePRData.
			Assert.True(wg.GetPRData(out td, -1, -1).Success);
			NewGroup(td, "G1", "一组");
			NewGroup(td, "G2", "二组");
			Result r = wg.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);
			// The code check trims and ignores case: " g1 " matches the saved G1, while the
			// unsaved G3 does not.
			Assert.True(wg.CheckWorkGroupCodeIsRepeat(" g1 "));
			Assert.False(wg.CheckWorkGroupCodeIsRepeat("G3"));

			// Ordering by cwgcode asc puts G1 at index 0 and G2 at index 1, which the modify and
			// delete steps below rely on.
			Assert.True(wg.GetPRData(out td, "", "cwgcode asc", -1, -1).Success);
			PRRowData g1 = (PRRowData)td[0];
			Assert.Equal("G1 一组 01 一车间 按日分配", g1["cwgcode"] + " " + g1["cwgname"] + " " + V(g1["cdepcode"]).Value + " " + V(g1["cdepcode"]).Display + " " + V(g1["cassigntype"]).Display);
			// An unchanged row is not reported as having its code changed; after the code is set
			// to G9 it is, and the code is put back before the member steps use the row.
			Assert.False(wg.CheckWorkGroupCodeIsModify(g1));
			g1["cwgname"] = "甲组";
			g1["cenddate"] = "2026-06-30";
			// In one SavePRData the Modify row is updated with the new name and end date, and the
			// Del row is removed.
			g1.Operate = OperateType.Modify;
			((PRRowData)td[1]).Operate = OperateType.Del;
			r = wg.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.True(wg.GetPRData(out td, -1, -1).Success);
			g1 = (PRRowData)Assert.Single(td);
			Assert.Equal("G1 甲组 2026-06-30", g1["cwgcode"] + " " + g1["cwgname"] + " " + g1["cenddate"]);
			g1["cwgcode"] = "G9";
			Assert.True(wg.CheckWorkGroupCodeIsModify(g1));
			g1["cwgcode"] = "G1";

			// Built with WGDocType.WGMember, the same class works on members instead of groups.
			DAWGWorkGroup wm = new DAWGWorkGroup(WGDocType.WGMember);
			Assert.True(wm.GetPRData(out td, -1, -1).Success);
			// P2 has no person row in this class's data, yet the save of both members succeeds.
			td.Add(NewMember(td, "G1", "P1"));
			td.Add(NewMember(td, "G1", "P2"));
			r = wm.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.True(wm.GetPRData(out td, "", "cpsn_num asc", -1, -1).Success);
			// The group's Display is the name renamed above, and the modulus comes back with four
			// decimals.
			Assert.Equal(new[] { "G1 甲组 P1 A 1.0000", "G1 甲组 P2 A 1.0000" }, td.Cast<PRRowData>().Select(m => V(m["cwgname"]).Value + " " + V(m["cwgname"]).Display + " " + m["cpsn_num"] + " " + m["cemptype"] + " " + m["nmodulus"]).ToArray());
			PRRowData p1 = (PRRowData)td[0];
			// A saved row checked against itself is neither a duplicate member nor a changed
			// person.
			Assert.False(wm.CheckWorkGroupMemberRepeat(p1));
			Assert.False(wm.CheckWorkGroupMemberPsn(p1));
			// P1 again in a new row; P1's row given another person
			Assert.True(wm.CheckWorkGroupMemberRepeat(NewMember(td, "G1", "P1")));
			p1["cpsn_num"] = "P3";
			Assert.True(wm.CheckWorkGroupMemberPsn(p1));
			p1["cpsn_num"] = "P1";
			// The date comes back as text that parses to a date; a person with no row gives an
			// empty string.
			Assert.Equal(new DateTime(2025, 6, 1), Convert.ToDateTime(wm.GetPsnEnterUnitDate("P1")));
			Assert.Equal("", wm.GetPsnEnterUnitDate("P9"));

			Assert.False(wm.CheckWorkGroupMemberIsBeUsed(p1));
			// A score row naming P1's group and person puts P1 in use; P2, with no such row, stays
			// unused.
			_db.Exec("insert into wa_prscore (cwgname, cpsn_num, cday) values ('G1', 'P1', '2026-01-05')");
			Assert.True(wm.CheckWorkGroupMemberIsBeUsed(p1));
			Assert.False(wm.CheckWorkGroupMemberIsBeUsed((PRRowData)td[1]));

			// the group is in use while it has members, and while any row names it
			Assert.True(wg.CheckWorkGroupIsBeUsed(g1));
			// Scores are cleared and both members deleted so nothing refers to G1; only then does
			// the group check return false.
			_db.Exec("delete from wa_prscore");
			((PRRowData)td[0]).Operate = OperateType.Del;
			((PRRowData)td[1]).Operate = OperateType.Del;
			r = wm.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.False(wg.CheckWorkGroupIsBeUsed(g1));
			// Each table on its own puts the group in use when a row carries G1 in cwgname; the
			// row is deleted before the next table is tried, and the table name is the assertion
			// message.
			foreach (string t in new[] { "wa_prwgdetail", "wa_prwgamount", "wa_prassignresult", "wa_prassignprocess", "wa_prworknum", "wa_prscore" })
			{
				_db.Exec("insert into " + t + " (cwgname) values ('G1')");
				Assert.True(wg.CheckWorkGroupIsBeUsed(g1), t);
				_db.Exec("delete from " + t);
			}
		}
	}

	/// <summary>Daily work and scores of the members (DAWGStatWorkDay).</summary>
	public class WorkGroupStatWorkDayTests : IClassFixture<Database>
	{
		private readonly Database _db;

		public WorkGroupStatWorkDayTests(Database db)
		{
			_db = db;
		}

		/// <summary>
		/// Formats each row as group code, person, day and the requested column, sorted as text so
		/// the comparison does not depend on the order rows are returned.
		/// </summary>
		static string Rows(PRTableData td, string item)
		{
			return string.Join(";", td.Cast<PRRowData>().Select(r => WorkGroupTests.V(r["cwgname"]).Value + " " + r["cpsn_num"] + " " + r["cday"] + " " + r[item]).OrderBy(x => x));
		}

		[Fact]
		public void DAWGStatWorkDay_MakeDataOneRowPerMemberAndValidDay()
		{
			// G1 valid 03-01..03-04: P1 all along, P2 from 03-03 (takes no attendance), P3 left on 03-01; G2 in department 02
			_db.Exec("insert into wa_prworkgroup (cwgcode, cwgname, cgzgradenum, cdepcode, cbegindate, cenddate) values ('G1', N'一组', '001', '01', '2026-03-01', '2026-03-04'), ('G2', N'二组', '001', '02', '2026-01-01', '')");
			// Null and empty leave dates both mean not left; P3, leaving on 03-01, still gets a
			// row for that day.
			_db.Exec("insert into wa_prworkgroupmember (cwgname, cpsn_num, cEnterDate, cLeaveDate) values ('G1', 'P1', '2026-01-01', null), ('G1', 'P2', '2026-03-03', ''), ('G1', 'P3', '2026-01-01', '2026-03-01'), ('G2', 'P4', '2026-01-01', null)");
			// P1 and P3 take attendance and P2 does not; P4 has no person row at all.
			_db.Exec("insert into hr_hi_person (cPsn_Num, cPsn_Name, bTakeTM) values ('P1', N'甲', 1), ('P2', N'乙', 0), ('P3', N'丙', 1)");
			// On 03-02 the standard is 8 and the worked hours 6; on 03-03 the standard is 0.
			_db.Exec("insert into hr_tm_dayresult (cPsn_Num, dDutyDate, nWorkHours, nWorkHours1) values ('P1', '2026-03-02', 8, 6), ('P1', '2026-03-03', 0, 5)");
			// true builds work statistics and false (below) score statistics; table reads and
			// counts serve both.
			DAWGStatWorkDay work = new DAWGStatWorkDay(true);
			// The range 02-28..03-05 is cut to G1's valid 03-01..03-04, giving P1 four days, P2
			// two from its 03-03 entry and P3 only 03-01. An empty group filter takes every group
			// of grade 001 in department 01, so G2 in 02 is left out.
			Result r = work.MakeData("001", "01", "", "2026-02-28", "2026-03-05", true);
			Assert.True(r.Success, r.ExceptionMsg);
			// again over an overlapping range: no day twice
			r = work.MakeData("001", "01", "G1", "2026-03-04", "2026-03-06", true);
			Assert.True(r.Success, r.ExceptionMsg);
			PRTableData td;
			r = work.GetPRData(out td);
			Assert.True(r.Success, r.ExceptionMsg);
			// work = worked hours / standard hours: 6 / 8; none when the standard is 0; 1 for P2
			Assert.Equal("G1 P1 2026-03-01 0.00;G1 P1 2026-03-02 0.75;G1 P1 2026-03-03 0.00;G1 P1 2026-03-04 0.00;G1 P2 2026-03-03 1.00;G1 P2 2026-03-04 1.00;G1 P3 2026-03-01 0.00", Rows(td, "iworknum"));
			// The worked hours themselves are kept in iworkhour beside the ratio.
			Assert.Equal(6, Convert.ToInt32(_db.Scalar("select iworkhour from wa_prworknum where cpsn_num = 'P1' and cday = '2026-03-02'")));
			// The count is 3 while seven rows were read, matching the three G1 members P1, P2 and
			// P3.
			Assert.Equal(3, work.GetPRDataCount(" 1=1 "));

			DAWGStatWorkDay score = new DAWGStatWorkDay(false);
			// Scores for G2 only with an empty department filter; P4 has no person row yet gets a
			// 0.00 row for each day.
			r = score.MakeData("001", "", "G2", "2026-03-01", "2026-03-02", false);
			Assert.True(r.Success, r.ExceptionMsg);
			r = score.GetPRData(out td);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal("G2 P4 2026-03-01 0.00;G2 P4 2026-03-02 0.00", Rows(td, "iscore"));
			// The filter names wa_prworkgroup columns, so the count joins the group table; G2 is
			// in department 02, giving 1 and 0.
			Assert.Equal(1, score.GetPRDataCount(" wa_prworkgroup.cdepcode = '02' "));
			Assert.Equal(0, score.GetPRDataCount(" wa_prworkgroup.cdepcode = '01' "));
		}
	}

	/// <summary>Assign projects: steps and their formulas (DAWGAssignProject).</summary>
	public class WorkGroupAssignProjectTests : IClassFixture<Database>
	{
		private readonly Database _db;

		public WorkGroupAssignProjectTests(Database db)
		{
			_db = db;
		}

		/// <summary>
		/// Gives the step a new upper-case GUID code and flags it Add so saving the project inserts
		/// it. Names starting with EleAssign get item type 6 and all others 7. The formula text and
		/// filter XML go into a query item gathered over all rows.
		/// </summary>
		internal static WGAssignStep NewStep(WGAssignProject project, int order, string item, string calcType, string content = "", string xml = "", string memberType = "")
		{
			WGAssignStep s = new WGAssignStep();
			s.AssignStepCode = Guid.NewGuid().ToString().ToUpper();
			s.AssignStepDesc = "步骤" + order;
			s.AssignProject = new PRValue { Value = project.ProjectCode };
			s.cItemName = new PRValue { Value = item };
			s.ItemType = new PRValue { Value = item.StartsWith("EleAssign") ? "6" : "7" };
			s.MemberType = memberType;
			s.CalcType = new PRValue { Value = calcType };
			s.Order = order.ToString();
			s.Formula.QueryItem = new clsNormalQueryClass { vStatContent = content, iStatWay = HRRptDBWrap.eumRptGatherDataType.eumGatherAll, vXml = xml };
			s.Operate = OperateType.Add;
			project.Add(s);
			return s;
		}

		/// <summary>
		/// The project gets a GUID code and is flagged Add; saving it inserts the project with its
		/// steps.
		/// </summary>
		internal static WGAssignProject NewProject(string name)
		{
			WGAssignProject p = new WGAssignProject();
			p.ProjectCode = Guid.NewGuid().ToString().ToUpper();
			p.ProjectName = name;
			p.ProjectDesc = name + "说明";
			p.Operate = OperateType.Add;
			return p;
		}

		/// <summary>An assign item (6) or variable (7) added as the item settings do it.</summary>
		internal static void AddItem(string code, string name, int dataType, int eleType)
		{
			WGItem item = new WGItem();
			item.Code = code;
			item.Name = name;
			item.DataType = dataType;
			item.DataLength = 16;
			item.DataDec = dataType == 4 ? 2 : 0;
			item.EleType = eleType;
			item.RefObject = "";
			item.DisplayOrder = 30;
			item.Precision = "1";
			item.Operate = OperateType.Add;
			PRFields items = new PRFields();
			items.Add(item);
			Result r = new DAWGItem().SavePRField(items);
			Assert.True(r.Success, r.ExceptionMsg);
		}

		/// <summary>
		/// Lists the steps in the order the project holds them, with the formula's query class,
		/// content and stat way in brackets.
		/// </summary>
		static string Describe(WGAssignProject p)
		{
			return string.Join(";", p.Cast<WGAssignStep>().Select(s => s.Order + " " + s.cItemName.Value + " " + s.cItemName.Display + " " + s.ItemType.Value + " " + s.CalcType.Value + " " + s.CalcType.Display + " " + s.MemberType + " [" + s.Formula.QueryClass + " " + s.Formula.Content + " " + s.Formula.StatWay + "]"));
		}

		/// <summary>
		/// Casts the step's query item so its formula text and filter XML can be read or changed.
		/// </summary>
		static clsNormalQuery Query(WGAssignStep s) { return (clsNormalQuery)s.Formula.QueryItem; }

		[Fact]
		public void DAWGAssignProject_SaveReadModifyDelete()
		{
			// The operators are XML-escaped; the first filter must survive a save and read
			// unchanged, and the second replaces it on modify.
			const string filter = "<c><i Field=\"EleAssign0008\" Operator=\"&gt;\" Value=\"0\"/></c>", filter2 = "<c><i Field=\"cpsn_num\" Operator=\"&lt;&gt;\" Value=\"P9\"/></c>";
			DAWGAssignProject da = new DAWGAssignProject();
			WGAssignProject p = NewProject("按工作量");
			// Steps are added as orders 2, 1, 3, and reading back returns them sorted by order.
			WGAssignStep share = NewStep(p, 2, "EleAssign0001", "99", "EleVariable0001 * EleAssign0008 / EleVariable0002", filter);
			NewStep(p, 1, "EleVariable0002", "1", memberType: "A;B");
			NewStep(p, 3, "EleAssign0008", "2");
			Result r = da.SavePRData(p);
			Assert.True(r.Success, r.ExceptionMsg);

			PRTableData td;
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			WGAssignProject read = da.GetWGAssignProject((PRRowData)Assert.Single(td));
			Assert.Equal(p.ProjectCode + " 按工作量 按工作量说明 False", read.ProjectCode + " " + read.ProjectName + " " + read.ProjectDesc + " " + read.IsPrefab);
			// Only the calc-type-99 step keeps its formula text and stat way 5; the others come
			// back with empty content and stat way 0. The type-7 step has query class 11W03 and
			// the type-6 steps 11W02.
			Assert.Equal("1 EleVariable0002 班组工作量 7 1 工作量 A;B [11W03  0];"
				+ "2 EleAssign0001 分配工资 6 99 公式  [11W02 EleVariable0001 * EleAssign0008 / EleVariable0002 5];"
				+ "3 EleAssign0008 个人工作量 6 2 人数  [11W02  0]", Describe(read));
			// Steps are indexed by code, so the read copy of the formula step is found with the
			// code generated before saving.
			share = read[share.AssignStepCode];
			Assert.Equal(filter, Query(share).vXml);

			// the name is taken by another project; the project is in use once a group names it
			Assert.False(da.CheckProjectNameIsExist(read));
			// A new project with the saved name counts as existing, while the saved project does
			// not conflict with itself.
			Assert.True(da.CheckProjectNameIsExist(NewProject("按工作量")));
			Assert.False(da.CheckProjectIsBeUsed(read));
			// A group row with only a code and the project key puts the project in use; it is
			// deleted right after.
			_db.Exec("insert into wa_prworkgroup (cwgcode, cassignproject) values ('G1', '" + p.ProjectCode + "')");
			Assert.True(da.CheckProjectIsBeUsed(read));
			_db.Exec("delete from wa_prworkgroup");

			// modified: another name, formula and filter; the head-count step dropped, a modulus step added
			read.Operate = OperateType.Modify;
			read.ProjectName = "按工作量二";
			Query(share).vStatContent = "EleVariable0001 / 2";
			Query(share).vXml = filter2;
			// read[2] is the third step by position, the order-3 head-count step, removed by its
			// code; the added order-4 step uses calc type 3.
			read.Remove(((WGAssignStep)read[2]).AssignStepCode);
			NewStep(read, 4, "EleAssign0008", "3");
			// The Modify save renames the project and rewrites the formula step's text and filter.
			// It also deletes the removed step and inserts the new one.
			r = da.SavePRData(read);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			read = da.GetWGAssignProject((PRRowData)Assert.Single(td));
			Assert.Equal("按工作量二", read.ProjectName);
			Assert.Equal("1 EleVariable0002 班组工作量 7 1 工作量 A;B [11W03  0];"
				+ "2 EleAssign0001 分配工资 6 99 公式  [11W02 EleVariable0001 / 2 5];"
				+ "4 EleAssign0008 个人工作量 6 3 系数  [11W02  0]", Describe(read));
			// After the re-read, read[1] is the formula step by position and carries the new
			// filter.
			Assert.Equal(filter2, Query((WGAssignStep)read[1]).vXml);
			// Three query-result rows remain for the three steps and one stored XML, so the
			// replaced filter is not left behind.
			Assert.Equal("3 1", _db.Scalar("select cast((select count(0) from wa_prqueryresult) as nvarchar(9)) + ' ' + cast((select count(0) from hr_bd_queryxml) as nvarchar(9))"));

			// Deleting the project empties the project, step, query-result and stored-XML tables
			// together.
			read.Operate = OperateType.Del;
			r = da.SavePRData(read);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(0, Convert.ToInt32(_db.Scalar("select (select count(0) from wa_prassignproject) + (select count(0) from wa_prassignstep) + (select count(0) from wa_prqueryresult) + (select count(0) from hr_bd_queryxml)")));
		}

		[Fact]
		public void DAWGAssignProject_StepChecksAndLists()
		{
			DAWGAssignProject da = new DAWGAssignProject();
			// The calc types come back as codes 1, 2, 3, 4 and 99 with their descriptions, in that
			// order.
			Assert.Equal("1 工作量;2 人数;3 系数;4 计分;99 公式", string.Join(";", da.GetCalcType().Cast<PRRowData>().Select(r => r["ccodeid"] + " " + r["vdescription"])));
			Assert.Equal("ckey cprojectname cstepdesc citemname citemtype cmembertype ccalctype iorder", string.Join(" ", da.LoadProjectFields().Cast<PRField>().Select(f => f.Code)));

			WGAssignProject p = NewProject("检查");
			// A product of numeric items passes the result-type check for EleAssign0001.
			Result r = da.CheckQueryDataType(NewStep(p, 1, "EleAssign0001", "99", "EleVariable0001 * EleAssign0008"));
			Assert.True(r.Success, r.ErrMsg);
			WGAssignStep text = NewStep(p, 1, "EleAssign0001", "99", "cpsn_num");
			// A text column as the formula fails; the message names the item and the required
			// type, and the step's formula text is cleared.
			r = da.CheckQueryDataType(text);
			Assert.False(r.Success);
			Assert.Equal("分配工资的公式返回值必须是数值型！", r.ErrMsg);
			Assert.Equal("", Query(text).vStatContent);

			// items added after the reader was made are known once it refreshes them
			AddItem("EleAssign0002", "组长", 2, 6);
			AddItem("EleVariable0003", "班组人数", 3, 7);
			da.RefreshWGItem();
			// Concatenating columns satisfies the text item, while getdate() is refused.
			r = da.CheckQueryDataType(NewStep(p, 2, "EleAssign0002", "99", "cpsn_num + '-' + cwgname"));
			Assert.True(r.Success, r.ErrMsg);
			r = da.CheckQueryDataType(NewStep(p, 2, "EleAssign0002", "99", "getdate()"));
			Assert.Equal("组长的公式返回值必须是字符型！", r.ErrMsg);
			// A division is refused for the integer item, while len() of a text column passes.
			r = da.CheckQueryDataType(NewStep(p, 3, "EleVariable0003", "99", "EleVariable0001 / 2"));
			Assert.Equal("班组人数的公式返回值必须是整数型！", r.ErrMsg);
			r = da.CheckQueryDataType(NewStep(p, 3, "EleVariable0003", "99", "len(cwgname)"));
			Assert.True(r.Success, r.ErrMsg);
		}
	}

	/// <summary>
	/// Team wages shared to the members (DAWGAssign, DAWGAssignProject.Assign, DAWGAssignProcess). One project: the share
	/// (it needs the team's work, which a later step sums; rounded to jiao), the head count of type A, the modulus and the score.
	/// G1 is shared by day (P3 joins on 03-03), G2 by month (P5 joins on 03-05, P6 left in February).
	/// </summary>
	public class WorkGroupAssignTests : IClassFixture<Database>
	{
		private readonly Database _db;

		public WorkGroupAssignTests(Database db)
		{
			_db = db;
			// Each test instance calls Setup, which seeds only on the first call against a
			// database.
			Setup(db);
		}

		/// <summary>
		/// Returns at once when any group exists, so a second instance over the same database adds
		/// nothing. Otherwise it saves four items and raises the share item's precision. It then
		/// saves the five-step project and inserts the department, two groups using it, six members
		/// and the work, score and amount rows.
		/// </summary>
		internal static void Setup(Database db)
		{
			if (Convert.ToInt32(db.Scalar("select count(0) from wa_prworkgroup")) > 0)
				return;
			WorkGroupAssignProjectTests.AddItem("EleVariable0003", "班组工作量合计", 4, 7);
			WorkGroupAssignProjectTests.AddItem("EleVariable0004", "A类人数", 3, 7);
			WorkGroupAssignProjectTests.AddItem("EleAssign0002", "系数", 4, 6);
			WorkGroupAssignProjectTests.AddItem("EleAssign0003", "评分", 4, 6);
			// The share results in these tests come out with one decimal, 200 / 3 giving 66.70.
			db.Exec("update wa_prelement set cPrecision = '3' where cEleItemCode = 'EleAssign0001'");
			WGAssignProject p = WorkGroupAssignProjectTests.NewProject("按工作量分配");
			// The formula is team amount x own work / team work; EleVariable0003 is filled by the
			// order-2 step.
			WorkGroupAssignProjectTests.NewStep(p, 1, "EleAssign0001", "99", "EleVariable0001 * EleAssign0008 / EleVariable0003");
			WorkGroupAssignProjectTests.NewStep(p, 2, "EleVariable0003", "1");
			// Head count of type A only: on 03-03 G1 has P1 and P3 of that type, hence 2.
			WorkGroupAssignProjectTests.NewStep(p, 3, "EleVariable0004", "2", memberType: "A");
			// Calc type 3 puts the member's modulus into the step's item and calc type 4 the
			// summed score.
			WorkGroupAssignProjectTests.NewStep(p, 4, "EleAssign0002", "3");
			WorkGroupAssignProjectTests.NewStep(p, 5, "EleAssign0003", "4");
			Result r = new DAWGAssignProject().SavePRData(p);
			Assert.True(r.Success, r.ExceptionMsg);

			db.Exec("insert into department (cDepCode, cDepName) values ('01', N'一车间')");
			db.Exec("insert into wa_prworkgroup (cwgcode, cwgname, cgzgradenum, cdepcode, cbegindate, cassigntype, cassignproject) values ('G1', N'一组', '001', '01', '2026-01-01', '0', '" + p.ProjectCode + "'), ('G2', N'二组', '001', '01', '2026-01-01', '1', '" + p.ProjectCode + "')");
			// G1's moduli are 1, 2 and 1.5; P5 enters G2 on 03-05, and P6 left on 02-27 and gets
			// no March result.
			db.Exec("insert into wa_prworkgroupmember (cwgname, cpsn_num, cEmpType, nModulus, cEnterDate, cLeaveDate) values ('G1', 'P1', 'A', 1, '2026-01-01', null), ('G1', 'P2', 'B', 2, '2026-01-01', ''), ('G1', 'P3', 'A', 1.5, '2026-03-03', null), "
				+ "('G2', 'P4', 'A', 1, '2026-01-01', null), ('G2', 'P5', 'B', 1, '2026-03-05', null), ('G2', 'P6', 'A', 1, '2026-01-01', '2026-02-27')");
			// P4's 9 on 04-01 lies outside March and is left out of the month's total.
			db.Exec("insert into wa_prworknum (cwgname, cgzgradenum, cpsn_num, cday, iworknum) values ('G1', '001', 'P1', '2026-03-02', 2), ('G1', '001', 'P2', '2026-03-02', 1), ('G1', '001', 'P1', '2026-03-03', 3), ('G1', '001', 'P2', '2026-03-03', 1), ('G1', '001', 'P3', '2026-03-03', 1), "
				+ "('G2', '001', 'P4', '2026-03-05', 1), ('G2', '001', 'P4', '2026-03-20', 3), ('G2', '001', 'P5', '2026-03-20', 1), ('G2', '001', 'P4', '2026-04-01', 9)");
			db.Exec("insert into wa_prscore (cwgname, cgzgradenum, cpsn_num, cday, iscore) values ('G1', '001', 'P1', '2026-03-02', 90), ('G1', '001', 'P2', '2026-03-02', 80), ('G2', '001', 'P4', '2026-03-05', 10), ('G2', '001', 'P4', '2026-03-20', 20)");
			// Daily team amounts: G1 100 and 50, G2 60 and 40, which sum to 100 for G2's month.
			db.Exec("insert into wa_prwgamount (cgzgradenum, iyear, imonth, cwgname, cprdate, EleAmount0001) values ('001', 2026, 3, 'G1', '2026-03-02', 100), ('001', 2026, 3, 'G1', '2026-03-03', 50), ('001', 2026, 3, 'G2', '2026-03-05', 60), ('001', 2026, 3, 'G2', '2026-03-20', 40)");
		}

		/// <summary>Per result: date, group, person, own work, share, modulus, score.</summary>
		internal static string Results(PRTableData td)
		{
			// Sorted as text so the comparison does not depend on the returned order.
			return string.Join(";", td.Cast<PRRowData>().Select(r => r["cprdate"] + " " + WorkGroupTests.V(r["cwgname"]).Value + " " + r["cpsn_num"] + " " + r["eleassign0008"] + " " + r["eleassign0001"] + " " + r["eleassign0002"] + " " + r["eleassign0003"]).OrderBy(x => x));
		}

		/// <summary>Per process: range, group, way, team amount, team work (two ways), head count of type A.</summary>
		internal static string Processes(PRTableData td)
		{
			// Team work appears in EleVariable0002 and EleVariable0003; the seeded project fills
			// 0003 with a work sum, and in these tests both agree.
			return string.Join(";", td.Cast<PRRowData>().Select(r => r["cassigndate"] + "~" + r["cenddate"] + " " + WorkGroupTests.V(r["cwgname"]).Value + " " + WorkGroupTests.V(r["cassigntype"]).Display + " " + r["elevariable0001"] + " " + r["elevariable0002"] + " " + r["elevariable0003"] + " " + r["elevariable0004"]).OrderBy(x => x));
		}

		[Fact]
		public void DAWGAssign_ByDay()
		{
			DAWGAssign da = new DAWGAssign();
			// Assign type 0 (by day) over 03-02..03-03 for grade 001; the filter text completes a
			// condition on the group. G2 is assigned by month, so only G1 gets results.
			Result r = da.GetAssignRecords("001", 2026, 3, 0, "2026-03-02", "2026-03-03", " in ('G1', 'G2')");
			Assert.True(r.Success, r.ErrMsg + r.ExceptionMsg);
			// again: the range's earlier results are cleared first
			r = da.GetAssignRecords("001", 2026, 3, 0, "2026-03-02", "2026-03-03", " in ('G1', 'G2')");
			Assert.True(r.Success, r.ErrMsg + r.ExceptionMsg);
			PRTableData td;
			r = da.GetPRData(out td);
			Assert.True(r.Success, r.ExceptionMsg);
			// share = team amount x own work / team work: 100 x 2 / 3 = 66.7, 100 x 1 / 3 = 33.3; 50 x 3 / 5 = 30
			Assert.Equal("2026-03-02 G1 P1 2.00 66.70 1.00 90.00;2026-03-02 G1 P2 1.00 33.30 2.00 80.00;"
				+ "2026-03-03 G1 P1 3.00 30.00 1.00 0.00;2026-03-03 G1 P2 1.00 10.00 2.00 0.00;2026-03-03 G1 P3 1.00 10.00 1.50 0.00", Results(td));
			r = new DAWGAssignProcess().GetPRData(out td, -1, -1);
			Assert.True(r.Success, r.ExceptionMsg);
			// One process per group and day with amount, team work in both columns and A-type head
			// count: 1 on 03-02 (P1), 2 on 03-03 (P1, P3).
			Assert.Equal("2026-03-02~2026-03-02 G1 按日分配 100.00 3.00 3.00 1;2026-03-03~2026-03-03 G1 按日分配 50.00 5.00 5.00 2", Processes(td));
			// each work and score row of the range names its result, each amount its process
			Assert.Equal(5, Convert.ToInt32(_db.Scalar("select count(0) from wa_prworknum w inner join wa_prassignresult a on w.cassignkey = a.ckey and w.cpsn_num = a.cpsn_num and w.cday = a.cprdate")));
			Assert.Equal(2, Convert.ToInt32(_db.Scalar("select count(0) from wa_prscore s inner join wa_prassignresult a on s.cassignkey = a.ckey and s.cpsn_num = a.cpsn_num and s.cday = a.cprdate")));
			Assert.Equal(2, Convert.ToInt32(_db.Scalar("select count(0) from wa_prwgamount m inner join wa_prassignprocess p on m.cassignkey = p.ckey and m.cprdate = p.cassigndate")));
		}

		[Fact]
		public void DAWGAssign_ReadAuditAndRecalculate()
		{
			DAWGAssign da = new DAWGAssign();
			Result r = da.GetAssignRecords("001", 2026, 3, 0, "2026-03-02", "2026-03-03", " = 'G1'");
			Assert.True(r.Success, r.ErrMsg + r.ExceptionMsg);
			// The count is 3, the people P1, P2 and P3, not the five result rows; paging below
			// counts the same unit.
			Assert.Equal(3, da.GetPRDataCount(" wa_prworkgroup.cdepcode = '01' "));
			// The distinct result dates matching the filter, sorted before comparing.
			Assert.Equal(new[] { "2026-03-02", "2026-03-03" }, da.GetDatesWhenAssByMonth(" WA_PRAssignResult.imonth = 3 ").OrderBy(d => d).ToArray());
			// pages of people: the second page of two is P3's
			PRTableData td;
			// Page 2 of size 2 skips P1 and P2 and returns P3's only row.
			r = da.GetPRData(out td, "", "", 2, 2);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal("2026-03-03 G1 P3 1.00 10.00 1.50 0.00", Results(td));

			// P1's work on 03-02 corrected to 4 and the result recalculated: 100 x 4 / 3 (the team's variables stay) = 133.3
			r = da.GetPRData(out td, " WA_PRAssignResult.cprdate = '2026-03-02' and WA_PRAssignResult.cpsn_num = 'P1' ", "", -1, -1);
			Assert.True(r.Success, r.ExceptionMsg);
			((PRRowData)Assert.Single(td))["eleassign0008"] = "4";
			((PRRowData)td[0]).Operate = OperateType.Modify;
			r = da.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);
			// SavePRData stores only the new work; CalcuteAssignResult recalculates the share, and
			// GetPRTableDataByTD re-reads the row, in that order.
			r = da.CalcuteAssignResult(td, "");
			Assert.True(r.Success, r.ErrMsg + r.ExceptionMsg);
			r = da.GetPRTableDataByTD(ref td, "");
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal("2026-03-02 G1 P1 4.00 133.30 1.00 90.00", Results(td));
			PRTableData process;
			// The process for the row's group and day is unchanged by the recalculation.
			r = da.GetWGAssignProcess(td, out process);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal("2026-03-02~2026-03-02 G1 按日分配 100.00 3.00 3.00 1", Processes(process));
			Assert.True(da.GetPRData(out td, " WA_PRAssignResult.cprdate = '2026-03-02' ", "", -1, -1).Success);
			// P2's share that day is not recalculated and stays 33.30, so the day's shares now
			// total 166.6.
			Assert.Equal("2026-03-02 G1 P1 4.00 133.30 1.00 90.00;2026-03-02 G1 P2 1.00 33.30 2.00 80.00", Results(td));

			// The check counts audited results for grade, month, way, date range and group: two in
			// 03-01..03-02, none later and none for way 1.
			da.Audit(true, " cwgname = 'G1' and cprdate = '2026-03-02' ");
			Assert.Equal(2, da.CheckAssignRecordsIsAudit("001", 2026, 3, 0, "2026-03-01", "2026-03-02", " = 'G1'"));
			Assert.Equal(0, da.CheckAssignRecordsIsAudit("001", 2026, 3, 0, "2026-03-03", "2026-03-31", " = 'G1'"));
			Assert.Equal(0, da.CheckAssignRecordsIsAudit("001", 2026, 3, 1, "2026-03-01", "2026-03-31", " = 'G1'"));
			// Un-auditing with only the group filter clears all of G1's audits.
			da.Audit(false, " cwgname = 'G1' ");
			Assert.Equal(0, da.CheckAssignRecordsIsAudit("001", 2026, 3, 0, "2026-03-01", "2026-03-02", " = 'G1'"));

			// the team's work on 03-02 set to 0: the recalculation divides by it and is refused
			_db.Exec("update wa_prassignprocess set EleVariable0003 = 0 where cwgname = 'G1' and cassigndate = '2026-03-02'");
			// The value is restored before asserting, so a failing assertion does not leave the
			// process at zero for later facts.
			r = da.CalcuteAssignResult(td, "");
			_db.Exec("update wa_prassignprocess set EleVariable0003 = 3 where cwgname = 'G1' and cassigndate = '2026-03-02'");
			Assert.False(r.Success);
			Assert.Contains("Divide by zero error encountered.", r.ExceptionMsg);
		}

		[Fact]
		public void DAWGAssign_ADayWithoutWorkIsRefused()
		{
			// G1's 150 on 04-06, when no member worked: the share divides by the team's work, 0
			_db.Exec("insert into wa_prworknum (cwgname, cgzgradenum, cpsn_num, cday, iworknum) values ('G1', '001', 'P1', '2026-04-06', 0), ('G1', '001', 'P2', '2026-04-06', 0)");
			_db.Exec("insert into wa_prwgamount (cgzgradenum, iyear, imonth, cwgname, cprdate, EleAmount0001) values ('001', 2026, 4, 'G1', '2026-04-06', 150)");
			// April by day for G1 alone: the team work total is 0, so the share formula fails and
			// the message names the share item.
			Result r = new DAWGAssign().GetAssignRecords("001", 2026, 4, 0, "2026-04-06", "2026-04-06", " = 'G1'");
			// Cleanup runs before the assertions, so April's rows are gone whatever the outcome
			// and the data return to the seeded March state.
			_db.Exec("delete from wa_prassignresult where imonth = 4; delete from wa_prassignprocess where imonth = 4; delete from wa_prworknum where cday = '2026-04-06'; delete from wa_prwgamount where imonth = 4");
			Assert.False(r.Success);
			Assert.Contains("计算项目[分配工资]的公式时出错", r.ErrMsg);
			Assert.Contains("Divide by zero error encountered.", r.ExceptionMsg);
		}
	}

	/// <summary>The same, shared by month (its own database: the day's and the month's results apart).</summary>
	public class WorkGroupAssignByMonthTests : IClassFixture<Database>
	{
		/// <summary>
		/// With its own fixture instance, Setup seeds a fresh copy, so no by-day results from the
		/// other class are present.
		/// </summary>
		public WorkGroupAssignByMonthTests(Database db)
		{
			WorkGroupAssignTests.Setup(db);
		}

		[Fact]
		public void DAWGAssign_ByMonth()
		{
			DAWGAssign da = new DAWGAssign();
			// Assign type 1 (by month) over March; only G2 is a by-month group, and it gets one
			// result per member dated the start of the range.
			Result r = da.GetAssignRecords("001", 2026, 3, 1, "2026-03-01", "2026-03-31", " in ('G1', 'G2')");
			Assert.True(r.Success, r.ErrMsg + r.ExceptionMsg);
			PRTableData td;
			r = da.GetPRData(out td);
			Assert.True(r.Success, r.ExceptionMsg);
			// the month's work: P4 1 + 3 = 4, P5 1 (April's left out); 100 x 4 / 5 = 80; P4's scores 10 + 20
			Assert.Equal("2026-03-01 G2 P4 4.00 80.00 1.00 30.00;2026-03-01 G2 P5 1.00 20.00 1.00 0.00", WorkGroupAssignTests.Results(td));
			r = new DAWGAssignProcess().GetPRData(out td, -1, -1);
			Assert.True(r.Success, r.ExceptionMsg);
			// One process for the month: amount 60 + 40 = 100, team work 4 + 1 = 5, one A-type
			// member P4, since P6 has left.
			Assert.Equal("2026-03-01~2026-03-31 G2 按月分配 100.00 5.00 5.00 1", WorkGroupAssignTests.Processes(td));
		}
	}
}

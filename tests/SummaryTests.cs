/*
 * Runs the data-access layer against a database fixture that xUnit shares within each test class
 * through IClassFixture. It covers piece-rate wage summaries, reference lookup and import
 * templates. Seed rows go in as plain SQL, then DAPRAmount, DARef and DAXmlImporter are called,
 * and results are read back through MngDataAccess recordsets or Database.Scalar. In the personal
 * summary test each step relies on the state left by the one before it: check, sum, clear a
 * department and sum again, read back, check the payroll, update it. Each class seeds the rows it
 * needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOLIN.HR.PR.DAL;
using EVVOLIN.HR.PR.Model;
using Xunit;

namespace EVVOLIN.HR.PR.Tests
{
	/// <summary>
	/// Personal wage summary (wa_pramounttotal): audited details and assignment results of the month, per person,
	/// into the summary and on to the payroll table.
	/// </summary>
	public class SummaryTests : IClassFixture<Database>
	{
		private readonly Database _db;

		public SummaryTests(Database db)
		{
			_db = db;
		}

		/// <summary>
		/// Seeds four people of grade 001 together with January 2026 details, one February detail
		/// and assignment results, so the summary has audited, unaudited, other-month and
		/// non-piece-rate rows to tell apart; SummaryNoCheckFlagTests uses it too.
		/// </summary>
		internal static void People(Database db)
		{
			db.Exec("insert into wa_psn (cGZGradeNum, cPsn_Num, cPsn_Name, cDept_Num, bPRCal) values ('001', 'P1', N'张三', 'D1', 1), ('001', 'P2', N'李四', 'D2', 1), "
				+ "('001', 'P3', N'王五', 'D1', 1), ('001', 'P4', N'赵六', 'D1', 0)");
			// P1: two audited rows in January, one not audited, one in February; P2 audited; P4 does not take piece rates
			db.Exec("insert into wa_prdetail (cpsn_num, cpsn_name, cdeptcode, cprdate, EleAmount0001, bisaudit, iyear, imonth, cgzgradenum) values "
				+ "('P1', 'P1', 'D1', '2026-01-05', 100, 1, 2026, 1, '001'), ('P1', 'P1', 'D1', '2026-01-06', 50.5, 1, 2026, 1, '001'), "
				+ "('P1', 'P1', 'D1', '2026-01-07', 999, 0, 2026, 1, '001'), ('P1', 'P1', 'D1', '2026-02-03', 77, 1, 2026, 2, '001'), "
				+ "('P2', 'P2', 'D2', '2026-01-05', 30, 1, 2026, 1, '001'), ('P4', 'P4', 'D1', '2026-01-05', 60, 1, 2026, 1, '001')");
			// P1 and P3 have audited assignment results; P3's second row is not audited
			db.Exec("insert into wa_prassignresult (cgzgradenum, iyear, imonth, cdepcode, cwgname, cprdate, cpsn_num, bisaudit, EleAssign0001, EleAssign0008) values "
				+ "('001', 2026, 1, 'D1', 'G1', '2026-01-31', 'P1', 1, 20, 5), ('001', 2026, 1, 'D1', 'G1', '2026-01-31', 'P3', 1, 40, 8), "
				+ "('001', 2026, 1, 'D1', 'G1', '2026-01-31', 'P3', 0, 1000, 1)");
		}

		/// <summary>
		/// Reading with the filter 1=0 returns no rows, only the summary table's column fields,
		/// which the tests then pass to CollectPRPay as the columns to sum.
		/// </summary>
		private static PRFields SummaryFields(DAPRAmount da)
		{
			PRTableData td;
			Assert.True(da.GetPRData(out td, "1=0", "", 0, 0).Success);
			return td.ColFields;
		}

		/// <summary>
		/// Returns one person's January 2026 summary as department|amount|assignment|total, with -
		/// for a null column, or null when the person has no row.
		/// </summary>
		private static string Summary(string psn)
		{
			ADODB.Recordset rs = MngDataAccess.ExecuteReader("select cdeptcode, EleAmount0001, EleAssign0001, dsummoney from wa_pramounttotal "
				+ "where cgzgradenum = '001' and iyear = 2026 and imonth = 1 and cpsn_num = '" + psn + "'");
			return rs.EOF ? null : string.Join("|", new[] { "cdeptcode", "EleAmount0001", "EleAssign0001", "dsummoney" }.Select(f => Text(rs.Fields[f].Value)));
		}

		/// <summary>
		/// Strings are returned as they are, DBNull as -, and numbers go through decimal with at
		/// most two decimals, so 150.50 reads 150.5 and 30.00 reads 30.
		/// </summary>
		internal static string Text(object v)
		{
			return v == DBNull.Value ? "-" : v is string ? (string)v : Convert.ToDecimal(v).ToString("0.##");
		}

		[Fact]
		public void DAPRAmount_PersonSummaryToPayroll()
		{
			People(_db);
			DAPRAmount da = new DAPRAmount(PRType.Individual);
			PRFields flds = SummaryFields(da);

			// Nothing has been summed for the month yet, so the check passes.
			Assert.True(da.CheckAmountPay("", "001", 2026, 1).Success);
			Result r = da.CollectPRPay(flds, "", "001", 2026, 1);
			Assert.True(r.Success, r.ExceptionMsg);
			// Three rows for P1, P2 and P3: P1's 150.5 is 100 + 50.5 from audited January details,
			// without the unaudited 999 or February's 77, and with assignment 20 the total is
			// 170.5 (EleAssign0008's 5 is not added); P2 has no assignment, so it shows -; P3 has
			// only its audited 40; P4, with bPRCal 0, gets no row.
			Assert.Equal(3, (int)_db.Scalar("select count(0) from wa_pramounttotal"));
			Assert.Equal("D1|150.5|20|170.5", Summary("P1"));
			Assert.Equal("D2|30|-|30", Summary("P2"));
			Assert.Equal("D1|-|40|40", Summary("P3"));
			Assert.Null(Summary("P4"));

			// the month is summed: refused, another month is not
			r = da.CheckAmountPay("", "001", 2026, 1);
			Assert.False(r.Success);
			Assert.Equal("当前汇总数据已传薪酬系统，请先清空薪酬系统数据再进行数据校正！", r.ErrMsg);
			Assert.True(da.CheckAmountPay("", "001", 2026, 2).Success);

			// one department cleared and summed again, the other left as it was
			string dept = " and wa_pramounttotal.cdeptcode = 'D1'";
			Assert.True(da.DelAmountPay(dept, "001", 2026, 1).Success);
			Assert.Null(Summary("P1"));
			Assert.Equal("D2|30|-|30", Summary("P2"));
			Assert.True(da.CheckAmountPay(dept, "001", 2026, 1).Success);
			// the department now last among the fields
			object deptField = flds["cdeptcode"];
			flds.Remove("cdeptcode");
			flds.Add(deptField);
			// Summing again with the department column last must rebuild the same P1 row, so
			// moving a column in flds does not shift values between columns; the count is back to
			// 3.
			r = da.CollectPRPay(flds, dept, "001", 2026, 1);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(3, (int)_db.Scalar("select count(0) from wa_pramounttotal"));
			Assert.Equal("D1|150.5|20|170.5", Summary("P1"));

			PRTableData td;
			r = da.GetPRData(out td, "wa_pramounttotal.imonth = 1", "cpsn_num asc", 0, 0);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(new[] { "P1", "P2", "P3" }, td.Cast<PRRowData>().Select(x => x["cpsn_num"].ToString()).ToArray());
			// Read through GetPRData, money comes with two decimals (170.50), and cdeptcode comes
			// as a PRValue reference.
			Assert.Equal("170.50", ((PRRowData)td[0])["dsummoney"]);
			Assert.Equal("D2", ((PRValue)((PRRowData)td[1])["cdeptcode"]).Value);

			// payroll: P1 open, P2 checked, P3 already paid (bDCBZ); only P1 takes the summary
			_db.Exec("insert into wa_gzdata (cGZGradeNum, cPsn_Num, cPsn_Name, cDept_Num, iYear, iMonth, iAccMonth, bDCBZ, bTFBZ, iCheckFlag, F_7) values "
				+ "('001', 'P1', N'张三', 'D1', 2026, 1, 1, 0, 0, 0, 1), ('001', 'P2', N'李四', 'D2', 2026, 1, 1, 0, 0, 1, 1), ('001', 'P3', N'王五', 'D1', 2026, 1, 1, 1, 0, 0, 1)");
			// P2's iCheckFlag 1 makes the whole check fail with a message naming P2; limited to
			// D1, where no row is checked, the check passes.
			r = da.GetCurGZDataCheckedPsn("", "001", 2026, 1);
			Assert.False(r.Success);
			Assert.Equal("工资发放表中：李四(P2)\n\r已经进行了工资核算审核操作，不能重新校正数据！", r.ErrMsg);
			Assert.True(da.GetCurGZDataCheckedPsn(dept, "001", 2026, 1).Success);

			// Only P1's F_7 changes from 1 to its total of 170.5; P2 (checked) and P3 (bDCBZ set)
			// keep 1.
			r = da.UpdateWA("", "001", 2026, 1);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(170.5m, Convert.ToDecimal(_db.Scalar("select F_7 from wa_gzdata where cPsn_Num = 'P1'")));
			Assert.Equal(1m, Convert.ToDecimal(_db.Scalar("select F_7 from wa_gzdata where cPsn_Num = 'P2'")));
			Assert.Equal(1m, Convert.ToDecimal(_db.Scalar("select F_7 from wa_gzdata where cPsn_Num = 'P3'")));
		}
	}

	/// <summary>Payroll tables of hosts without the check flag (wa_gzdata.iCheckFlag): nothing to refuse, every open row updated from its own year's summary.</summary>
	public class SummaryNoCheckFlagTests : IClassFixture<Database>
	{
		private readonly Database _db;

		public SummaryNoCheckFlagTests(Database db)
		{
			_db = db;
		}

		[Fact]
		public void DAPRAmount_PayrollWithoutCheckFlag()
		{
			SummaryTests.People(_db);
			_db.Exec("insert into wa_gzdata (cGZGradeNum, cPsn_Num, cPsn_Name, cDept_Num, iYear, iMonth, iAccMonth, bDCBZ, bTFBZ, iCheckFlag, F_7) values "
				+ "('001', 'P1', N'张三', 'D1', 2026, 1, 1, 0, 0, 1, 1)");
			_db.Exec("alter table wa_gzdata drop column iCheckFlag");
			// The payroll row is marked checked and then the column is dropped, so nothing can be
			// refused; the 2025 summary of 999 for P1 must not reach the 2026 payroll.
			_db.Exec("insert into wa_pramounttotal (cgzgradenum, iyear, imonth, cpsn_num, dsummoney) values ('001', 2025, 1, 'P1', 999)");
			DAPRAmount da = new DAPRAmount(PRType.Individual);
			PRTableData td;
			// The result is not asserted; only ColFields is used.
			da.GetPRData(out td, "1=0", "", 0, 0);
			Assert.True(da.CollectPRPay(td.ColFields, "", "001", 2026, 1).Success);
			Assert.True(da.GetCurGZDataCheckedPsn("", "001", 2026, 1).Success);
			Result r = da.UpdateWA("", "001", 2026, 1);
			Assert.True(r.Success, r.ExceptionMsg);
			// P1 gets 170.5 from January 2026, not 999 from 2025.
			Assert.Equal(170.5m, Convert.ToDecimal(_db.Scalar("select F_7 from wa_gzdata where cPsn_Num = 'P1'")));
		}
	}

	/// <summary>Team wage summary (wa_prwgamount): audited team details of the month per team and day, read back with the work numbers.</summary>
	public class SummaryTeamTests : IClassFixture<Database>
	{
		private readonly Database _db;

		public SummaryTeamTests(Database db)
		{
			_db = db;
		}

		[Fact]
		public void DAPRAmount_TeamSummary()
		{
			// G3 belongs to grade 002, so its details stay out of the grade 001 summary.
			_db.Exec("insert into wa_prworkgroup (cwgcode, cwgname, cgzgradenum, cdepcode) values ('G1', N'一组', '001', 'D1'), ('G2', N'二组', '001', 'D2'), ('G3', N'三组', '002', 'D1')");
			_db.Exec("insert into wa_prwgdetail (cwgname, cdeptcode, cprdate, EleAmount0001, bisaudit, iyear, imonth, cgzgradenum) values "
				+ "('G1', 'D1', '2026-01-05', 100, 1, 2026, 1, '001'), ('G1', 'D1', '2026-01-05', 50, 1, 2026, 1, '001'), ('G1', 'D1', '2026-01-06', 70, 1, 2026, 1, '001'), "
				+ "('G1', 'D1', '2026-01-06', 500, 0, 2026, 1, '001'), ('G2', 'D2', '2026-01-05', 40, 1, 2026, 1, '001'), ('G2', 'D2', '2026-02-03', 60, 1, 2026, 2, '001'), "
				+ "('G3', 'D1', '2026-01-05', 80, 1, 2026, 1, '002')");
			// Work numbers per person and day: G1 has 3 + 2 = 5 on the 5th and 4 on the 6th, and
			// G2 has none.
			_db.Exec("insert into wa_prworknum (cwgname, cgzgradenum, cpsn_num, cdepcode, cday, iworknum) values "
				+ "('G1', '001', 'P1', 'D1', '2026-01-05', 3), ('G1', '001', 'P2', 'D1', '2026-01-05', 2), ('G1', '001', 'P1', 'D1', '2026-01-06', 4)");
			DAPRAmount da = new DAPRAmount(PRType.Collectivity);
			PRTableData td;
			Assert.True(da.GetPRData(out td, "1=0", "", 0, 0).Success);
			// the department last among the fields
			object dept = td.ColFields["cdeptcode"];
			td.ColFields.Remove("cdeptcode");
			td.ColFields.Add(dept);

			// Summed per team and day: G1 gets 100 + 50 = 150 on the 5th and 70 on the 6th without
			// the unaudited 500; G2's February row and G3's grade 002 row are left out.
			Result r = da.CollectPRPay(td.ColFields, "", "001", 2026, 1);
			Assert.True(r.Success, r.ExceptionMsg);
			string[] rows = Rows("select cwgname, cdeptcode, cprdate, EleAmount0001 from wa_prwgamount order by cwgname, cprdate").ToArray();
			Assert.Equal(new[] { "G1|D1|2026-01-05|150", "G1|D1|2026-01-06|70", "G2|D2|2026-01-05|40" }, rows);
			// G2 has been summed for January, so its check is refused.
			Assert.False(da.CheckAmountPay(" and cwgname = 'G2'", "001", 2026, 1).Success);

			// With IsWGAssign set, the rows read back carry iworknum summed from wa_prworknum per
			// team and day, and cwgname as a PRValue with code and name; G2, which has no work
			// numbers, reads 0.00.
			da.IsWGAssign = true;
			r = da.GetPRData(out td, "wa_prwgamount.imonth = 1", "cwgname_code, cprdate asc", 0, 0);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(new[] { "G1 一组 2026-01-05 150.00 5.00", "G1 一组 2026-01-06 70.00 4.00", "G2 二组 2026-01-05 40.00 0.00" },
				td.Cast<PRRowData>().Select(x => ((PRValue)x["cwgname"]).Value + " " + ((PRValue)x["cwgname"]).Display + " " + x["cprdate"] + " " + x["eleamount0001"] + " " + x["iworknum"]).ToArray());

			// Dates of January summaries for the D1 teams (only G1); the test sorts them rather
			// than relying on the order returned.
			string[] dates = da.GetDatesWhenAssByMonth(" wa_prwgamount.imonth = 1 and wa_prworkgroup.cdepcode = 'D1'");
			Assert.Equal(new[] { "2026-01-05", "2026-01-06" }, dates.OrderBy(d => d).ToArray());
		}

		/// <summary>
		/// Yields each row of the query as the four team fields joined by |, formatted by
		/// SummaryTests.Text; the recordset is read as the caller enumerates.
		/// </summary>
		private static IEnumerable<string> Rows(string sql)
		{
			ADODB.Recordset rs = MngDataAccess.ExecuteReader(sql);
			for (; !rs.EOF; rs.MoveNext())
				yield return string.Join("|", new[] { "cwgname", "cdeptcode", "cprdate", "EleAmount0001" }.Select(f => SummaryTests.Text(rs.Fields[f].Value)));
		}
	}

	/// <summary>The host's reference lookup through DARef: code and display text of a typed value, and the owners' departments.</summary>
	public class ReferenceTests : IClassFixture<Database>
	{
		private readonly Database _db;

		/// <summary>
		/// xUnit builds a new instance for each test, so this constructor clears and reseeds the
		/// reference tables before every test even though the fixture is shared.
		/// </summary>
		public ReferenceTests(Database db)
		{
			_db = db;
			_db.Exec("delete from department; delete from hr_hi_person; delete from reason; delete from wa_psn; delete from wa_prworkgroup");
			_db.Exec("insert into department (cDepCode, cDepName) values ('D1', N'一车间'), ('D2', N'二车间')");
			// D has bDepEnd 0, so it is not a last-level department.
			_db.Exec("insert into department (cDepCode, cDepName, bDepEnd) values ('D', N'生产部', 0)");
			_db.Exec("insert into hr_hi_person (cPsn_Num, cPsn_Name, cDept_num) values ('P1', N'张三', 'D1'), ('P2', N'李四', 'D2')");
			// Only reasons of type 14 are expected to be found; R3, of type 5, is refused.
			_db.Exec("insert into reason (cReasonCode, cReasonName, iReasonType) values ('R1', N'合格', 14), ('R2', N'报废', 14), ('R3', N'退货', 5)");
			// P1's pay department here, D2, differs from the admin department D1 in hr_hi_person,
			// and DARef_DepartmentsAndKeys tells the two apart.
			_db.Exec("insert into wa_psn (cGZGradeNum, cPsn_Num, cPsn_Name, cDept_Num, bPRCal) values ('001', 'P1', N'张三', 'D2', 1)");
			_db.Exec("insert into wa_prworkgroup (cwgcode, cwgname, cgzgradenum, cdepcode) values ('G1', N'一组', '001', 'D2')");
		}

		/// <summary>
		/// Returns code|display on success, or ! followed by the error and exception messages;
		/// value is passed by ref and comes back as the display text.
		/// </summary>
		private static string Check(DARef da, string refObject, string value, string limit, bool lastLevel)
		{
			string code;
			Result r = da.CheckRefContent(refObject, ref value, out code, limit, lastLevel);
			return r.Success ? code + "|" + value : "!" + r.ErrMsg + r.ExceptionMsg;
		}

		[Fact]
		public void DARef_CheckRefContent()
		{
			DARef da = new DARef();
			// A value is matched by its code in any case (d1) or by its display text, the table
			// name in any case, with an optional limit clause, and for reason by a part of the
			// name (报 finds R2).
			Assert.Equal("D1|一车间", Check(da, "department", "d1", null, false));
			Assert.Equal("D2|二车间", Check(da, "Department", "二车间", "", true));
			Assert.Equal("P1|张三", Check(da, "hr_hi_person", "张三", "cDept_num = 'D1'", false));
			Assert.Equal("P2|李四", Check(da, "hr_hi_person", "P2", null, false));
			// hr_ct375 rows are not inserted by this class; codes 1, 3, 4 and 99 are expected to
			// be in the database already.
			Assert.Equal("3|系数", Check(da, "hr_ct375", "3", null, true));
			Assert.Equal("1|工作量", Check(da, "hr_ct375", "工作量", "cCodeID <> '2'", false));
			Assert.Equal("R2|报废", Check(da, "reason", "报", null, false));
			string code = "x", empty = "";
			// An empty value passes and sets the code from x to an empty string.
			Assert.True(da.CheckRefContent("department", ref empty, out code, null, false).Success);
			Assert.Equal("", code);

			// the second time from the cache
			_db.Exec("update department set cDepName = N'改名' where cDepCode = 'D1'");
			Assert.Equal("D1|一车间", Check(da, "department", "D1", null, false));
			// A new DARef has its own cache, so it sees the new name.
			Assert.Equal("D1|改名", Check(new DARef(), "department", "D1", null, false));
		}

		[Fact]
		public void DARef_CheckRefContent_Refusals()
		{
			// Code 4 becomes a parent and code 99 hidden: the parent is refused only when just
			// last levels may be chosen, and the hidden code is refused even when any level may be
			// chosen.
			_db.Exec("update hr_ct375 set bChildFlag = 1 where cCodeID = '4'");
			_db.Exec("update hr_ct375 set bHideFlag = 1 where cCodeID = '99'");
			DARef da = new DARef();
			// Check joins ErrMsg and ExceptionMsg, so matching this text also shows that the
			// exception message is empty.
			string none = "!没有这个参照项目的记录: ";
			Assert.Equal(none, Check(da, "department", "D9", null, false));
			// a department with sub-departments only where any level may be chosen
			Assert.Equal(none, Check(da, "department", "生产部", null, true));
			Assert.Equal("D|生产部", Check(da, "department", "生产部", null, false));
			// P2 exists, but the limit to D1 excludes it.
			Assert.Equal(none, Check(da, "hr_hi_person", "李四", "cDept_num = 'D1'", false));
			Assert.Equal(none, Check(da, "hr_ct375", "计分", null, true));
			Assert.Equal("4|计分", Check(da, "hr_ct375", "计分", null, false));
			Assert.Equal(none, Check(da, "hr_ct375", "99", null, false));
			// R3 has reason type 5, not 14.
			Assert.Equal(none, Check(da, "reason", "退货", null, false));
			// An empty reference object gets its own refusal message.
			Assert.Equal("!没有这个内部参照项目", Check(da, "", "D1", null, false));
		}

		[Fact]
		public void DARef_DepartmentsAndKeys()
		{
			DARef da = new DARef();
			// The admin department comes from hr_hi_person, the pay department from wa_psn for the
			// given grade, and a team's department from wa_prworkgroup; an unknown person, grade
			// or team gives an empty string.
			Assert.Equal("D1", da.GetPsnAdminDep("P1"));
			Assert.Equal("", da.GetPsnAdminDep("P9"));
			Assert.Equal("D2", da.GetPsnPayDep("P1", "001"));
			Assert.Equal("", da.GetPsnPayDep("P1", "002"));
			Assert.Equal("D2", da.GetWorkGroupDep("G1"));
			Assert.Equal("", da.GetWorkGroupDep("G9"));
			string key = "", name = "";
			// Fills the key and name column names of the reference table through its ref
			// arguments.
			da.GetRefObjectKeyCode("wa_prworkgroup", ref key, ref name);
			Assert.Equal("cwgcode|cwgname", key + "|" + name);
		}
	}

	/// <summary>Import/export templates of a user (WA_PRXmlImporter).</summary>
	public class XmlImporterTests : IClassFixture<Database>
	{
		/// <summary>
		/// The fixture is requested so that xUnit creates it for this class, but the constructor
		/// keeps no reference to it.
		/// </summary>
		public XmlImporterTests(Database db)
		{
		}

		private static XmlImporter Template(OperateType op, string key, string user, string desc, int type)
		{
			XmlImporter x = new XmlImporter();
			x.Operate = op;
			x.Key = key;
			x.UserID = user;
			x.TableKey = "WA_PRDetail";
			x.Description = desc;
			x.XmlHead = "<head cols='3'/>";
			x.XmlTail = "<tail/>";
			x.Type = type;
			return x;
		}

		[Fact]
		public void DAXmlImporter_Templates()
		{
			DAXmlImporter da = new DAXmlImporter("WA_PRDetail");
			string k1 = Guid.NewGuid().ToString(), k2 = Guid.NewGuid().ToString();
			// User demo gets two import templates (type 0) and one export template (type 1); user
			// other gets one import template.
			Assert.True(da.SaveXmlList(Template(OperateType.Add, k1, "demo", "格式B", 0)).Success);
			Assert.True(da.SaveXmlList(Template(OperateType.Add, k2, "demo", "格式A", 0)).Success);
			Assert.True(da.SaveXmlList(Template(OperateType.Add, Guid.NewGuid().ToString(), "demo", "导出", 1)).Success);
			Assert.True(da.SaveXmlList(Template(OperateType.Add, Guid.NewGuid().ToString(), "other", "格式X", 0)).Success);

			// One user's templates of one type, sorted by description: 格式A comes before 格式B
			// although it was saved later.
			PRTableData list = da.GetXmlList("demo", 0);
			Assert.Equal(new[] { "格式A", "格式B" }, list.Cast<XmlImporter>().Select(x => x.Description).ToArray());
			XmlImporter t = (XmlImporter)list[1];
			Assert.Equal(k1 + "|demo|WA_PRDetail|<head cols='3'/>|<tail/>|0", t.Key + "|" + t.UserID + "|" + t.TableKey + "|" + t.XmlHead + "|" + t.XmlTail + "|" + t.Type);
			// The duplicate check is by description, user and type together.
			Assert.True(da.CheckDescIsRepeat("格式A", "demo", 0));
			Assert.False(da.CheckDescIsRepeat("格式A", "demo", 1));
			Assert.False(da.CheckDescIsRepeat("格式X", "demo", 0));

			// A Modify under the same key replaces the stored description and head.
			t.Operate = OperateType.Modify;
			t.Description = "格式C";
			t.XmlHead = "<head cols='4'/>";
			Assert.True(da.SaveXmlList(t).Success);
			list = da.GetXmlList("demo", 0);
			Assert.Equal(new[] { "格式A|<head cols='3'/>", "格式C|<head cols='4'/>" }, list.Cast<XmlImporter>().Select(x => x.Description + "|" + x.XmlHead).ToArray());

			// Deleting needs only the key; the other import template and the export template stay.
			Assert.True(da.SaveXmlList(Template(OperateType.Del, k2, "demo", "", 0)).Success);
			Assert.Equal(new[] { k1 }, da.GetXmlList("demo", 0).Cast<XmlImporter>().Select(x => x.Key).ToArray());
			Assert.Equal("导出", ((XmlImporter)da.GetXmlList("demo", 1)[0]).Description);
		}
	}
}

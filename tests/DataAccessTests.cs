/*
 * Runs the data-access layer against one database per test class: the Database fixture builds it
 * once, each test writes its own rows through Database.Exec on the host's ADODB connection, and
 * reads them back through MngDataAccess, DAPRPublic or DAWGAssignProcess. Because every test in
 * the class shares that database, some tests remove the rows they add, and expected lists filter
 * out rows another test may have left. The helpers M and NewProcess build Month keys and new
 * process rows from text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVVOLIN.HR.PR.DAL;
using EVVOLIN.HR.PR.Model;
using Xunit;

namespace EVVOLIN.HR.PR.Tests
{
	/// <summary>
	/// Connection handling, the module's state and trial limits, periods and basic lists, on a fresh database.
	/// </summary>
	public class DataAccessTests : IClassFixture<Database>
	{
		private readonly Database _db;

		public DataAccessTests(Database db)
		{
			_db = db;
		}

		[Fact]
		public void MngDataAccess_BothClientsWorkOnTheSameDatabase()
		{
			// The fixture's host login is expected to report user demo.
			Assert.Equal("demo", MngDataAccess.GetCurrentUserID());
			MngDataAccess.ExecuteByVBADO("insert into reason (cReasonCode, cReasonName, iReasonType) values ('R1', N'合格', 14)");
			// The row written over ADODB is read back over SqlClient, and 'r1' finds 'R1', so
			// lookups on this database ignore case.
			Assert.Equal("合格", MngDataAccess.ExecuteScalarByDotNetAdo("select cReasonName from reason where cReasonCode = 'r1'"));
			MngDataAccess.ExecuteByDotNetAdo("insert into reason (cReasonCode, cReasonName, iReasonType) values ('R2', N'报废', 14)");
			SqlCommand cmd = new SqlCommand("select count(0) from reason where iReasonType = @t");
			cmd.Parameters.AddWithValue("@t", 14);
			// count(0) must arrive as a boxed int, because unboxing a long or decimal with (int)
			// throws InvalidCastException; both R1 and R2 have type 14, hence 2.
			Assert.Equal(2, (int)MngDataAccess.ExecuteScalarByDotNetAdo(cmd));
			Assert.Equal("报废", MngDataAccess.ExecuteScalar("select cReasonName from reason where cReasonCode = 'R2'"));
			// A query with no row gives null, while a row holding SQL NULL gives DBNull.Value, so
			// callers can tell the two apart.
			Assert.Null(MngDataAccess.ExecuteScalar("select cReasonName from reason where cReasonCode = 'R9'"));
			Assert.Equal(DBNull.Value, MngDataAccess.ExecuteScalar("select null"));
			// ExecuteReadRow gives the row count, 2 here, and -1 rather than 0 when nothing
			// matches.
			Assert.Equal(2, MngDataAccess.ExecuteReadRow("select * from reason"));
			Assert.Equal(-1, MngDataAccess.ExecuteReadRow("select * from reason where 1 = 0"));
			ADODB.Recordset rs = MngDataAccess.ExecuteReader("select cReasonCode from reason order by cReasonCode");
			// The recordset starts on its first row, R1 in ascending order, and the field name
			// matches despite its case.
			Assert.Equal("R1", rs.Fields["creasoncode"].Value);
			SqlDataReader rd = MngDataAccess.ExecuteReaderByDotNetAdo("select cReasonName from reason order by cReasonCode desc");
			Assert.True(rd.Read());
			// Descending order puts R2 first; Read must come before any value is taken, and the
			// column lookup ignores case too.
			Assert.Equal("报废", rd["creasonname"]);
			rd.Close();
			// The shared SqlClient connection is closed here, yet the next call still reaches the
			// server: a SqlException is expected, not the InvalidOperationException a closed
			// connection gives, so ExecuteByDotNetAdo must open it again.
			MngDataAccess.GetCnn().Close();
			SqlException e = Assert.Throws<SqlException>(() => MngDataAccess.ExecuteByDotNetAdo("select * from no_such_table"));
			// 208 is SQL Server's invalid object name error, passed on as SqlException.Number.
			Assert.Equal(208, e.Number);
		}

		[Fact]
		public void MngDataAccess_InStrAFindsTheTextUpToTheLastCharacterOutsideQuotes()
		{
			// InStrA gives a zero-based position: the ';' of "k=v;" is at 3.
			Assert.Equal(3, MngDataAccess.InStrA("k=v;", ";", 0));
			// The ';' at 4 lies inside double quotes and is passed over; the one at 7 is returned,
			// not the later one at 11.
			Assert.Equal(7, MngDataAccess.InStrA("a=\"x;y\";b=2;c=3", ";", 0));
		}

		[Fact]
		public void DAPRPublic_TrialLimitsStayInForce()
		{
			DAPRPublic pub = new DAPRPublic();
			for (int i = 1; i <= 40; i++)
				_db.Exec("insert into wa_psn (cGZGradeNum, cPsn_Num, cPsn_Name, bPRCal) values ('001', 'T" + i + "', N'人员" + i + "', 1)");
			_db.Exec("insert into wa_psn (cGZGradeNum, cPsn_Num, cPsn_Name, bPRCal) values ('002', 'T1', N'人员1', 1)");
			Assert.True(pub.DemoCheckPsn());
			_db.Exec("insert into wa_psn (cGZGradeNum, cPsn_Num, cPsn_Name, bPRCal) values ('001', 'T41', N'人员41', 1)");
			// A forty-first person under 001 goes over the limit.
			Assert.False(pub.DemoCheckPsn());
			// The shared database would keep these rows, so they are removed before the month
			// checks and before the other tests.
			_db.Exec("delete from wa_psn where cPsn_Num like 'T%'");

			for (int m = 1; m <= 3; m++)
				_db.Exec("insert into WA_PRDetail (ckey, iyear, imonth) values (newid(), 2026, " + m + ")");
			// Three months of detail are within the limit.
			Assert.True(pub.DemoCheckMonth());
			_db.Exec("insert into wa_prassignresult (ckey, iyear, imonth) values (newid(), 2026, 1)");
			// A result row for January, a month already in use, leaves the count of months at
			// three.
			Assert.True(pub.DemoCheckMonth());
			_db.Exec("insert into WA_PRDetail (ckey, iyear, imonth) values (newid(), 2026, 4)");
			// April makes four months, which fails.
			Assert.False(pub.DemoCheckMonth());
			_db.Exec("delete from WA_PRDetail");
			_db.Exec("delete from wa_prassignresult");
		}

		[Fact]
		public void DAPRPublic_YearClosingAndStartDate()
		{
			DAPRPublic pub = new DAPRPublic();
			// Nothing is closed yet, neither the account's year 2026 nor 2027.
			Assert.False(pub.CheckThisYearOver("2026", "001"));
			Assert.False(pub.CheckThisYearOver("2027", "001"));
			// A year counts as closed by the bclosing flag on the PR module's row for that year in
			// ufsystem's ua_account_sub.
			_db.Exec("update ufsystem..ua_account_sub set bclosing = 1 where csub_id = 'PR' and iyear = 2026");
			Assert.True(pub.CheckThisYearOver("2026", "001"));
			// the first year of the account: nothing before it to close
			Assert.True(pub.CheckLastYearOver("2026", "001"));
			// The year before 2027 is 2026, now closed, so this passes; reopening 2026 below makes
			// it fail.
			Assert.True(pub.CheckLastYearOver("2027", "001"));
			_db.Exec("update ufsystem..ua_account_sub set bclosing = 0 where csub_id = 'PR' and iyear = 2026");
			Assert.False(pub.CheckLastYearOver("2027", "001"));
			// Module start dates come back as yyyy-MM-dd text; an unknown module gives an empty
			// string, not null.
			Assert.Equal("2026-01-01", pub.GetStartDate("WA"));
			Assert.Equal("", pub.GetStartDate("XX"));
		}

		[Fact]
		public void DAPRPublic_SettingsAreReadAndWritten()
		{
			DAPRPublic pub = new DAPRPublic();
			Assert.False(pub.PRFromFC());
			// PRFromFC reads the WA setting bPRFromFC in accinformation as the text 'True'; it
			// stays on for the rest of this class.
			_db.Exec("update accinformation set cvalue = 'True' where csysid = 'WA' and cname = 'bPRFromFC'");
			Assert.True(pub.PRFromFC());

			Assert.False(pub.PriceCanModify());
			// Each setter writes its flag, so the next read sees it.
			pub.SetPriceCanModify(true);
			Assert.True(pub.PriceCanModify());
			Assert.False(pub.PRIsStart());
			pub.SetPRStart(true);
			Assert.True(pub.PRIsStart());
			Assert.False(pub.WGIsStart());
			pub.SetWGStart(true);
			Assert.True(pub.WGIsStart());
			pub.SetWGStart(false);
			// Turning WG off again leaves PR started: the two flags are stored apart.
			Assert.False(pub.WGIsStart());
			Assert.True(pub.PRIsStart());
		}

		/// <summary>
		/// Builds a Month key from text; the tests pass months zero-padded, as "03".
		/// </summary>
		private static Month M(string year, string month)
		{
			Month m = new Month();
			m.AccYear = year;
			m.AccMonth = month;
			return m;
		}

		[Fact]
		public void DAPRBaseClass_MonthClosing()
		{
			// Category 101 has iLastYear 2026 and iLastMonth 2.
			_db.Exec("insert into wa_account (cGZGradeNum, cGZGradeName, iLastYear, iLastMonth, dStart_Time, bPRCal) values ('101', N'计件工', 2026, 2, '2026-01-01', 1)");
			DAWGAssignProcess da = new DAWGAssignProcess();
			Assert.True(da.CheckWAAccMonthIsOff(M("2026", "03"), "101").Success);
			Result r = da.CheckWAAccMonthIsOff(M("2026", "02"), "101");
			// February is not after the last closed month, so it is refused; the message shows
			// name(code), then the code again in brackets.
			Assert.False(r.Success);
			Assert.Equal("计件工(101)工资类别[101]的当前月份已经月结，不能再进行计件工资业务处理！", r.ErrMsg);
			// an unknown category is never closed
			Assert.True(da.CheckWAAccMonthIsOff(M("2026", "02"), "999").Success);

			// 2025 is not the year of the host's login, so a month of it is refused.
			r = da.CheckWALastMonthIsOff(M("2025", "03"), "101");
			Assert.False(r.Success);
			Assert.Equal("只能处理当前登录年度的计件工资数据！", r.ErrMsg);
			// March follows February, which is closed.
			Assert.True(da.CheckWALastMonthIsOff(M("2026", "03"), "101").Success);
			// May needs April closed, but only February is; the message names the month before 05
			// as 4, with no padding.
			r = da.CheckWALastMonthIsOff(M("2026", "05"), "101");
			Assert.False(r.Success);
			Assert.Equal("上月(4月)尚未月结，请先进行上月的月末处理！", r.ErrMsg);
		}

		[Fact]
		public void DAPRBaseClass_PeriodsAndLists()
		{
			// Four categories: 002 starts on 15 March, 001 in January, 003 has bPRCal 0, and 998
			// is one more code.
			_db.Exec("insert into wa_account (cGZGradeNum, cGZGradeName, iLastYear, iLastMonth, dStart_Time, bPRCal) values ('002', N'临时工', 2026, 0, '2026-03-15', 1)");
			_db.Exec("insert into wa_account (cGZGradeNum, cGZGradeName, iLastYear, iLastMonth, dStart_Time, bPRCal) values ('001', N'正式工', 2026, 0, '2026-01-01', 1)");
			_db.Exec("insert into wa_account (cGZGradeNum, cGZGradeName, iLastYear, iLastMonth, dStart_Time, bPRCal) values ('003', N'不计件', 2026, 0, '2026-01-01', 0)");
			_db.Exec("insert into wa_account (cGZGradeNum, cGZGradeName, iLastYear, iLastMonth, dStart_Time, bPRCal) values ('998', N'汇总', 2026, 0, '2026-01-01', 1)");
			DAWGAssignProcess da = new DAWGAssignProcess();

			// months from the category's start to the end of the login year, then January and February of the next
			string[] months = da.GetAccMonth("002").Cast<Month>().Select(m => m.AccYear + "-" + m.AccMonth).ToArray();
			// From March 2026: ten months up to December plus two of the next year gives 12.
			Assert.Equal(new[] { "2026-03", "2026-04", "2026-05", "2026-06", "2026-07", "2026-08", "2026-09", "2026-10", "2026-11", "2026-12", "2027-01", "2027-02" }, months);
			// From January: twelve months plus two gives 14.
			Assert.Equal(14, da.GetAccMonth("001").Count);

			// Dates come back without padding; February 2026 has 28 days.
			da.GetAccMonthDate("2026", "2", out string start, out string end);
			Assert.Equal("2026-2-1", start);
			Assert.Equal("2026-2-28", end);

			// Only 001 and 002 are expected, in code order: 003 and 998 are left out, and 101 is
			// filtered because another test in this class may already have added it to the shared
			// database.
			Assert.Equal(new[] { "001 正式工", "002 临时工" }, da.GetGZNum().Cast<GZNum>().Where(g => g.GZCode != "101").Select(g => g.GZCode + " " + g.GZName).ToArray());

			_db.Exec("insert into department (cDepCode, cDepName, bDepEnd) values ('01', N'生产部', 0)");
			_db.Exec("insert into department (cDepCode, cDepName, bDepEnd) values ('0101', N'一车间', 1)");
			// An empty filter lists every department, and bDepEnd comes back as a bool.
			PRTableData deps = da.GetDepartment("");
			Assert.Equal(new[] { "01 生产部 False", "0101 一车间 True" }, deps.Cast<Department>().Select(d => d.DepCode + " " + d.DepName + " " + d.DepEnd).ToArray());
			// The filter is SQL condition text, here keeping the one department with bDepEnd set.
			Assert.Single(da.GetDepartment("bdepend = 1"));

			string code = "", name = "";
			da.GetRefObjectKeyCode("department", ref code, ref name);
			// The reference table's code and name columns are compared lower-cased, so their case
			// does not matter.
			Assert.Equal("cdepcode", code.ToLower());
			Assert.Equal("cdepname", name.ToLower());
		}

		[Fact]
		public void DAPRBaseClass_ImportSettingsXmlIsKeptPerCategoryAndUser()
		{
			DAPRDetail detail = new DAPRDetail(PRType.Individual);
			DAPRPrice price = new DAPRPrice();
			// Nothing is saved yet for this category and user, which gives null.
			Assert.Null(detail.GetXmlSetFromSql("001", "demo"));
			detail.SetXmlSetToSql("001", "demo", "<set a='1'/>");
			price.SetXmlSetToSql("001", "demo", "<price/>");
			detail.SetXmlSetToSql("001", "demo", "<set a='2'/>");
			// A second save under the same key replaces the first, and the price module's XML
			// under the same category and user stays apart from the detail module's.
			Assert.Equal("<set a='2'/>", detail.GetXmlSetFromSql("001", "demo"));
			Assert.Equal("<price/>", price.GetXmlSetFromSql("001", "demo"));
			// Another user sees none of demo's settings.
			Assert.Null(detail.GetXmlSetFromSql("001", "other"));
		}

		private static PRRowData NewProcess(PRTableData td, string group, string type, string amount)
		{
			// The row comes from the table's own template; group and assignment type are reference
			// values set by code, and the amount is text as the grid shows it, thousands separator
			// included.
			PRRowData row = td.GetNewPRRowData();
			((PRValue)row["cwgname"]).Value = group;
			((PRValue)row["cassigntype"]).Value = type;
			row["cassigndate"] = "2026-03-01";
			row["elevariable0001"] = amount;
			row["iyear"] = "2026";
			row["imonth"] = "3";
			return row;
		}

		[Fact]
		public void DAPRBaseClass_RowsOfAModuleTable()
		{
			_db.Exec("insert into wa_prworkgroup (ckey, cwgcode, cwgname) values (newid(), 'G1', N'一组')");
			_db.Exec("insert into wa_prworkgroup (ckey, cwgcode, cwgname) values (newid(), 'G2', N'二组')");
			DAWGAssignProcess da = new DAWGAssignProcess();
			PRTableData td;
			// -1, -1 reads every row; with nothing saved the table is empty but still serves as
			// the template for new rows.
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			Assert.Empty(td);
			td.Add(NewProcess(td, "G1", "0", "100"));
			td.Add(NewProcess(td, "G1", "1", "1,200.50"));
			td.Add(NewProcess(td, "G2", "0", "300"));
			// The three new rows are all saved in one call.
			Result r = da.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);

			Assert.True(da.GetPRData(out td, "", "elevariable0001 desc", -1, -1).Success);
			// Amounts come back with two decimals and separators and sort by value; sorted as
			// text, "300.00" would come before "1,200.50" in descending order.
			Assert.Equal(new[] { "1,200.50", "300.00", "100.00" }, td.Cast<PRRowData>().Select(row => row["elevariable0001"].ToString()).ToArray());
			PRRowData first = (PRRowData)td[0];
			Assert.Equal("G1", ((PRValue)first["cwgname"]).Value);
			// A reference value keeps the code in Value and the referenced name in Display; the
			// first row, type "1", shows as 按月分配.
			Assert.Equal("一组", ((PRValue)first["cwgname"]).Display);
			Assert.Equal("按月分配", ((PRValue)first["cassigntype"]).Display);
			Assert.Equal("2026-03-01", first["cassigndate"].ToString());
			// 'g1' matches the two G1 rows despite its case.
			Assert.Equal(2, da.GetPRDataCount("cwgname = 'g1'"));

			PRTableData page;
			// With both paging arguments 2, the second page of two rows holds only the third row,
			// 100.00.
			Assert.True(da.GetPRData(out page, "", "elevariable0001 desc", 2, 2).Success);
			Assert.Single(page);
			Assert.Equal("100.00", ((PRRowData)page[0])["elevariable0001"].ToString());

			// one call: modify the first, delete the last, add another
			first["elevariable0001"] = "1,250.00";
			((PRValue)first["cwgname"]).Value = "G2";
			first.Operate = OperateType.Modify;
			((PRRowData)td[2]).Operate = OperateType.Del;
			// The 300 row, left as read, is not marked; only the modified, deleted and added rows
			// are.
			td.Add(NewProcess(td, "G2", "0", "50"));
			r = da.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.True(da.GetPRData(out td, "", "elevariable0001", -1, -1).Success);
			// Ascending by value: the new 50, the unmarked 300 and the modified 1,250; the 100 row
			// is gone and the moved row now shows 二组.
			Assert.Equal(new[] { "G2 二组 50.00", "G2 二组 300.00", "G2 二组 1,250.00" },
				td.Cast<PRRowData>().Select(row => ((PRValue)row["cwgname"]).Value + " " + ((PRValue)row["cwgname"]).Display + " " + row["elevariable0001"]).ToArray());
			// With the first row moved to G2 and the other G1 row deleted, no G1 row remains.
			Assert.Equal(0, da.GetPRDataCount("cwgname = 'G1'"));
		}

		[Fact]
		public void DAPRBaseClass_RefreshAssociateItemFillsItFromItsTable()
		{
			_db.Exec("insert into inventory (cInvCode, cInvName, cComUnitCode, bPiece) values ('A1', N'螺丝', N'个', 1)");
			PRField inv = new PRField();
			inv.Code = "cinvcode";
			inv.DataType = 2;
			inv.EleType = 1;
			PRField unit = new PRField();
			unit.Code = "cunit";
			unit.DataType = 2;
			unit.EleType = 5;
			unit.AssEle = "cinvcode";
			unit.AssTable = "hr_v_inventory";
			unit.AssItem = "cComUnitCode";
			PRFields flds = new PRFields();
			flds.Add(inv);
			flds.Add(unit);
			PRTableData td = new PRTableData("cinvcode");
			foreach (string code in new[] { "A1", "ZZ" })
			{
				PRRowData row = new PRRowData();
				row["cinvcode"] = code;
				row["cunit"] = "?";
				td.Add(row);
			}
			// cunit is filled from hr_v_inventory.cComUnitCode through the row's cinvcode: A1
			// finds 个, while ZZ finds nothing and its old "?" becomes an empty string.
			new DAWGAssignProcess().RefreshAssociateItem(flds, ref td);
			Assert.Equal("个", ((PRRowData)td[0])["cunit"]);
			Assert.Equal("", ((PRRowData)td[1])["cunit"]);

			// by a numeric element as the grid shows it ("1,002.00"), into a decimal item that keeps its fraction
			_db.Exec("insert into hr_sys_setdict (cTableCode, vMainKey, vDisplayItem) values ('sfc_moroutingreport', 'MoSeq', 'MoCode')");
			// sfc_moroutingreport is entered in hr_sys_setdict with MoSeq as its main key.
			_db.Exec("insert into sfc_moroutingreport (MoCode, MoSeq, QualifiedQty) values ('MO1', 1002, 12.5)");
			PRField seq = new PRField();
			seq.Code = "imoseq";
			seq.DataType = 4;
			seq.EleType = 1;
			PRField qty = new PRField();
			qty.Code = "nqty";
			qty.DataType = 4;
			qty.EleType = 5;
			qty.AssEle = "imoseq";
			qty.AssTable = "sfc_moroutingreport";
			qty.AssItem = "QualifiedQty";
			flds = new PRFields();
			flds.Add(seq);
			flds.Add(qty);
			PRRowData moRow = new PRRowData();
			moRow["imoseq"] = "1,002.00";
			moRow["nqty"] = "0";
			td = new PRTableData("imoseq");
			td.Add(moRow);
			// The key "1,002.00" has to be read as 1002 to find the row, and the quantity 12.5
			// keeps its fraction.
			new DAWGAssignProcess().RefreshAssociateItem(flds, ref td);
			Assert.Equal(12.5m, Convert.ToDecimal(moRow["nqty"]));
			moRow["nqty"] = "0";
			// The single-row form, given the key field, fills the quantity the same way.
			new DAWGAssignProcess().RefreshAssociateItem(flds, ref moRow, seq);
			Assert.Equal(12.5m, Convert.ToDecimal(moRow["nqty"]));
		}
	}
}

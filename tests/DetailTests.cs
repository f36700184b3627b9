/*
 * Tests the piece-rate price table and the individual and team detail data classes against one
 * shared fixture database. The constructor seeds reference data once, then empties the price and
 * detail tables before every test. Tests build rows with NewPrice, NewDetail, BatchElements and
 * BatchFields, save or query them through DAPRPrice and DAPRDetail, and compare the results as
 * strings produced by Show. Some tests write to shared state such as cached calculation SQL,
 * machines or temp tables, and they put that state back themselves.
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
	/// The piece-rate price table and the piece-work details: entry, prices, calculation, batch entry and quantities
	/// from manufacturing, on a fresh database with a text data element, a price, two quantities and the amount formula.
	/// </summary>
	public class DetailTests : IClassFixture<Database>
	{
		/// <summary>
		/// Fixture database shared by every test of the class, used for raw SQL seeding and for
		/// checking stored values directly.
		/// </summary>
		private readonly Database _db;

		/// <summary>
		/// xUnit builds a new instance for each test, so this runs before every test, while the
		/// fixture database lives across all of them.
		/// </summary>
		public DetailTests(Database db)
		{
			_db = db;
			// The price element doubles as a marker that seeding already ran, so Setup runs at
			// most once per fixture database.
			if (Convert.ToInt32(_db.Scalar("select count(0) from wa_prelement where cEleItemCode = 'ElePrice0001'")) == 0)
				Setup();
			// each test starts from an empty price table and empty details
			_db.Exec("delete from wa_prprice; delete from wa_prdetail; delete from wa_prwgdetail");
		}

		/// <summary>
		/// Builds an element marked used and as an Add, so SavePRField inserts it. Length is fixed
		/// at 16. Data type 4 gets 2 decimals, which is why EleLength reads back as "1,200.00" in
		/// later tests.
		/// </summary>
		private static PRElement Ele(string code, string name, int eleType, int dataType, int order, string manufacture)
		{
			PRElement e = new PRElement();
			e.Code = code;
			e.Name = name;
			e.EleType = eleType;
			e.DataType = dataType;
			e.DataLength = 16;
			e.DataDec = dataType == 4 ? 2 : 0;
			e.Manufacture = manufacture;
			e.IsUsed = 1;
			e.DisplayOrder = order;
			e.Operate = OperateType.Add;
			return e;
		}

		/// <summary>
		/// Seeds the reference data the tests rely on. P4 has bPRCal 0 and is left out of the
		/// department's people in Detail_PeopleAndTeamsOfADepartmentAndTheTeamsDates. Only A1 and
		/// A2 get routings.
		/// </summary>
		private void Setup()
		{
			_db.Exec("insert into department (cDepCode, cDepName) values ('01', N'一车间'), ('02', N'二车间')");
			_db.Exec("insert into hr_hi_person (cPsn_Num, cPsn_Name, cDept_num) values ('P1', N'张三', '01'), ('P2', N'李四', '01'), ('P3', N'王五', '02'), ('P4', N'赵六', '01')");
			_db.Exec("insert into wa_psn (cGZGradeNum, cPsn_Num, cPsn_Name, cDept_Num, bPRCal) values ('001', 'P1', N'张三', '01', 1), ('001', 'P2', N'李四', '01', 1), ('001', 'P3', N'王五', '02', 1), ('001', 'P4', N'赵六', '01', 0)");
			_db.Exec("insert into wa_dept (cGZGradeNum, cDept_Num) values ('001', '01'), ('001', '02')");
			_db.Exec("insert into inventory (cInvCode, cInvName, bPiece) values ('A1', N'螺丝', 1), ('A2', N'螺母', 1), ('A3', N'包装', 0)");
			_db.Exec("insert into sfc_operation (OpCode, Description) values ('OP1', N'车削'), ('OP2', N'打磨')");
			// routings: A1 OP1 (0010), OP2 (0020); A2 OP2 (0010)
			_db.Exec("insert into bas_part (InvCode) values ('A1'), ('A2')");
			// The next two inserts refer to routings and parts by ids 1 and 2, which match only
			// because the identity values start at 1 on the fresh database.
			_db.Exec("insert into sfc_prouting (VersionEffDate, VersionEndDate) values ('2026-01-01', '2099-12-31'), ('2026-01-01', '2099-12-31')");
			_db.Exec("insert into sfc_proutingpart (PRoutingId, PartId) values (1, 1), (2, 2)");
			_db.Exec("insert into sfc_proutingdetail (PRoutingId, OperationId, OpSeq) values (1, 1, '0010'), (1, 2, '0020'), (2, 2, '0010')");
			// G1 has a begin date and an empty end date, and G2 has both dates null. These feed
			// the default dates checked by GetTeamStartEndDate.
			_db.Exec("insert into wa_prworkgroup (cwgcode, cwgname, cgzgradenum, cdepcode, cbegindate, cenddate) values ('G1', N'一组', '001', '01', '2026-01-01', ''), ('G2', N'二组', '001', '02', null, null)");

			PRFields eles = new PRFields();
			eles.Add(Ele("EleGrade", "等级", 1, 2, 24, ""));
			eles.Add(Ele("EleLength", "长度", 1, 4, 26, ""));
			eles.Add(Ele("ElePrice0001", "单价", 2, 4, 30, ""));
			// The quantity elements carry reason codes: EleQty0001 sums R1 quantities and
			// EleQty0002 sums R2 and R3, as the manufacturing test shows (10+5=15 and 2+1=3).
			eles.Add(Ele("EleQty0001", "合格数量", 3, 4, 32, "R1"));
			eles.Add(Ele("EleQty0002", "废品数量", 3, 4, 34, "R2;R3"));
			// All five elements are saved in one call, and the formula item eleamount0001 is read
			// back only afterwards.
			Result r = new DAPRElement().SavePRField(eles);
			Assert.True(r.Success, r.ExceptionMsg);
			// the amount is price x quantity, per row (no aggregate), for people and teams
			DAPRItem daItem = new DAPRItem();
			PRFields items;
			Assert.True(daItem.GetPRField(out items).Success);
			PRItem amount = (PRItem)items["eleamount0001"];
			// Every formula of the item is rewritten, so the same expression serves both the
			// individual and the team form.
			foreach (Formula f in amount.Formulas)
			{
				((HRQueryDefine.clsNormalQuery)f.QueryItem).vStatContent = "ElePrice0001 * EleQty0001";
				((HRQueryDefine.clsNormalQuery)f.QueryItem).iStatWay = HRRptDBWrap.eumRptGatherDataType.eumGatherAll;
			}
			// Without marking the item as modified, SavePRField would not write the new formulas.
			amount.Operate = OperateType.Modify;
			r = daItem.SavePRField(items);
			Assert.True(r.Success, r.ExceptionMsg);
		}

		// ------------------------------------------------------------------ price table

		private static PRRowData NewPrice(PRTableData td, string inv, string proc, string grade, string price)
		{
			// Inventory and procedure are set through PRValue.Value, which holds the code; the
			// names are looked up on read. An empty string leaves that element blank.
			PRRowData row = td.GetNewPRRowData();
			((PRValue)row["cinvcode"]).Value = inv;
			((PRValue)row["cprocedureid"]).Value = proc;
			row["elegrade"] = grade;
			row["eleprice0001"] = price;
			td.Add(row);
			return row;
		}

		private static string Show(PRRowData row, params string[] codes)
		{
			// A PRValue cell contributes its Value (the code) and any other cell its string form.
			// A blank value leaves a double space, for example "A2 OP1  0.90" when the grade is
			// empty.
			return string.Join(" ", codes.Select(c => row[c] is PRValue v ? v.Value : Convert.ToString(row[c])));
		}

		[Fact]
		public void PriceTable_AddModifyDeleteAndRead()
		{
			DAPRPrice da = new DAPRPrice();
			PRTableData td;
			Assert.True(da.GetPRData(out td).Success);
			// The count is taken after the constructor has cleared the table, so the later check
			// depends only on rows added here.
			int before = td.Count;
			NewPrice(td, "A2", "OP2", "", "0.80");
			NewPrice(td, "A2", "OP1", "", "0.90");
			NewPrice(td, "A2", "", "B", "0.70");
			Result r = da.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);

			// Sorting by price descending gives 0.90, 0.80, 0.70. td[0] is then A2/OP1 and td[2]
			// is the blank-procedure B row.
			Assert.True(da.GetPRData(out td, "wa_prprice.cinvcode = 'A2'", "eleprice0001 desc").Success);
			Assert.Equal(new[] { "A2 OP1  0.90", "A2 OP2  0.80", "A2  B 0.70" }, td.Cast<PRRowData>().Select(x => Show(x, "cinvcode", "cprocedureid", "elegrade", "eleprice0001")).ToArray());
			// Display carries the names looked up from inventory and sfc_operation, while Value
			// keeps the codes.
			Assert.Equal("螺母", ((PRValue)((PRRowData)td[0])["cinvcode"]).Display);
			Assert.Equal("车削", ((PRValue)((PRRowData)td[0])["cprocedureid"]).Display);

			((PRRowData)td[0])["eleprice0001"] = "1.05";
			((PRRowData)td[0]).Operate = OperateType.Modify;
			((PRRowData)td[2]).Operate = OperateType.Del;
			// td[0] is modified to 1.05 and td[2] deleted, so two of the three new rows remain.
			r = da.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.True(da.GetPRData(out td).Success);
			Assert.Equal(before + 2, td.Count);
			// In ascending order the modified OP1 row (1.05) now comes after OP2 (0.80).
			Assert.True(da.GetPRData(out td, "wa_prprice.cinvcode = 'A2'", "eleprice0001").Success);
			Assert.Equal(new[] { "A2 OP2 0.80", "A2 OP1 1.05" }, td.Cast<PRRowData>().Select(x => Show(x, "cinvcode", "cprocedureid", "eleprice0001")).ToArray());
		}

		private static PRFields BatchElements(string invs, string procs, bool withSeq)
		{
			PRFields eles;
			Assert.True(new DAPRElement().GetPRField(out eles).Success);
			PRElement inv = (PRElement)eles["cinvcode"];
			inv.SelByBatch = true;
			inv.FilterValue = invs;
			PRElement proc = (PRElement)eles["cprocedureid"];
			proc.SelByBatch = true;
			proc.FilterValue = procs;
			((PRElement)eles["iwpid"]).SelByBatch = withSeq;
			return eles;
		}

		[Fact]
		public void PriceTable_GetBatchPriceOneRowPerCombination()
		{
			DAPRPrice da = new DAPRPrice();
			PRTableData td;
			// With the last argument false the choices are crossed: 2 inventories x 2 procedures =
			// 4 rows, each with its own key and a price of 0.00.
			Result r = da.GetBatchPrice(BatchElements("A1;A2", "OP1;OP2", false), out td, false);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(new[] { "A1 OP1", "A1 OP2", "A2 OP1", "A2 OP2" }, td.Cast<PRRowData>().Select(x => Show(x, "cinvcode", "cprocedureid")).OrderBy(x => x).ToArray());
			Assert.Equal(4, td.Cast<PRRowData>().Select(x => x.Key).Distinct().Count());
			Assert.All(td.Cast<PRRowData>(), x => Assert.Equal("0.00", Convert.ToString(x["eleprice0001"])));

			// by routing: each inventory with the procedures of its routing, and their sequence numbers
			r = da.GetBatchPrice(BatchElements("A1;A2", "", true), out td, true);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(new[] { "A1 OP1 10", "A1 OP2 20", "A2 OP2 10" }, td.Cast<PRRowData>().Select(x => Show(x, "cinvcode", "cprocedureid", "iwpid")).OrderBy(x => x).ToArray());
			Assert.Equal("打磨", ((PRValue)td.Cast<PRRowData>().First(x => ((PRValue)x["cinvcode"]).Value == "A2")["cprocedureid"]).Display);

			// a numeric element chosen by batch: the value as written, thousands separator included
			PRFields eles = BatchElements("A1", "OP1", false);
			((PRElement)eles["elelength"]).SelByBatch = true;
			((PRElement)eles["elelength"]).FilterValue = "1,200";
			r = da.GetBatchPrice(eles, out td, false);
			Assert.True(r.Success, r.ExceptionMsg);
			// The written "1,200" comes back formatted with the element's two decimals.
			Assert.Equal("A1 OP1 1,200.00", Show((PRRowData)Assert.Single(td), "cinvcode", "cprocedureid", "elelength"));
		}

		[Fact]
		public void PriceTable_UpdateByFormulaSetsTheColumnOfTheGivenRows()
		{
			DAPRPrice da = new DAPRPrice();
			PRTableData td;
			Assert.True(da.GetPRData(out td).Success);
			NewPrice(td, "A2", "OP1", "", "1.00");
			NewPrice(td, "A2", "OP2", "", "2.00");
			NewPrice(td, "A2", "", "", "3.00");
			Assert.True(da.SavePRData(td).Success);
			// Only the two rows that name a procedure are read, so the blank-procedure row is not
			// handed to UpdateByFormula.
			Assert.True(da.GetPRData(out td, "wa_prprice.cinvcode = 'A2' and isnull(wa_prprice.cprocedureid, '') <> ''", "").Success);
			Assert.Equal(2, td.Count);
			PRField price = (PRField)td.ColFields["eleprice0001"];
			// 1.00*1.5+0.25=1.75 and 2.00*1.5+0.25=3.25, while the row not given keeps 3.00,
			// giving 1.75, 3.00, 3.25 in ascending order.
			Result r = da.UpdateByFormula(price, "ElePrice0001 * 1.5 + 0.25", td);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.True(da.GetPRData(out td, "wa_prprice.cinvcode = 'A2'", "eleprice0001").Success);
			Assert.Equal(new[] { "1.75", "3.00", "3.25" }, td.Cast<PRRowData>().Select(x => Convert.ToString(x["eleprice0001"])).ToArray());
		}

		// ------------------------------------------------------------------ details

		private static PRRowData NewDetail(PRTableData td, string psn, string inv, string proc, string grade, string price, string qty)
		{
			// The person code goes both into cpsn_num and into the name cell's Value, whose
			// display name is resolved on read. Department, date, year, month and category are
			// fixed.
			PRRowData row = td.GetNewPRRowData();
			row["cpsn_num"] = psn;
			((PRValue)row["cpsn_name"]).Value = psn;
			((PRValue)row["cdeptcode"]).Value = "01";
			row["cprdate"] = "2026-03-05";
			((PRValue)row["cinvcode"]).Value = inv;
			((PRValue)row["cprocedureid"]).Value = proc;
			row["elegrade"] = grade;
			row["eleprice0001"] = price;
			row["eleqty0001"] = qty;
			row["iyear"] = "2026";
			row["imonth"] = "3";
			row["cgzgradenum"] = "001";
			td.Add(row);
			return row;
		}

		[Fact]
		public void Detail_SaveReadAndAudit()
		{
			DAPRDetail da = new DAPRDetail(PRType.Individual);
			PRTableData td;
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			NewDetail(td, "P1", "A1", "OP1", "", "1.50", "10");
			NewDetail(td, "P1", "A1", "OP2", "", "1.20", "4");
			NewDetail(td, "P2", "A2", "OP2", "", "0.80", "5");
			Result r = da.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);
			// each row saved gets its own record number
			Assert.Equal(3, Convert.ToInt32(_db.Scalar("select count(distinct irecordid) from wa_prdetail")));

			// Ordering by quantity descending puts the 10 row first, and quantities read back with
			// two decimals.
			Assert.True(da.GetPRData(out td, "wa_prdetail.cpsn_num = 'P1'", "eleqty0001 desc", -1, -1).Success);
			Assert.Equal(new[] { "P1 A1 OP1 1.50 10.00", "P1 A1 OP2 1.20 4.00" }, td.Cast<PRRowData>().Select(x => Show(x, "cpsn_num", "cinvcode", "cprocedureid", "eleprice0001", "eleqty0001")).ToArray());
			PRRowData first = (PRRowData)td[0];
			Assert.Equal("张三", ((PRValue)first["cpsn_name"]).Display);
			Assert.Equal("一车间", ((PRValue)first["cdeptcode"]).Display);
			Assert.Equal("2026-03-05", first["cprdate"].ToString());

			first["eleqty0001"] = "12";
			first.Operate = OperateType.Modify;
			((PRRowData)td[1]).Operate = OperateType.Del;
			// The first P1 row becomes 12 and the second is deleted, so one P1 row and one P2 row
			// remain.
			r = da.SavePRData(td);
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(2, da.GetPRDataCount("1=1"));

			// Audit sets bisaudit on the rows matching the condition, and passing false with "1=1"
			// clears it on all rows.
			da.Audit(true, "cpsn_num = 'P1'");
			Assert.True(da.GetPRData(out td, "", "cpsn_num", -1, -1).Success);
			Assert.Equal(new[] { "P1 12.00 True", "P2 5.00 False" }, td.Cast<PRRowData>().Select(x => Show(x, "cpsn_num", "eleqty0001", "bisaudit")).ToArray());
			da.Audit(false, "1=1");
			Assert.Equal(0, Convert.ToInt32(_db.Scalar("select count(0) from wa_prdetail where bisaudit = 1")));
		}

		[Fact]
		public void Detail_GetPriceTakesTheMatchingPriceRowABlankElementMatchesAny()
		{
			// Three A1 price rows: OP1 with a blank grade at 1.5, a blank procedure and grade at
			// 1.2, and OP1 with grade A at 2.
			_db.Exec("insert into wa_prprice (ckey, cinvcode, cprocedureid, elegrade, eleprice0001) values "
				+ "(newid(), 'A1', 'OP1', '', 1.5), (newid(), 'A1', '', '', 1.2), (newid(), 'A1', 'OP1', 'A', 2)");
			DAPRDetail da = new DAPRDetail(PRType.Individual);
			PRTableData td;
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			PRRowData[] rows = {
				NewDetail(td, "P1", "A1", "OP1", "A", "", "1"),
				NewDetail(td, "P1", "A1", "OP1", "B", "", "1"),
				NewDetail(td, "P1", "A1", "OP2", "", "", "1"),
				NewDetail(td, "P1", "A2", "OP1", "", "9", "1") };
			List<string> got = new List<string>();
			foreach (PRRowData row in rows)
			{
				PRRowData rd = row;
				Result r = da.GetPrice(ref rd, td.ColFields);
				got.Add(r.Success + " " + rd["eleprice0001"] + " " + r.ErrMsg);
			}
			// Grade A matches the 2.00 row exactly. Grade B falls to the blank-grade rows, and of
			// the two the one naming OP1 (1.50) is taken. OP2 matches only the blank-procedure row
			// (1.20). A2 matches nothing, so the call fails and the given 9 is reset to 0.00, with
			// the person and date in the message.
			Assert.Equal(new[] { "True 2.00 ", "True 1.50 ", "True 1.20 ", "False 0.00 人员[P1]在2026-03-05的计件记录没有找到对应的计件单价！" }, got.ToArray());

			// a team's row
			DAPRDetail team = new DAPRDetail(PRType.Collectivity);
			Assert.True(team.GetPRData(out td, -1, -1).Success);
			PRRowData t = td.GetNewPRRowData();
			((PRValue)t["cwgname"]).Value = "G1";
			((PRValue)t["cwgname"]).Display = "一组";
			t["cprdate"] = "2026-03-06";
			((PRValue)t["cinvcode"]).Value = "A2";
			Result tr = team.GetPrice(ref t, td.ColFields);
			Assert.False(tr.Success);
			// A team's message names the team by its display name rather than its code.
			Assert.Equal("班组[一组]在2026-03-06的计件记录没有找到对应的计件单价！", tr.ErrMsg);
			Assert.Equal("0.00", t["eleprice0001"]);
			((PRValue)t["cinvcode"]).Value = "A1";
			Assert.True(team.GetPrice(ref t, td.ColFields).Success);
			// With no procedure on the team row, only the blank-procedure A1 row matches, giving
			// 1.20.
			Assert.Equal("1.20", t["eleprice0001"]);
		}

		[Fact]
		public void Detail_CalculateComputesTheFormulaOfUnauditedRowsAndCachesItsSql()
		{
			DAPRDetail da = new DAPRDetail(PRType.Individual);
			PRTableData td;
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			NewDetail(td, "P1", "A1", "OP1", "", "1.50", "10");
			NewDetail(td, "P2", "A1", "OP2", "", "2.00", "3");
			NewDetail(td, "P3", "A2", "OP2", "", "4.00", "5");
			Assert.True(da.SavePRData(td).Success);
			// P3 is audited before calculation, so its amount must stay untouched.
			da.Audit(true, "cpsn_num = 'P3'");
			Assert.True(da.GetPRData(out td, "wa_prdetail.cpsn_num in ('P1', 'P3')", "cpsn_num", -1, -1).Success);

			PRFields items;
			Assert.True(new DAPRItem().GetPRField(out items).Success);
			// Only P1 and P3 are in td: P1 gets 1.50*10=15.00, P3 stays 0.00 because it is
			// audited, and P2 is never computed.
			Result r = da.Calculate(items, ref td);
			Assert.True(r.Success, r.ErrMsg + r.ExceptionMsg);
			// the rows given come back recalculated; an audited row and a row not given keep their amount
			Assert.Equal(new[] { "P1 15.00", "P3 0.00" }, td.Cast<PRRowData>().Select(x => Show(x, "cpsn_num", "eleamount0001")).OrderBy(x => x).ToArray());
			Assert.Equal(0m, Convert.ToDecimal(_db.Scalar("select isnull(EleAmount0001, 0) from wa_prdetail where cpsn_num = 'P2'")));
			// The generated statement is stored in wa_prqueryresult under class '0107' and key
			// EleAmount0001, and it is limited to unaudited rows.
			string cached = Convert.ToString(_db.Scalar("select csql from wa_prqueryresult where cqueryclass = '0107' and ckey = 'EleAmount0001'"));
			Assert.StartsWith("select WA_PRDetail.ckey,", cached);
			Assert.Contains(" as vCalculate into WA_PRCalculateTmp from ", cached);
			Assert.EndsWith(" where WA_PRDetail.bisaudit = 0 ", cached);
			// The team class '11W01' was not calculated here, so its cached statement stays empty.
			Assert.Equal("", _db.Scalar("select csql from wa_prqueryresult where cqueryclass = '11W01'"));

			// the next calculation runs the cached statement, not the formula
			_db.Exec("update wa_prqueryresult set nContent = N'0' where cqueryclass = '0107'");
			_db.Exec("update wa_prdetail set eleqty0001 = 4 where cpsn_num = 'P1'");
			da = new DAPRDetail(PRType.Individual);
			Assert.True(da.GetPRData(out td, "", "cpsn_num", -1, -1).Success);
			Assert.True(new DAPRItem().GetPRField(out items).Success);
			r = da.Calculate(items, ref td);
			Assert.True(r.Success, r.ErrMsg + r.ExceptionMsg);
			// P1 now gives 1.50*4=6.00 and P2 gives 2.00*3=6.00, while audited P3 keeps 0.00.
			Assert.Equal(new[] { "P1 6.00", "P2 6.00", "P3 0.00" }, td.Cast<PRRowData>().Select(x => Show(x, "cpsn_num", "eleamount0001")).OrderBy(x => x).ToArray());
			// Restores the formula and clears the cached SQL, because the fixture database is
			// shared with the other tests.
			_db.Exec("update wa_prqueryresult set nContent = N'ElePrice0001 * EleQty0001', cSql = '' where ckey = 'EleAmount0001'");
		}

		[Fact]
		public void Detail_PeopleAndTeamsOfADepartmentAndTheTeamsDates()
		{
			// Category 001, department 01 returns P1 and P2; P4 is left out.
			PRTableData people = new DAPRDetail(PRType.Individual).GetPayDepPsn("001", "01");
			Assert.Equal(new[] { "P1 张三", "P2 李四" }, people.Cast<PRRowData>().Select(x => x["cpsn_num"] + " " + x["cpsn_name"]).OrderBy(x => x).ToArray());
			DAPRDetail team = new DAPRDetail(PRType.Collectivity);
			PRTableData teams = team.GetPayDepPsn("001", "02");
			Assert.Equal(new[] { "G2 二组" }, teams.Cast<PRRowData>().Select(x => x["cwgcode"] + " " + x["cwgname"]).ToArray());

			string start, end;
			// G1's empty end date comes back as 2099-12-31 and G2's null begin as 1900-01-01. An
			// unknown team leaves both outputs empty.
			team.GetTeamStartEndDate("G1", out start, out end);
			Assert.Equal("2026-01-01 2099-12-31", start + " " + end);
			team.GetTeamStartEndDate("G2", out start, out end);
			Assert.Equal("1900-01-01 2099-12-31", start + " " + end);
			team.GetTeamStartEndDate("G9", out start, out end);
			Assert.Equal(" ", start + " " + end);
		}

		[Fact]
		public void Detail_PriceFoundByANumericElementOfAThousandOrMore()
		{
			// Two A1 price rows differ only in length: 1200 at 6.5 and 800 at 4.
			_db.Exec("insert into wa_prprice (ckey, cinvcode, elelength, eleprice0001) values (newid(), 'A1', 1200, 6.5), (newid(), 'A1', 800, 4)");
			DAPRDetail da = new DAPRDetail(PRType.Individual);
			PRTableData td;
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			NewDetail(td, "P1", "A1", "", "", "", "3")["elelength"] = "1200";
			Assert.True(da.SavePRData(td).Success);
			// read back as "1,200.00", and so handed to GetPrice, directly and from batch entry
			Assert.True(da.GetPRData(out td, "", "", -1, -1).Success);
			PRRowData rd = (PRRowData)Assert.Single(td);
			// The length handed to GetPrice is the formatted "1,200.00", and it still matches the
			// 1200 price row.
			Result r = da.GetPrice(ref rd, td.ColFields);
			Assert.True(r.Success, r.ErrMsg);
			Assert.Equal("1,200.00 6.50", Show(rd, "elelength", "eleprice0001"));
			PRFields eles = BatchFields(td, "P1", "2026-03-10", "A1");
			((PRField)eles["elelength"]).SelByImport = true;
			((PRField)eles["elelength"]).DefaultValue = "1200";
			// A batch default of "1200" and the grid form "1,200" both lead to the 6.50 price row.
			r = da.GetBatchDetailData(eles, out td, false, "001", "2026", "3");
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal("1,200.00 6.50", Show((PRRowData)Assert.Single(td), "elelength", "eleprice0001"));
			// the default as the grid shows it, with its thousands separator
			((PRField)eles["elelength"]).DefaultValue = "1,200";
			r = da.GetBatchDetailData(eles, out td, false, "001", "2026", "3");
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal("1,200.00 6.50", Show((PRRowData)Assert.Single(td), "elelength", "eleprice0001"));
		}

		// ------------------------------------------------------------------ batch entry

		private static PRFields BatchFields(PRTableData td, string people, string date, string invs)
		{
			// Changes td.ColFields in place and returns that same collection. People and
			// inventories are semicolon-separated codes, and inventories are chosen by import.
			PRFields eles = td.ColFields;
			((PRField)eles["cpsn_name"]).DefaultValue = people;
			((PRField)eles["cprdate"]).DefaultValue = date;
			PRField inv = (PRField)eles["cinvcode"];
			inv.SelByImport = true;
			inv.DefaultValue = invs;
			return eles;
		}

		[Fact]
		public void Batch_NewRowsForTheChosenPeopleAndElementsWithTheirPrices()
		{
			_db.Exec("insert into wa_prprice (ckey, cinvcode, cprocedureid, elegrade, eleprice0001) values (newid(), 'A1', '', '', 1.2), (newid(), 'A2', 'OP2', '', 0.8)");
			DAPRDetail da = new DAPRDetail(PRType.Individual);
			PRTableData td;
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			PRFields eles = BatchFields(td, "P1;P3", "2026-03-10", "A1;A2");
			// Two people x two inventories = 4 rows. The department comes from each person, so P3
			// gets 02. A1 takes 1.20 from its blank-procedure price, and A2 gets 0.00 because its
			// only price needs OP2.
			Result r = da.GetBatchDetailData(eles, out td, false, "001", "2026", "3");
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(new[] { "P1 01 2026-03-10 A1 1.20 2026 3", "P1 01 2026-03-10 A2 0.00 2026 3", "P3 02 2026-03-10 A1 1.20 2026 3", "P3 02 2026-03-10 A2 0.00 2026 3" },
				td.Cast<PRRowData>().Select(x => Show(x, "cpsn_num", "cdeptcode", "cprdate", "cinvcode", "eleprice0001", "iyear", "imonth")).OrderBy(x => x).ToArray());
			Assert.All(td.Cast<PRRowData>(), x => Assert.Equal(OperateType.Add, x.Operate));

			// from the price table: one row per person and price row
			r = da.GetBatchDetailData(BatchFields(td, "P2", "2026-03-11", ""), out td, true, "001", "2026", "3");
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(new[] { "P2 A1  1.20", "P2 A2 OP2 0.80" }, td.Cast<PRRowData>().Select(x => Show(x, "cpsn_num", "cinvcode", "cprocedureid", "eleprice0001")).OrderBy(x => x).ToArray());
			Assert.True(da.SavePRData(td).Success);
			Assert.Equal(2, da.GetPRDataCount("cpsn_num = 'P2' and cprdate = '2026-03-11'"));
		}

		[Fact]
		public void Batch_MoreThan500RowsIsRefused()
		{
			// 3 people x 3 inventories x 56 machines = 504 rows
			_db.Exec("insert into eq_eqdata (cEQCode, cEQName) values " + string.Join(",", Enumerable.Range(1, 56).Select(i => "('E" + i + "', N'设备" + i + "')")));
			DAPRDetail da = new DAPRDetail(PRType.Individual);
			PRTableData td;
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			PRFields eles = BatchFields(td, "", "2026-03-10", "");
			((PRField)eles["ceqcode"]).SelByImport = true;
			Result r = da.GetBatchDetailData(eles, out td, false, "001", "2026", "3");
			// The machines are deleted before the assertions, so a failing assertion does not
			// leave them for other tests.
			_db.Exec("delete from eq_eqdata");
			Assert.False(r.Success);
			Assert.Equal("本次生成的记录数为504条，超过了500条的上限，请缩小选择范围！", r.ErrMsg);
			// A refused batch returns no table at all.
			Assert.Null(td);
			((PRField)eles["ceqcode"]).SelByImport = false;
			// Without machines the same empty choices give 3 x 3 = 9 rows.
			r = da.GetBatchDetailData(eles, out td, false, "001", "2026", "3");
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(9, td.Count);
		}

		// ------------------------------------------------------------------ quantities from manufacturing

		[Fact]
		public void Manufacture_OneRowPerPersonDateOrderProcedureAndInventoryWithQuantitiesByReason()
		{
			// Reporting lines are grouped by date, person, order, order line, operation sequence
			// and inventory. Quantities are summed per reason code into the element whose reason
			// list contains it.
			string cols = "insert into sfc_moroutingreport (DocDate, EmployCode, MDeptCode, MoCode, MoSeq, OpSeq, InvCode, OpCode, Description, QualifiedQty, QualifiedReasonCode, RefusedQty, RefusedReasonCode, ScrapQty, ScrapReasonCode) values ";
			_db.Exec(cols
				+ "('2026-03-02', 'P1', '01', 'MO001', 1, '0010', 'A1', 'OP1', N'车削', 10, 'R1', 2, 'R2', 1, 'R3'),"
				+ "('2026-03-02', 'P1', '01', 'MO001', 1, '0010', 'A1', 'OP1', N'车削', 5, 'R1', 0, null, 0, null),"
				+ "('2026-03-02', 'P1', '01', 'MO001', 1, '0020', 'A1', 'OP2', N'打磨', 4, 'R1', 0, null, 0, null),"
				+ "('2026-03-03', 'P2', '01', 'MO002', 1, '0010', 'A2', 'OP2', N'打磨', 8, 'R1', 1, 'R2', 0, null),"
				// a department outside the category: the person's own; a department not allowed; out of the date or order range
				+ "('2026-03-05', 'P2', '09', 'MO003', 2, '0010', 'A1', 'OP1', N'车削', 7, 'R1', 0, null, 0, null),"
				+ "('2026-03-03', 'P3', '02', 'MO002', 1, '0010', 'A2', 'OP2', N'打磨', 6, 'R1', 0, null, 0, null),"
				+ "('2026-04-01', 'P1', '01', 'MO001', 1, '0010', 'A1', 'OP1', N'车削', 9, 'R1', 0, null, 0, null),"
				+ "('2026-03-05', 'P1', '01', 'MO009', 1, '0010', 'A1', 'OP1', N'车削', 9, 'R1', 0, null, 0, null)");
			DAPRDetail da = new DAPRDetail(PRType.Individual);
			PRTableData td;
			Assert.True(da.GetPRData(out td, -1, -1).Success);
			string param = "<ufinterface roottag='Param'><Param><Item Code='StartPrDate' Value='2026-03-01'/><Item Code='EndPrDate' Value='2026-03-31'/>"
				+ "<Item Code='StartMOCode' Value='MO001'/><Item Code='EndMOCode' Value='MO005'/></Param></ufinterface>";
			// The department clause allows only 01, and the XML sets the date range and the order
			// range. The last argument is the base name of the temp tables the call creates.
			ADODB.Recordset rs = da.GetDataFromManufacture(td.ColFields, "001", "2026", "3", " in (N'01')", param, "WA_PRMOTmp");
			List<string> rows = new List<string>();
			for (; !rs.EOF; rs.MoveNext())
				rows.Add(string.Join(" ", new[] { "cprdate", "cpsn_num", "cpsn_name", "cdeptcode_code", "cpoid", "iporowid", "iwpid", "cinvcode_code", "cinvcode", "cprocedureid_code", "cprocedureid", "eleqty0001", "eleqty0002" }
					.Select(c => Convert.ToString(rs.Fields[c].Value))));
			// The two MO001/0010 lines merge into 15 qualified plus 2+1=3 rejected. The line from
			// department 09 appears under P2's own department 01. P3's department 02, the April
			// date and MO009 are all left out.
			Assert.Equal(new[] {
				"2026-03-02 P1 张三 01 MO001 1 0010 A1 螺丝 OP1 车削 15 3",
				"2026-03-02 P1 张三 01 MO001 1 0020 A1 螺丝 OP2 打磨 4 0",
				"2026-03-03 P2 李四 01 MO002 1 0010 A2 螺母 OP2 打磨 8 1",
				"2026-03-05 P2 李四 01 MO003 2 0010 A1 螺丝 OP1 车削 7 0" }, rows.OrderBy(x => x).ToArray());

			// The call leaves numbered temp tables behind, and DropTmpTableFromManufacture removes
			// the base table and its numbered companions.
			Assert.NotNull(_db.Scalar("select object_id('WA_PRMOTmp3')"));
			da.DropTmpTableFromManufacture("WA_PRMOTmp");
			Assert.Equal(0, Convert.ToInt32(_db.Scalar("select isnull(object_id('WA_PRMOTmp'), 0) + isnull(object_id('WA_PRMOTmp2'), 0) + isnull(object_id('WA_PRMOTmp3'), 0)")));
		}
	}
}

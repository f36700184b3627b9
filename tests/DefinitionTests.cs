/*
 * Checks the definition side of the module on one database per test class: DefinitionTests covers
 * piece-rate elements and the field rules shared by all definitions, and ItemDefinitionTests
 * covers formula items, work-group items and the query-centre wrapper. Each test builds
 * definitions with Element, Item or SetFormula, saves them in one SavePRField call carrying add,
 * modify and delete marks, and then reads what the save left in the dictionary and system tables.
 * DefinitionAsserts turns those traces into short strings, so one assert covers every list table
 * at once. Tests use distinct codes, and several remove the detail rows they insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOLIN.HR.PR.DAL;
using EVVOLIN.HR.PR.Model;
using HRQueryDefine;
using HRRptDBWrap;
using Xunit;

namespace EVVOLIN.HR.PR.Tests
{
	/// <summary>Reads a fresh database's dictionary, columns and rows for the definition tests.</summary>
	public static class DefinitionAsserts
	{
		/// <summary>
		/// Packs definitions into the PRFields list that SavePRField takes.
		/// </summary>
		public static PRFields Fields(params PRFieldBaseClass[] flds)
		{
			PRFields list = new PRFields();
			foreach (PRFieldBaseClass f in flds)
				list.Add(f);
			return list;
		}

		/// <summary>The hr_sys_itemdict row of the item in each table, as "name/type/show order" ("-" when none).</summary>
		public static string[] Dict(Database db, string code, params string[] tables)
		{
			// No row makes Scalar give null, which ?? turns into "-"; a row with a NULL part makes
			// the whole T-SQL concatenation NULL, which comes back as DBNull and prints as an
			// empty string.
			return tables.Select(t => (db.Scalar("select vItemName + '/' + cast(iItemType as nvarchar(5)) + '/' + cast(iShowOrder as nvarchar(10)) from hr_sys_itemdict where cTableCode = '"
				+ t + "' and cItemCode = '" + code + "'") ?? "-").ToString()).ToArray();
		}

		/// <summary>Which of the tables have the column.</summary>
		public static string[] Columns(Database db, string code, params string[] tables)
		{
			// COLUMNPROPERTY gives NULL when the table or column does not exist, so only the
			// tables holding the column are kept, in the order given.
			return tables.Where(t => db.Scalar("select columnproperty(object_id('" + t + "'), '" + code + "', 'PRECISION')") != DBNull.Value).ToArray();
		}

		public static string[] Column(string sql, string name)
		{
			List<string> values = new List<string>();
			// Walks the recordset to its end and collects one field of each row as text, in the
			// query's order.
			for (ADODB.Recordset rs = MngDataAccess.ExecuteReader(sql); !rs.EOF; rs.MoveNext())
				values.Add(rs.Fields[name].Value.ToString());
			return values.ToArray();
		}
	}

	/// <summary>
	/// Piece-rate elements (DAPRElement) and the field rules under every definition (DAPRFieldBaseClass), on a fresh database.
	/// </summary>
	public class DefinitionTests : IClassFixture<Database>
	{
		/// <summary>
		/// A saved data element gets a dictionary row and a column in each of these lists.
		/// </summary>
		private static readonly string[] _elementTables = { "wa_prprice", "wa_prdetail", "wa_prwgdetail" };
		/// <summary>
		/// A numeric quantity element reaches all four tables, a text one only the first two.
		/// </summary>
		private static readonly string[] _quantityTables = { "wa_prdetail", "wa_prwgdetail", "wa_pramounttotal", "wa_prwgamount" };
		private readonly Database _db;

		public DefinitionTests(Database db)
		{
			_db = db;
		}

		// as the element-setting window builds a new element
		private static PRElement Element(string code, string name, int eleType, int dataType, int length, int dec, string refObject, int order)
		{
			PRElement e = new PRElement();
			e.Code = code;
			e.Name = name;
			e.EleType = eleType;
			e.DataType = dataType;
			e.DataLength = length;
			e.DataDec = dec;
			e.RefObject = refObject;
			e.IsUsed = 1;
			e.DisplayOrder = order;
			// -1 leaves the element without an association; the listings treat only an AssID above
			// zero as associated.
			e.AssID = -1;
			e.Operate = OperateType.Add;
			return e;
		}

		private int AddAssociate(string table, string item, string ele)
		{
			_db.Exec("insert into wa_prassociate (cAssTable, cAssItem, cAssSql, cAssEle) values ('" + table + "', '" + item + "', '', '" + ele + "')");
			// The new row's id is taken as the largest, which relies on ids growing and on no
			// other insert in between.
			return Convert.ToInt32(_db.Scalar("select max(id) from wa_prassociate"));
		}

		[Fact]
		public void DAPRElement_AddModifyAndDeleteInOneSave()
		{
			// The first is element type 1 with data type 9 and refObject department; the second is
			// type 2, numeric with 16 digits and 4 decimals.
			Result r = new DAPRElement().SavePRField(DefinitionAsserts.Fields(
				Element("EleData0001", "班次", 1, 9, 12, 0, "department", 24),
				Element("ElePrice0001", "单价", 2, 4, 16, 4, "", 26)));
			Assert.True(r.Success, r.ExceptionMsg);
			// The price gets the same row, 单价/4/26, in each of the three lists, and a column in
			// each.
			Assert.Equal(new[] { "单价/4/26", "单价/4/26", "单价/4/26" }, DefinitionAsserts.Dict(_db, "ElePrice0001", _elementTables));
			Assert.Equal(_elementTables, DefinitionAsserts.Columns(_db, "ElePrice0001", _elementTables));

			// the host reads the elements back, changes one, deletes one and adds an associated one
			PRFields all;
			// Codes come back lower-cased as keys, whatever case they were saved with.
			Assert.True(new DAPRElement().GetPRField("celeitemcode like 'Ele%'", out all).Success);
			PRElement shift = (PRElement)all["eledata0001"];
			PRElement price = (PRElement)all["eleprice0001"];
			Assert.Equal("班次 9 12 department 1", shift.Name + " " + shift.DataType + " " + shift.DataLength + " " + shift.RefObject + " " + shift.IsUsed);
			shift.Name = "生产部门";
			shift.Operate = OperateType.Modify;
			price.Operate = OperateType.Del;
			PRElement unit = Element("EleData0002", "计量单位", 5, 2, 35, 0, "", 28);
			unit.AssID = AddAssociate("hr_v_inventory", "cComUnitCode", "cinvcode");
			// One save carries a modify, a delete and an add.
			r = new DAPRElement().SavePRField(DefinitionAsserts.Fields(shift, price, unit));
			Assert.True(r.Success, r.ExceptionMsg);

			Assert.True(new DAPRElement().GetPRField("celeitemcode like 'Ele%'", out all).Success);
			// Only the two data elements remain, and the associated one lists as table.item<-key
			// element.
			Assert.Equal(new[] { "eledata0001 生产部门 1 ", "eledata0002 计量单位 5 hr_v_inventory.cComUnitCode<-cinvcode" },
				all.Cast<PRElement>().Select(e => e.Code + " " + e.Name + " " + e.EleType + " " + (e.AssID > 0 ? e.AssTable + "." + e.AssItem + "<-" + e.AssEle : "")).ToArray());
			// Voucher item rows: the reference element has four business IDs, the associated text
			// element six, the deleted price none.
			Assert.Equal(new[] { "WA01", "WA03", "WA05", "WA07" }, DefinitionAsserts.Column("select cBusinessID from hr_bd_voucheritem where cItemCode = 'EleData0001' order by cBusinessID", "cBusinessID"));
			Assert.Equal(new[] { "WA01", "WA02", "WA03", "WA05", "WA06", "WA07" }, DefinitionAsserts.Column("select cBusinessID from hr_bd_voucheritem where cItemCode = 'EleData0002' order by cBusinessID", "cBusinessID"));
			Assert.Empty(DefinitionAsserts.Column("select cBusinessID from hr_bd_voucheritem where cItemCode = 'ElePrice0001'", "cBusinessID"));
			// Scalar has to return a boxed int, since a boxed long 0 would not equal the int 0
			// here.
			Assert.Equal(0, _db.Scalar("select count(0) from wa_prelement where cEleItemCode = 'ElePrice0001'"));
			// the reference element's code column, once per list and language, under its new name
			Assert.Equal(new[] { "wa_prdetail 生产部门编码 27", "wa_prprice 生产部门编码 27", "wa_prwgdetail 生产部门编码 27" },
				DefinitionAsserts.Column("select distinct cKey + ' ' + cCaption + ' ' + cast(iColPos as nvarchar(5)) as c from aa_columndic_base where cFld = 'EleData0001_code' order by c", "c"));
			// Nine rows but three distinct list/caption/position strings, so three rows per list,
			// each caption following the rename as 生产部门编码.
			Assert.Equal(9, _db.Scalar("select count(0) from aa_columndic_base where cFld = 'EleData0001_code'"));
			// The rename reaches every dictionary row, while type 9 and order 24 stay.
			Assert.Equal(new[] { "生产部门/9/24", "生产部门/9/24", "生产部门/9/24" }, DefinitionAsserts.Dict(_db, "EleData0001", _elementTables));
			Assert.Equal(new[] { "计量单位/2/28", "计量单位/2/28", "计量单位/2/28" }, DefinitionAsserts.Dict(_db, "EleData0002", _elementTables));
			Assert.Equal(new[] { "-", "-", "-" }, DefinitionAsserts.Dict(_db, "ElePrice0001", _elementTables));
			Assert.Equal(_elementTables, DefinitionAsserts.Columns(_db, "EleData0002", _elementTables));
			// The deleted price keeps neither a dictionary row nor a column.
			Assert.Empty(DefinitionAsserts.Columns(_db, "ElePrice0001", _elementTables));

			_db.Exec("insert into department (cDepCode, cDepName) values ('01', N'一车间')");
			_db.Exec("insert into wa_prprice (ckey, cinvcode, EleData0001, EleData0002) values (newid(), 'A1', '01', N'件')");
			PRTableData td;
			// Reading prices after the change: the reference column comes back as a PRValue with
			// code and department name, the associated text as a plain string.
			r = new DAPRPrice().GetPRData(out td);
			Assert.True(r.Success, r.ExceptionMsg);
			PRRowData row = td.Cast<PRRowData>().Single(x => "件".Equals(x["eledata0002"]));
			Assert.Equal("01 一车间", ((PRValue)row["eledata0001"]).Value + " " + ((PRValue)row["eledata0001"]).Display);
			// The dropped price column is no longer a key of the row.
			Assert.False(row.ContainsKey("eleprice0001"));

			// The standard order lists the fixed key elements, then the reference element, each
			// descending; the text and deleted elements are not in it.
			Assert.Equal("cinvcode desc,cprocedureid desc,ceqcode desc,iwpid desc,cpoid desc,iporowid desc,eledata0001 desc", new DAPRElement().GetElementStantardOrder());
		}

		[Fact]
		public void DAPRElement_FailedStepRollsBackTheWholeSave()
		{
			// the second element's code is taken: its row can't be written, so nothing of the first may stay
			PRElement fresh = Element("EleData0009", "新要素", 1, 2, 20, 0, "", 40);
			PRElement taken = Element("cinvcode", "存货二", 1, 9, 60, 0, "hr_v_inventory", 12);
			Result r = new DAPRElement().SavePRField(DefinitionAsserts.Fields(fresh, taken));
			Assert.False(r.Success);
			// The message carries the failing statement, double space included, so changing that
			// statement's spacing breaks this check.
			Assert.Contains("insert into  wa_prelement", r.ExceptionMsg);
			// Neither dictionary rows nor columns of EleData0009 survive the failed save.
			Assert.Equal(new[] { "-", "-", "-" }, DefinitionAsserts.Dict(_db, "EleData0009", _elementTables));
			Assert.Empty(DefinitionAsserts.Columns(_db, "EleData0009", _elementTables));
			// The existing cinvcode dictionary row is unchanged.
			Assert.Equal(new[] { "存货/9/12" }, DefinitionAsserts.Dict(_db, "cinvcode", "wa_prprice"));
		}

		[Fact]
		public void DAPRElement_QuantityElementsKeepTheAmountTablesOnlyWhenNumeric()
		{
			PRElement qty = Element("EleQuantity0001", "合格数量", 3, 4, 16, 2, "", 30);
			// The field set here is stored in wa_prelement's cManufactureFld, as checked below.
			qty.ManuFactureFld = "QualifiedQty";
			PRElement reason = Element("EleQuantity0002", "合格原因", 3, 2, 20, 0, "", 32);
			reason.ManuFactureFld = "QualifiedReasonCode";
			Result r = new DAPRElement().SavePRField(DefinitionAsserts.Fields(qty, reason));
			Assert.True(r.Success, r.ExceptionMsg);
			// The numeric quantity of 16 digits and 2 decimals gets a dictionary row in all four
			// tables.
			Assert.Equal(new[] { "合格数量/4/30", "合格数量/4/30", "合格数量/4/30", "合格数量/4/30" }, DefinitionAsserts.Dict(_db, "EleQuantity0001", _quantityTables));
			// The text quantity gets rows in the two detail tables only; the amount tables get
			// nothing.
			Assert.Equal(new[] { "合格原因/2/32", "合格原因/2/32", "-", "-" }, DefinitionAsserts.Dict(_db, "EleQuantity0002", _quantityTables));
			Assert.Equal("QualifiedReasonCode", _db.Scalar("select cManufactureFld from wa_prelement where cEleItemCode = 'EleQuantity0002'"));

			// a text quantity has no amount columns to change or drop
			reason.Name = "合格原因码";
			reason.Operate = OperateType.Modify;
			qty.Operate = OperateType.Del;
			// Renaming the text quantity and deleting the numeric one succeeds in one save, though
			// the text one has nothing in the amount tables.
			r = new DAPRElement().SavePRField(DefinitionAsserts.Fields(reason, qty));
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(new[] { "合格原因码/2/32", "合格原因码/2/32", "-", "-" }, DefinitionAsserts.Dict(_db, "EleQuantity0002", _quantityTables));
			Assert.Equal(new[] { "-", "-", "-", "-" }, DefinitionAsserts.Dict(_db, "EleQuantity0001", _quantityTables));
			// The numeric quantity's columns go with it from all four tables.
			Assert.Empty(DefinitionAsserts.Columns(_db, "EleQuantity0001", _quantityTables));

			reason.Operate = OperateType.Del;
			r = new DAPRElement().SavePRField(DefinitionAsserts.Fields(reason));
			Assert.True(r.Success, r.ExceptionMsg);
			// Deleting the text quantity drops its two detail columns.
			Assert.Empty(DefinitionAsserts.Columns(_db, "EleQuantity0002", _quantityTables));
			Assert.Equal(0, _db.Scalar("select count(0) from wa_prelement where cEleItemCode like 'EleQuantity%'"));
		}

		[Fact]
		public void DAPRElement_ElementUsedInPriceIsRefused()
		{
			PRFields eles;
			Assert.True(new DAPRElement().GetPRField("celeitemcode in ('iwpid', 'cpoid')", out eles).Success);
			PRElement wpid = (PRElement)eles["iwpid"], poid = (PRElement)eles["cpoid"];
			Assert.True(new DAPRElement().ElementUsedInPrice(wpid).Success);
			_db.Exec("insert into wa_prprice (ckey, iwpid, cpoid) values (newid(), 3, '')");
			// A price row with iwpid 3 makes iwpid count as used, so the check fails.
			Assert.False(new DAPRElement().ElementUsedInPrice(wpid).Success);
			// The same row's blank cpoid does not count as a use of cpoid.
			Assert.True(new DAPRElement().ElementUsedInPrice(poid).Success);
			// The row is removed, leaving no price row for later tests.
			_db.Exec("delete from wa_prprice where iwpid = 3");
		}

		[Fact]
		public void DAPRElement_ReasonsManufacturingStartAndAssociation()
		{
			_db.Exec("insert into reason (cReasonCode, cReasonName, iReasonType) values ('Q1', N'料废', 14), ('X1', N'其他', 1)");
			// Only reasons of type 14 are listed; X1, of type 1, is left out.
			Assert.Equal(new[] { "Q1 料废" }, new DAPRElement().GetReason().Cast<Reason>().Select(x => x.ReasonCode + " " + x.ReasonName).ToArray());

			Assert.False(new DAPRElement().FCIsStart());
			_db.Exec("update accinformation set cvalue = '2026-01-01' where csysid = 'fc' and cname = 'dFCFirstDate'");
			// FC counts as started once dFCFirstDate under fc holds a date.
			Assert.True(new DAPRElement().FCIsStart());

			_db.Exec("insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, iItemType, iItemLen, iItemDec, vReferenceObj) values ('hr_v_inventory', 'cComUnitCode', N'计量单位', 2, 35, 0, '')");
			PRElement ele = Element("EleData0005", "单位", 5, 2, 35, 0, "", 50);
			ele.AssID = AddAssociate("hr_v_inventory", "cComUnitCode", "cinvcode");
			int type, len, dec;
			string refObject;
			// The association gives its key element, cinvcode, and the associated item's type,
			// length, decimals and reference object from hr_sys_itemdict: 2, 35, 0 and an empty
			// string.
			Assert.Equal("cinvcode", new DAPRElement().GetElementAssociateEle(ele, out type, out len, out dec, out refObject));
			Assert.Equal("2 35 0 ", type + " " + len + " " + dec + " " + refObject);
			ele.AssID = 999;
			Assert.Equal("", new DAPRElement().GetElementAssociateEle(ele, out type, out len, out dec, out refObject));
			// An association id with no row gives an empty key element and type -1.
			Assert.Equal(-1, type);
		}

		[Fact]
		public void DAPRFieldBaseClass_NamesCodesAndUse()
		{
			DAPRElement da = new DAPRElement();
			// elements are checked against items, items against everything else
			Assert.False(da.CheckFieldNameIsRepeat(Element("EleData0006", "计件工资", 1, 2, 20, 0, "", 60)).Success);
			Assert.True(da.CheckFieldNameIsRepeat(Element("EleData0006", "班次号", 1, 2, 20, 0, "", 60)).Success);
			PRItem item = new PRItem();
			item.Name = "存货";
			item.EleType = 4;
			// 存货 is the name the dictionary already holds for cinvcode, so both an item and a
			// work-group item with it are refused.
			Assert.False(da.CheckFieldNameIsRepeat(item).Success);
			WGItem wg = new WGItem();
			wg.Name = "存货";
			wg.EleType = 6;
			Assert.False(da.CheckFieldNameIsRepeat(wg).Success);

			string code;
			Assert.True(da.GetPRFieldCode("ieletype = 4", out code).Success);
			Assert.Equal("0001", code);
			Assert.True(da.GetPRFieldCode("ieletype = 7", out code).Success);
			// In this database the codes match the existing serials: one amount item,
			// eleamount0001, gives "0001", and the two variables give "0002".
			Assert.Equal("0002", code);

			PRFields flds;
			Assert.True(new DAPRItem().GetPRField(out flds).Success);
			PRItem amount = (PRItem)flds["eleamount0001"];
			// The item counts as unused until a detail row holds a value for it.
			Assert.True(da.FieldUsedInDetail(amount).Success);
			_db.Exec("insert into wa_prwgdetail (ckey, EleAmount0001, iyear, imonth) values (newid(), 5, 2026, 1)");
			Assert.False(da.FieldUsedInDetail(amount).Success);
			Assert.True(new DAWGItem().GetPRField(" and ieletype = 7 order by iDisplayOrder", out flds).Success);
			WGItem variable = (WGItem)flds["elevariable0002"];
			Assert.True(da.FieldUsedInDetail(variable).Success);
			_db.Exec("insert into wa_prassignprocess (ckey, EleVariable0002, iyear, imonth) values (newid(), 8, 2026, 1)");
			// A value in wa_prassignprocess marks the variable as used.
			Assert.False(da.FieldUsedInDetail(variable).Success);
			// Both detail tables are emptied in one batch.
			_db.Exec("delete from wa_prwgdetail; delete from wa_prassignprocess");
		}
	}

	/// <summary>
	/// Items with formulas (DAPRItem), work-group items (DAWGItem) and the query-centre wrapper (DAHRQuery), on a fresh database.
	/// </summary>
	public class ItemDefinitionTests : IClassFixture<Database>
	{
		/// <summary>
		/// Each amount item gets a dictionary row and a column in these four tables.
		/// </summary>
		private static readonly string[] _itemTables = { "wa_prdetail", "wa_prwgdetail", "wa_pramounttotal", "wa_prwgamount" };
		/// <summary>
		/// One condition, cdeptcode = 01, in the query centre's condition XML.
		/// </summary>
		private const string _dept01 = "<Conditions><Item Field=\"cdeptcode\" Operator=\"=\" Value=\"01\"/></Conditions>";
		private readonly Database _db;

		public ItemDefinitionTests(Database db)
		{
			_db = db;
		}

		private static PRItem Item(string code, string name, int dataType, int order)
		{
			PRItem item = new PRItem();
			item.Code = code;
			item.Name = name;
			item.EleType = 4;
			item.DataType = dataType;
			// Numeric items get 16 digits with 2 decimals, others 20 with none.
			item.DataLength = dataType == 4 ? 16 : 20;
			item.DataDec = dataType == 4 ? 2 : 0;
			item.RefObject = "";
			item.IsUsed = 1;
			item.DisplayOrder = order;
			item.Operate = OperateType.Add;
			return item;
		}

		// as the item window sets a formula: the query centre's query object for the query class
		private static Formula SetFormula(DAPRItem da, PRItem item, string queryClass, string content, eumRptGatherDataType statWay, string xml)
		{
			// The formula key is the query class followed by the item code, as
			// "0107eleamount0002"; the query object is new, so its content, statistics way and
			// condition XML are only what is set here.
			Formula f = item.GetFormula(queryClass + item.Code);
			clsNormalQuery q = da.GetNewClsNormalQuery();
			q.vClsCode = queryClass;
			q.vStatContent = content;
			q.iStatWay = statWay;
			q.vXml = xml;
			f.QueryItem = q;
			f.CalculateOrder = 1;
			return f;
		}

		private static string[] Formulas()
		{
			// One string per formula row: class, key, statistics way, condition XML id and
			// content; a formula without condition XML has id -1.
			return DefinitionAsserts.Column("select cQueryClass + ' ' + cKey + ' ' + cast(iStatWay as nvarchar(2)) + ' ' + cast(iXmlID as nvarchar(5)) + ' ' + nContent as f from wa_prqueryresult where cKey = 'eleamount0002' order by cQueryClass", "f");
		}

		[Fact]
		public void DAPRItem_ItemWithFormulasIsSavedListedModifiedAndDeleted()
		{
			DAPRItem da = new DAPRItem();
			PRFields items;
			Assert.True(da.GetPRField(out items).Success);
			PRItem item = Item("eleamount0002", "加班工资", 4, 2);
			Formula detail = SetFormula(da, item, "0107", "EleAmount0001 * 2", eumRptGatherDataType.eumGatherManySum, _dept01);
			SetFormula(da, item, "11W01", "EleAmount0001 + 1", eumRptGatherDataType.eumGatherManyMax, "");
			// Checking the types also fills SqlPart, whose data type here is numeric.
			Result r = da.CheckQueryDataType(item);
			Assert.True(r.Success, r.ErrMsg);
			Assert.Equal(eumRptDataType.eumNumeric, ((clsSqlPart)detail.SqlPart).iDataType);

			r = da.SavePRField(DefinitionAsserts.Fields(item));
			Assert.True(r.Success, r.ExceptionMsg);
			// ManySum is stored as 0 and ManyMax as 2; the 0107 formula's condition went to
			// hr_bd_queryxml as id 1.
			Assert.Equal(new[] { "0107 eleamount0002 0 1 EleAmount0001 * 2", "11W01 eleamount0002 2 -1 EleAmount0001 + 1" }, Formulas());
			Assert.Equal(_dept01, _db.Scalar("select nXml from hr_bd_queryxml where iID = 1"));
			Assert.Equal(new[] { "WA01", "WA02", "WA03" }, DefinitionAsserts.Column("select cBusinessID from hr_bd_voucheritem where cItemCode = 'eleamount0002' order by cBusinessID", "cBusinessID"));
			// Display order 2 is stored as show order 5002 in every table.
			Assert.Equal(new[] { "加班工资/4/5002", "加班工资/4/5002", "加班工资/4/5002", "加班工资/4/5002" }, DefinitionAsserts.Dict(_db, "eleamount0002", _itemTables));
			Assert.Equal(_itemTables, DefinitionAsserts.Columns(_db, "eleamount0002", _itemTables));

			// the same object reads the items again after its save
			Assert.True(da.GetPRField(out items).Success);
			// The same object, read again, lists the new item after eleamount0001.
			Assert.Equal(new[] { "eleamount0001", "eleamount0002" }, items.Cast<PRItem>().Select(i => i.Code).ToArray());
			PRItem saved = (PRItem)items["eleamount0002"];
			// Reading back rebuilds each query object: the 0107 formula's XML yields one
			// condition, cdeptcode=01, and the other formula has none.
			Assert.Equal(new[] { "0107 EleAmount0001 * 2 eumGatherManySum 1 cdeptcode=01", "11W01 EleAmount0001 + 1 eumGatherManyMax 0 " },
				saved.Formulas.Cast<Formula>().OrderBy(f => f.QueryClass).Select(f =>
				{
					clsNormalQuery q = (clsNormalQuery)f.QueryItem;
					return f.QueryClass + " " + f.Content + " " + q.iStatWay + " " + q.CondItems.Count + " "
						+ string.Join(",", q.CondItems.Cast<clsCondItem>().Select(c => c.Field + c.Operator + c.Value));
				}).ToArray());
			// the saved formula with its filter, as the calculation asks the query centre for it
			Formula stored = saved.GetFormula("0107eleamount0002");
			clsSqlPart part = new DAHRQuery().GetQueryItem(ref stored);
			// The content is qualified with wa_prdetail and wrapped in sum for ManySum, and the
			// condition value becomes the Unicode literal N'01'.
			Assert.Equal("sum(wa_prdetail.EleAmount0001 * 2) | wa_prdetail | (wa_prdetail.cdeptcode = N'01')", part.strSelect + " | " + part.strFrom + " | " + part.strWhere);

			saved.Name = "加班计件工资";
			saved.Operate = OperateType.Modify;
			// Replace touches only the Value, turning 01 into 02.
			SetFormula(da, saved, "0107", "EleAmount0001 * 3", eumRptGatherDataType.eumGatherManySum, _dept01.Replace("01", "02"));
			r = new DAPRItem().SavePRField(DefinitionAsserts.Fields(saved));
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(new[] { "0107 eleamount0002 0 1 EleAmount0001 * 3", "11W01 eleamount0002 2 -1 EleAmount0001 + 1" }, Formulas());
			// One condition XML row remains: the changed formula's XML replaced its old one.
			Assert.Equal(new[] { _dept01.Replace("01", "02") }, DefinitionAsserts.Column("select nXml from hr_bd_queryxml", "nXml"));
			Assert.Equal(new[] { "加班计件工资/4/5002", "加班计件工资/4/5002", "加班计件工资/4/5002", "加班计件工资/4/5002" }, DefinitionAsserts.Dict(_db, "eleamount0002", _itemTables));

			Assert.True(new DAPRItem().GetPRField(out items).Success);
			saved = (PRItem)items["eleamount0002"];
			saved.Operate = OperateType.Del;
			// The item is read again, and one delete save removes all that the add created.
			r = new DAPRItem().SavePRField(DefinitionAsserts.Fields(saved));
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Empty(Formulas());
			Assert.Equal(0, _db.Scalar("select count(0) from hr_bd_queryxml"));
			Assert.Equal(0, _db.Scalar("select count(0) from wa_prelement where cEleItemCode = 'eleamount0002'"));
			Assert.Equal(0, _db.Scalar("select count(0) from hr_bd_voucheritem where cItemCode = 'eleamount0002'"));
			Assert.Equal(new[] { "-", "-", "-", "-" }, DefinitionAsserts.Dict(_db, "eleamount0002", _itemTables));
			Assert.Empty(DefinitionAsserts.Columns(_db, "eleamount0002", _itemTables));
		}

		[Fact]
		public void DAPRItem_FormulaOfTheWrongTypeIsRefused()
		{
			DAPRItem da = new DAPRItem();
			(int type, string formula, string message)[] cases =
			{
				(4, "max(cprdate)", "的公式返回值必须是数值型！"),
				(3, "EleAmount0001", "的公式返回值必须是整数型！"),
				(2, "max(cprdate)", "的公式返回值必须是字符型！"),
				(9, "getdate()", "的公式返回值必须是参照编码！"),
			};
			// Each formula's result type differs from the item's data type 4, 3, 2 or 9, and the
			// message is the item name followed by the type required.
			foreach (var c in cases)
			{
				PRItem item = Item("eleamount0003", "项目" + c.type, c.type, 3);
				Formula f = SetFormula(da, item, "0107", c.formula, eumRptGatherDataType.eumGatherAll, "");
				Result r = da.CheckQueryDataType(item);
				Assert.False(r.Success, c.formula);
				Assert.Equal("项目" + c.type + c.message, r.ErrMsg);
				// the refused formula is cleared for the window
				Assert.Null(f.SqlPart);
				// The content is emptied while the query object itself stays.
				Assert.Equal("", ((clsNormalQuery)f.QueryItem).vStatContent);
			}
			PRItem count = Item("eleamount0003", "件数", 3, 3);
			SetFormula(da, count, "11W01", "cwgname", eumRptGatherDataType.eumGatherManyCnt, "");
			// A ManyCnt count is accepted for an integer item even though cwgname is text.
			Assert.True(da.CheckQueryDataType(count).Success);
			PRItem group = Item("eleamount0003", "班组", 9, 3);
			SetFormula(da, group, "11W01", "cwgname", eumRptGatherDataType.eumGatherAll, "");
			// A reference item accepts cwgname taken as it is.
			Assert.True(da.CheckQueryDataType(group).Success);
		}

		[Fact]
		public void DAWGItem_AssignItemsAndVariablesAreSavedAndChecked()
		{
			DAWGItem da = new DAWGItem();
			PRFields items;
			// Two assign items and two variables are there from the start, ordered by element type
			// and then display order.
			Assert.True(da.GetPRField(" order by iEleType, iDisplayOrder", out items).Success);
			Assert.Equal(new[] { "eleassign0001 6 11", "eleassign0008 6 18", "elevariable0001 7 11", "elevariable0002 7 12" },
				items.Cast<WGItem>().Select(i => i.Code + " " + i.EleType + " " + i.DisplayOrder).ToArray());
			// Precision is kept as text.
			Assert.Equal("班组计件工资分配到个人的金额 1", ((WGItem)items["eleassign0001"]).Memo + " " + ((WGItem)items["eleassign0001"]).Precision);

			WGItem bonus = new WGItem { Code = "EleAssign0009", Name = "奖金", EleType = 6, DataType = 4, DataLength = 16, DataDec = 2, RefObject = "", IsUsed = 1, DisplayOrder = 20, Memo = "分配奖金", Precision = "2", Operate = OperateType.Add };
			WGItem rate = new WGItem { Code = "EleVariable0003", Name = "班组系数", EleType = 7, DataType = 4, DataLength = 16, DataDec = 4, RefObject = "", IsUsed = 1, DisplayOrder = 13, Memo = "", Precision = "1", Operate = OperateType.Add };
			Result r = da.SavePRField(DefinitionAsserts.Fields(bonus, rate));
			Assert.True(r.Success, r.ExceptionMsg);
			// An assign item goes into the assign result and amount total tables only.
			Assert.Equal(new[] { "奖金/4/20", "奖金/4/20", "-" }, DefinitionAsserts.Dict(_db, "EleAssign0009", "wa_prassignresult", "wa_pramounttotal", "wa_prassignprocess"));
			// A variable goes into the assign process table only.
			Assert.Equal(new[] { "-", "-", "班组系数/4/13" }, DefinitionAsserts.Dict(_db, "EleVariable0003", "wa_prassignresult", "wa_pramounttotal", "wa_prassignprocess"));
			Assert.Equal(new[] { "wa_prassignresult", "wa_pramounttotal" }, DefinitionAsserts.Columns(_db, "EleAssign0009", "wa_prassignresult", "wa_pramounttotal", "wa_prassignprocess"));
			Assert.Equal(new[] { "wa_prassignprocess" }, DefinitionAsserts.Columns(_db, "EleVariable0003", "wa_prassignresult", "wa_pramounttotal", "wa_prassignprocess"));

			Assert.True(new DAWGItem().GetPRField(" and celeitemcode in ('EleAssign0009', 'EleVariable0003') order by iDisplayOrder", out items).Success);
			// By display order, 13 comes before 20; precisions come back as "1" and "2".
			Assert.Equal(new[] { "elevariable0003 班组系数 7 1", "eleassign0009 奖金 6 2" }, items.Cast<WGItem>().Select(i => i.Code + " " + i.Name + " " + i.EleType + " " + i.Precision).ToArray());
			bonus = (WGItem)items["eleassign0009"];
			rate = (WGItem)items["elevariable0003"];
			bonus.Name = "超产奖金";
			bonus.Operate = OperateType.Modify;
			rate.Operate = OperateType.Del;
			r = new DAWGItem().SavePRField(DefinitionAsserts.Fields(bonus, rate));
			Assert.True(r.Success, r.ExceptionMsg);
			Assert.Equal(new[] { "超产奖金/4/20", "超产奖金/4/20" }, DefinitionAsserts.Dict(_db, "EleAssign0009", "wa_prassignresult", "wa_pramounttotal"));
			Assert.Empty(DefinitionAsserts.Columns(_db, "EleVariable0003", "wa_prassignprocess"));
			// Both the new name and the memo are in the element row.
			Assert.Equal("超产奖金 分配奖金", _db.Scalar("select cEleItemName + ' ' + cMemo from wa_prelement where cEleItemCode = 'EleAssign0009'"));
			Assert.Equal(0, _db.Scalar("select count(0) from wa_prelement where cEleItemCode = 'EleVariable0003'"));

			Assert.False(da.CheckItemIsBeUsedByAssignProject(bonus));
			_db.Exec("insert into wa_prassignstep (ckey, cProjectName, cItemName, cItemType, iOrder) values (newid(), 'P', 'EleAssign0009', '6', 1)");
			// A step naming the item's code in cItemName makes the item used by an assignment
			// project.
			Assert.True(da.CheckItemIsBeUsedByAssignProject(bonus));
		}

		[Fact]
		public void DAHRQuery_CalculationSqlCacheAndPriceFormula()
		{
			_db.Exec("insert into wa_prqueryresult (cQueryClass, cKey, nContent, cSql, cSqlGroup) values ('0107', 'eleamount0001', N'EleAmount0001', '', '')");
			PRCalculateCache cache;
			// A cache row with empty cSql gives a null cache: empty SQL counts as no cache.
			Assert.True(new DAHRQuery().GetCalSqlCache("0107", "eleamount0001", out cache).Success);
			Assert.Null(cache);
			DAHRQuery da = new DAHRQuery();
			Assert.True(da.SaveCalSqlCache(new PRCalculateCache { KeyCode = "eleamount0001", QueryClass = "0107", StrSql = "select 'x' as v", StrGroup = " group by wa_prdetail.ckey" }).Success);
			Assert.True(new DAHRQuery().GetCalSqlCache("0107", "eleamount0001", out cache).Success);
			// The saved SQL and group clause come back as stored.
			Assert.Equal("select 'x' as v| group by wa_prdetail.ckey", cache.StrSql + "|" + cache.StrGroup);
			Assert.True(new DAHRQuery().GetCalSqlCache("11W01", "eleamount0001", out cache).Success);
			// The cache is kept per query class, and 11W01 has none for this key.
			Assert.Null(cache);

			_db.Exec("insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, iItemType, iItemLen, iItemDec) values ('wa_prprice', 'iwpid', N'工序行号', 3, 10, 0)");
			HRQuery.clsInterpreter itp = new DAHRQuery().GetFormula("wa_prprice", 4, "iwpid * 2.5", "11W04");
			// The column comes back qualified with its table, with a from clause for that table;
			// the dictionary row for iwpid is entered first.
			Assert.Equal("wa_prprice.iwpid * 2.5| from wa_prprice", itp.strField + "|" + itp.strFrom);
		}
	}
}

-- 宿主ERP（U8）的表：计件工资模块的DAL与宿主组件读写的部分，只有表结构和新建账套时预置的数据
-- Stand-in for the host ERP's schema (system database ufsystem and account database UFDATA_001_2026):
-- only the tables and columns the module's DAL and the host stand-ins use, plus the rows a fresh
-- account 001 / year 2026 holds. The module's own tables and dictionary rows are in EVVOLIN.HR.PR.DAL/sql/module.sql.

-- 系统库：子系统启用与年度结账（iyear 9999 行记启用日期），会计期间
create table ufsystem..ua_account_sub (cacc_id nvarchar(3), iyear int, csub_id nvarchar(2), bclosing bit default 0, dsuboridate datetime)
create table ufsystem..ua_period (cacc_id nvarchar(3), iyear int, iid int, dbegin datetime, dend datetime)

insert into ufsystem..ua_account_sub (cacc_id, iyear, csub_id, bclosing, dsuboridate) values ('001', 9999, 'WA', 0, '2026-01-01')
insert into ufsystem..ua_account_sub (cacc_id, iyear, csub_id, bclosing, dsuboridate) values ('001', 9999, 'PR', 0, '2026-01-01')
insert into ufsystem..ua_account_sub (cacc_id, iyear, csub_id, bclosing, dsuboridate) values ('001', 2026, 'WA', 0, null)
insert into ufsystem..ua_account_sub (cacc_id, iyear, csub_id, bclosing, dsuboridate) values ('001', 2026, 'PR', 0, null)

insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 1, '2026-01-01', '2026-01-31')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 2, '2026-02-01', '2026-02-28')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 3, '2026-03-01', '2026-03-31')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 4, '2026-04-01', '2026-04-30')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 5, '2026-05-01', '2026-05-31')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 6, '2026-06-01', '2026-06-30')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 7, '2026-07-01', '2026-07-31')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 8, '2026-08-01', '2026-08-31')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 9, '2026-09-01', '2026-09-30')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 10, '2026-10-01', '2026-10-31')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 11, '2026-11-01', '2026-11-30')
insert into ufsystem..ua_period (cacc_id, iyear, iid, dbegin, dend) values ('001', 2026, 12, '2026-12-01', '2026-12-31')

-- 账套选项：cvalue 为文本（'true'/'false'，日期为 'yyyy-mm-dd'）
create table accinformation (csysid nvarchar(10), cname nvarchar(50), cvalue nvarchar(255))

insert into accinformation (csysid, cname, cvalue) values ('WA', 'dWANatureDate', '2026-01-01')
insert into accinformation (csysid, cname, cvalue) values ('WA', 'bPRFromFC', 'false')
insert into accinformation (csysid, cname, cvalue) values ('WA', 'bPriceCanModify', 'false')
insert into accinformation (csysid, cname, cvalue) values ('WA', 'bPRIsStart', 'false')
insert into accinformation (csysid, cname, cvalue) values ('WA', 'bWGIsStart', 'false')
insert into accinformation (csysid, cname, cvalue) values ('fc', 'dFCFirstDate', '')

-- 多语言
create table U8LangDefine (LocaleID nvarchar(10))

insert into U8LangDefine (LocaleID) values ('zh-CN')
insert into U8LangDefine (LocaleID) values ('zh-TW')
insert into U8LangDefine (LocaleID) values ('en-US')

-- 人力资源数据字典：表项目、参照档案、查询类
create table hr_sys_itemdict (cTableCode nvarchar(50), cItemCode nvarchar(50), vItemName nvarchar(100), vDescription nvarchar(255), iItemType int, iItemLen int default 0, iItemDec int default 0, vReferenceObj nvarchar(50), iShowOrder int default 0, bDisplay bit default 1, rFlag int default 0, nFlag int default 0, sFlag int default 0, bLastLevelFlag bit default 0)
create table hr_sys_setdict (cTableCode nvarchar(50), vMainKey nvarchar(50), vDisplayItem nvarchar(50))
create table hr_bd_queryclass (vclscode nvarchar(20))
create table hr_bd_voucheritem (cBusinessID nvarchar(20), cTableCode nvarchar(50), iVoucherState int, cItemCode nvarchar(50), iItemState int)
-- 查询中心：过滤条件XML（HRQueryDefine.clsDB_QueryXMLClass，按 iID 存取）
create table hr_bd_queryxml (iID int not null primary key, nXml nvarchar(max))

-- 列表栏目设置（U8 中 aa_columndic 是基表的视图；此处为普通表，因为 DAL 也向它插入和删除）
create table aa_columndic_base (cKey nvarchar(50), cFld nvarchar(50), cCaption nvarchar(100), iColPos int default 0, bMustSel bit default 0, bdisp bit default 1, iColWidth int default 1000, LocaleID nvarchar(10))
create table aa_columndic (cKey nvarchar(50), cFld nvarchar(50), cCaption nvarchar(100), iColPos int default 0, bMustSel bit default 0, bdisp bit default 1, iColWidth int default 1000)
create table aa_columnset_base (cKey nvarchar(50), cFld nvarchar(50))
create table aa_columnset (cKey nvarchar(50), cFld nvarchar(50))

-- 代码表：分配计算方式
create table hr_ct375 (cCodeID nvarchar(20), vDescription nvarchar(100), bChildFlag bit default 0, bHideFlag bit default 0)

insert into hr_ct375 (cCodeID, vDescription, bChildFlag, bHideFlag) values ('1', N'工作量', 0, 0)
insert into hr_ct375 (cCodeID, vDescription, bChildFlag, bHideFlag) values ('2', N'人数', 0, 0)
insert into hr_ct375 (cCodeID, vDescription, bChildFlag, bHideFlag) values ('3', N'系数', 0, 0)
insert into hr_ct375 (cCodeID, vDescription, bChildFlag, bHideFlag) values ('4', N'计分', 0, 0)
insert into hr_ct375 (cCodeID, vDescription, bChildFlag, bHideFlag) values ('99', N'公式', 0, 0)

-- 部门、人员、考勤日结果
create table department (cDepCode nvarchar(12), cDepName nvarchar(255), bDepEnd bit default 1)
create table hr_hi_person (cPsn_Num nvarchar(20), cPsn_Name nvarchar(40), cDept_num nvarchar(12), dEnterUnitDate datetime, bTakeTM bit default 0)
create table hr_tm_dayresult (cPsn_Num nvarchar(20), cDept_num nvarchar(12), dDutyDate datetime, nWorkHours decimal(18,2), nWorkHours1 decimal(18,2))
create table reason (cReasonCode nvarchar(20), cReasonName nvarchar(60), iReasonType int)

-- 工资：工资类别、类别部门、工资人员、工资发放表（F_7 计件工资，带可选列 iCheckFlag）
create table wa_account (cGZGradeNum nvarchar(3), cGZGradeName nvarchar(40), iLastYear int, iLastMonth int default 0, dStart_Time datetime, bPRCal bit default 0)
create table wa_dept (cGZGradeNum nvarchar(3), cDept_Num nvarchar(12))
create table wa_psn (cGZGradeNum nvarchar(3), cPsn_Num nvarchar(20), cPsn_Name nvarchar(40), cDept_Num nvarchar(12), bPRCal bit default 0)
create table wa_gzdata (cGZGradeNum nvarchar(3), cPsn_Num nvarchar(20), cPsn_Name nvarchar(40), cDept_Num nvarchar(12), iYear int, iMonth int, iAccMonth int, bDCBZ bit default 0, bTFBZ bit default 0, iCheckFlag int default 0, F_1 decimal(18,2), F_2 decimal(18,2), F_3 decimal(18,2), F_4 decimal(18,2), F_5 decimal(18,2), F_6 decimal(18,2), F_7 decimal(18,2))

-- 存货、设备
create table inventory (cInvCode nvarchar(60), cInvName nvarchar(255), cComUnitCode nvarchar(35), bPiece bit default 0)
create table eq_eqdata (cEQCode nvarchar(20), cEQName nvarchar(60), cDepCode nvarchar(12))

-- 生产制造：标准工艺路线（工序资料、工艺路线、路线物料、路线明细、物料）
create table sfc_operation (OperationId int identity(1,1), OpCode nvarchar(30), Description nvarchar(60))
create table sfc_prouting (PRoutingId int identity(1,1), VersionEffDate datetime, VersionEndDate datetime default '2099-12-31')
create table sfc_proutingpart (PRoutingId int, PartId int)
create table sfc_proutingdetail (PRoutingId int, OperationId int, OpSeq nvarchar(4))
create table bas_part (PartId int identity(1,1), InvCode nvarchar(60))

-- 生产制造：工序报告行（UFU8MCOSSrv.clsCos.GetMOMroutingStatistic 从这里按日期、生产订单取数建表）
create table sfc_moroutingreport (DocDate datetime, EmployCode nvarchar(20), MDeptCode nvarchar(12), MoCode nvarchar(30), MoSeq int, OpSeq nvarchar(4), InvCode nvarchar(60), OpCode nvarchar(30), cEQCode nvarchar(20), Description nvarchar(60), QualifiedQty decimal(18,6), QualifiedReasonCode nvarchar(20), RefusedQty decimal(18,6), RefusedReasonCode nvarchar(20), ScrapQty decimal(18,6), ScrapReasonCode nvarchar(20))
GO
-- 存货参照视图（CREATE VIEW 独占一个批）
create view hr_v_inventory as select cInvCode, cInvName, cComUnitCode, bPiece from inventory

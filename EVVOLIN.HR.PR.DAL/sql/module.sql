-- 计件工资模块的表和数据字典：新建账套时在宿主脚本（stubs/host.sql）之后执行
-- 一、模块自己的表（只有DAL手写SQL和数据字典用到的列）
-- 二、数据字典：wa_prelement（系统预置要素）、hr_sys_itemdict（单据项目）、hr_sys_setdict（参照档案）、hr_bd_queryclass（查询类）、aa_columndic（列表栏目）
-- 日期列（cprdate、cday、cassigndate、cenddate、cbegindate、centerdate、cleavedate）按 'yyyy-mm-dd' 文本保存：代码按文本比较，并用 isnull(x,'') = '' 表示未填
-- ckey 为GUID主键（newid()），汇总表的插入语句不给 ckey，由默认值生成

-- ============================================================================================
-- 一、模块的表
-- ============================================================================================

-- 计件要素：数据要素(1)、单价(2)、数量(3)、计件项目(4)、关联(5)、分配项目(6)、分配变量(7)
-- iCalculateOrder..iXmlID：工作组分配取数加载字段时（DAPRAmount.LoadPRFields）只关联 hr_sys_itemdict 和本表，却不带表名引用这几列
create table wa_prelement (
	cEleItemCode nvarchar(30) not null primary key,
	cEleItemName nvarchar(60),
	iDataType int,
	iDataLength int,
	iDataDec int,
	iEleType int,
	cRefObject nvarchar(50),
	cManufacture nvarchar(255),
	bIsSys bit default 0,
	bIsUsed bit default 1,
	iDisplayOrder int default 0,
	iAssID int,
	cManufactureFld nvarchar(60),
	cMemo nvarchar(255),
	cPrecision nvarchar(2),
	iCalculateOrder int,
	iJoinMethod int,
	bRepeat bit,
	iStatWay int,
	nContent nvarchar(max),
	iXmlID int
)

-- 计件项目与工作组取数步骤的计算公式：ckey 为项目编码或取数步骤的 ckey；csql/csqlgroup 缓存生成的计算语句
create table wa_prqueryresult (
	cQueryClass nvarchar(10),
	cKey nvarchar(50),
	iCalculateOrder int default 0,
	iJoinMethod int default 0,
	bRepeat bit default 0,
	iStatWay int default 0,
	nContent nvarchar(max),
	iXmlID int default 0,
	cSql nvarchar(max),
	cSqlGroup nvarchar(max)
)

-- 关联要素的取值来源：按 cAssEle 要素的值到 cAssTable 表取 cAssItem 列
create table wa_prassociate (
	id int identity(1,1),
	cAssTable nvarchar(50),
	cAssItem nvarchar(50),
	cAssSql nvarchar(max),
	cAssEle nvarchar(30)
)

-- 计件单价：数据要素、单价、关联要素各占一列（系统预置的生产要素见后）
create table WA_PRPrice (
	ckey uniqueidentifier not null default newid() primary key,
	cinvcode nvarchar(60),
	cProcedureID nvarchar(30),
	cEQCode nvarchar(20),
	iwpid int,
	cpoid nvarchar(30),
	iPORowID int
)

-- 个人计件明细：cpsn_name 保存人员编码（参照 hr_hi_person 显示姓名）
create table WA_PRDetail (
	ckey uniqueidentifier not null default newid() primary key,
	cpsn_num nvarchar(20),
	cpsn_name nvarchar(20),
	cdeptcode nvarchar(12),
	cprdate nvarchar(10),
	cinvcode nvarchar(60),
	cProcedureID nvarchar(30),
	cEQCode nvarchar(20),
	iwpid int,
	cpoid nvarchar(30),
	iPORowID int,
	EleAmount0001 decimal(18,2),
	bisaudit bit default 0,
	blastflag bit,
	irecordid int,
	iyear int,
	imonth int,
	cgzgradenum nvarchar(3)
)

-- 班组计件明细：cwgname 保存班组编码（参照 wa_prworkgroup 显示班组名称）
create table WA_PRWGDetail (
	ckey uniqueidentifier not null default newid() primary key,
	cwgname nvarchar(20),
	cdeptcode nvarchar(12),
	cprdate nvarchar(10),
	cinvcode nvarchar(60),
	cProcedureID nvarchar(30),
	cEQCode nvarchar(20),
	iwpid int,
	cpoid nvarchar(30),
	iPORowID int,
	EleAmount0001 decimal(18,2),
	bisaudit bit default 0,
	blastflag bit,
	irecordid int,
	iyear int,
	imonth int,
	cgzgradenum nvarchar(3)
)

-- 班组成员每日工作量；cassignkey 指向取数得到的分配结果（WA_PRAssignResult.ckey）
create table WA_PRWorkNum (
	ckey uniqueidentifier not null default newid() primary key,
	cwgname nvarchar(20),
	cgzgradenum nvarchar(3),
	cpsn_num nvarchar(20),
	cdepcode nvarchar(12),
	cday nvarchar(10),
	blastflag bit,
	iworknum decimal(18,2),
	iworkhour decimal(18,2),
	cassignkey uniqueidentifier
)

-- 班组成员每日评分
create table WA_PRScore (
	ckey uniqueidentifier not null default newid() primary key,
	cwgname nvarchar(20),
	cgzgradenum nvarchar(3),
	cpsn_num nvarchar(20),
	cdepcode nvarchar(12),
	cday nvarchar(10),
	blastflag bit,
	iscore decimal(18,2),
	cassignkey uniqueidentifier
)

-- 班组分配结果（到人）；cassignkey 指向分配过程（WA_PRAssignProcess.ckey）；分配项目(6)各占一列
create table WA_PRAssignResult (
	ckey uniqueidentifier not null default newid() primary key,
	cgzgradenum nvarchar(3),
	iyear int,
	imonth int,
	cdepcode nvarchar(12),
	cwgname nvarchar(20),
	cprdate nvarchar(10),
	cpsn_num nvarchar(20),
	cassignkey uniqueidentifier,
	bisaudit bit default 0,
	EleAssign0001 decimal(18,2),
	EleAssign0008 decimal(18,2)
)

-- 班组分配过程（到班组）；cassigntype '0' 按日、'1' 按月；分配变量(7)各占一列
create table WA_PRAssignProcess (
	ckey uniqueidentifier not null default newid() primary key,
	cwgname nvarchar(20),
	cgzgradenum nvarchar(3),
	iyear int,
	imonth int,
	cassigndate nvarchar(10),
	cassigntype nvarchar(2),
	cenddate nvarchar(10),
	EleVariable0001 decimal(18,2),
	EleVariable0002 decimal(18,2)
)

-- 班组成员：cwgname 保存班组编码，cEmpType 为成员类型（取数步骤 cMemberType 按它筛选），nModulus 为分配系数
create table WA_PRWorkGroupMember (
	ckey uniqueidentifier not null default newid() primary key,
	cwgname nvarchar(20),
	cpsn_num nvarchar(20),
	cEmpType nvarchar(20),
	nModulus decimal(18,4),
	cEnterDate nvarchar(10),
	cLeaveDate nvarchar(10)
)

-- 班组：cassigntype 分配方式（'0' 按日、'1' 按月），cassignproject 为分配方案 WA_PRAssignProject.ckey 的文本
create table wa_prworkgroup (
	ckey uniqueidentifier not null default newid() primary key,
	cwgcode nvarchar(20),
	cwgname nvarchar(60),
	cgzgradenum nvarchar(3),
	cdepcode nvarchar(12),
	cbegindate nvarchar(10),
	cenddate nvarchar(10),
	cassigntype nvarchar(2),
	cassignproject nvarchar(40)
)

-- 班组分配方案；iAssignMode 0 按方案步骤计算、1 存储过程、2 自定义
create table WA_PRAssignProject (
	ckey uniqueidentifier not null default newid() primary key,
	cprojectname nvarchar(60),
	cprojectdesc nvarchar(255),
	bsys bit default 0,
	iAssignMode int default 0
)

-- 分配方案的步骤：cProjectName 为方案 ckey；cItemType '6' 分配项目、'7' 分配变量；cMemberType 为以 ; 分隔的成员类型；cCalcType 见 hr_ct375
create table wa_prassignstep (
	ckey uniqueidentifier not null default newid() primary key,
	cProjectName nvarchar(40),
	cStepDesc nvarchar(255),
	cItemName nvarchar(30),
	cItemType nvarchar(2),
	cMemberType nvarchar(255),
	cCalcType nvarchar(20),
	iOrder int
)

-- 个人计件工资汇总（传工资发放表 F_7）：计件项目(4)的数值列和分配项目(6)各占一列
create table wa_pramounttotal (
	ckey uniqueidentifier not null default newid() primary key,
	cgzgradenum nvarchar(3),
	iyear int,
	imonth int,
	cdeptcode nvarchar(12),
	cpsn_num nvarchar(20),
	dsummoney decimal(18,2),
	irecordid int,
	blastflag bit,
	EleAmount0001 decimal(18,2),
	EleAssign0001 decimal(18,2),
	EleAssign0008 decimal(18,2)
)

-- 班组计件工资汇总：计件项目(4)的数值列各占一列；cassignkey 指向分配过程
create table wa_prwgamount (
	ckey uniqueidentifier not null default newid() primary key,
	cgzgradenum nvarchar(3),
	iyear int,
	imonth int,
	cdeptcode nvarchar(12),
	cwgname nvarchar(20),
	cprdate nvarchar(10),
	irecordid int,
	blastflag bit,
	EleAmount0001 decimal(18,2),
	cassignkey uniqueidentifier
)

-- 导入导出格式：itype 区分导入、导出
create table WA_PRXmlImporter (
	cKey nvarchar(40) not null primary key,
	cUserID nvarchar(20),
	cTableKey nvarchar(30),
	cDesc nvarchar(100),
	nXmlhead nvarchar(max),
	nxmltail nvarchar(max),
	itype int
)

-- Excel导入设置：iprtype 0 个人计件、1 班组计件、2 计件单价
create table wa_importexcelset (
	cgzgradenum nvarchar(3),
	cuserid nvarchar(20),
	nxml nvarchar(max),
	iprtype int
)

-- 分配方式代码（参照档案）：分配过程、班组的 cassigntype
create table wa_prassigntype (
	ccode nvarchar(2) not null primary key,
	cname nvarchar(20)
)

insert into wa_prassigntype (ccode, cname) values ('0', N'按日分配'), ('1', N'按月分配')

-- 取数步骤项目类型代码（参照档案）：wa_prassignstep.cItemType，与要素类型的编码一致
create table wa_pritemtype (
	ccode nvarchar(2) not null primary key,
	cname nvarchar(20)
)

insert into wa_pritemtype (ccode, cname) values ('6', N'分配项目'), ('7', N'分配变量')

-- ============================================================================================
-- 二、数据字典
-- ============================================================================================

-- 系统预置要素
-- 生产要素（数据要素，取自车间管理的工序报告；编码即列名，DAPRPrice.GetBatchPrice、DAPRDetail.GetDataFromManufacture 按编码引用）：
--   参照型的存货、工序、设备启用；工序行号、生产订单号、生产订单行号预置为不启用（取自车间管理时再启用）
-- 计件工资(EleAmount0001)为计件项目；分配工资、个人工作量(EleAssign)为分配项目；班组计件工资、班组工作量(EleVariable)为分配变量
-- iDisplayOrder：数据要素按 2 递增（列表栏目中编码列在前、名称列在后）；cPrecision '1' 为计算结果不做精度处理
insert into wa_prelement (cEleItemCode, cEleItemName, iDataType, iDataLength, iDataDec, iEleType, cRefObject, cManufacture, bIsSys, bIsUsed, iDisplayOrder, iAssID, cManufactureFld, cMemo, cPrecision) values
	('cinvcode', N'存货', 9, 60, 0, 1, 'hr_v_inventory', N'', 1, 1, 12, null, N'', N'', '1'),
	('cProcedureID', N'工序', 9, 30, 0, 1, 'sfc_operation', N'', 1, 1, 14, null, N'', N'', '1'),
	('cEQCode', N'设备', 9, 20, 0, 1, 'eq_eqdata', N'', 1, 1, 16, null, N'', N'', '1'),
	('iwpid', N'工序行号', 3, 10, 0, 1, '', N'', 1, 0, 18, null, N'', N'', '1'),
	('cpoid', N'生产订单号', 2, 30, 0, 1, '', N'', 1, 0, 20, null, N'', N'', '1'),
	('iPORowID', N'生产订单行号', 3, 10, 0, 1, '', N'', 1, 0, 22, null, N'', N'', '1'),
	('EleAmount0001', N'计件工资', 4, 16, 2, 4, '', N'', 1, 1, 1, null, N'', N'', '1'),
	('EleAssign0001', N'分配工资', 4, 16, 2, 6, '', N'', 1, 1, 11, null, N'', N'班组计件工资分配到个人的金额', '1'),
	('EleAssign0008', N'个人工作量', 4, 16, 2, 6, '', N'', 1, 1, 18, null, N'', N'成员在分配期间的工作量合计', '1'),
	('EleVariable0001', N'班组计件工资', 4, 16, 2, 7, '', N'', 1, 1, 11, null, N'', N'班组在分配期间的计件工资', '1'),
	('EleVariable0002', N'班组工作量', 4, 16, 2, 7, '', N'', 1, 1, 12, null, N'', N'班组成员个人工作量的合计', '1')

-- 单据项目：iItemType 2 文本、3 整数、4 数值、5 日期、6 逻辑、9 参照、13 GUID主键
-- iShowOrder：前部固定项目 0..9；数据要素等于要素的 iDisplayOrder（UfHrXTGL 的规则）；计件项目为 5000 + iDisplayOrder；汇总表中的分配项目为 6000 + iDisplayOrder；尾部的系统项目 9001 起
-- 计件单价：ckey 不能是最后一个项目（DAPRDetail.GetBatchDetailData 按 "isnull(wa_prprice.ckey,'') as ckey," 去掉它）
insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, vDescription, iItemType, iItemLen, iItemDec, vReferenceObj, iShowOrder, bDisplay) values
	('WA_PRPrice', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('WA_PRPrice', 'cinvcode', N'存货', N'存货', 9, 60, 0, 'hr_v_inventory', 12, 1),
	('WA_PRPrice', 'cProcedureID', N'工序', N'工序', 9, 30, 0, 'sfc_operation', 14, 1),
	('WA_PRPrice', 'cEQCode', N'设备', N'设备', 9, 20, 0, 'eq_eqdata', 16, 1),
	('WA_PRPrice', 'iwpid', N'工序行号', N'工序行号', 3, 10, 0, '', 18, 0),
	('WA_PRPrice', 'cpoid', N'生产订单号', N'生产订单号', 2, 30, 0, '', 20, 0),
	('WA_PRPrice', 'iPORowID', N'生产订单行号', N'生产订单行号', 3, 10, 0, '', 22, 0)

-- 个人计件明细
insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, vDescription, iItemType, iItemLen, iItemDec, vReferenceObj, iShowOrder, bDisplay) values
	('WA_PRDetail', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('WA_PRDetail', 'cpsn_num', N'人员编码', N'人员编码', 2, 20, 0, '', 1, 1),
	('WA_PRDetail', 'cpsn_name', N'姓名', N'姓名', 9, 20, 0, 'hr_hi_person', 2, 1),
	('WA_PRDetail', 'cdeptcode', N'部门', N'部门', 9, 12, 0, 'department', 3, 1),
	('WA_PRDetail', 'cprdate', N'计件日期', N'计件日期', 5, 10, 0, '', 4, 1),
	('WA_PRDetail', 'cinvcode', N'存货', N'存货', 9, 60, 0, 'hr_v_inventory', 12, 1),
	('WA_PRDetail', 'cProcedureID', N'工序', N'工序', 9, 30, 0, 'sfc_operation', 14, 1),
	('WA_PRDetail', 'cEQCode', N'设备', N'设备', 9, 20, 0, 'eq_eqdata', 16, 1),
	('WA_PRDetail', 'iwpid', N'工序行号', N'工序行号', 3, 10, 0, '', 18, 0),
	('WA_PRDetail', 'cpoid', N'生产订单号', N'生产订单号', 2, 30, 0, '', 20, 0),
	('WA_PRDetail', 'iPORowID', N'生产订单行号', N'生产订单行号', 3, 10, 0, '', 22, 0),
	('WA_PRDetail', 'EleAmount0001', N'计件工资', N'计件工资', 4, 16, 2, '', 5001, 1),
	('WA_PRDetail', 'bisaudit', N'审核', N'审核标志', 6, 1, 0, '', 9001, 1),
	('WA_PRDetail', 'blastflag', N'末次标志', N'末次标志', 6, 1, 0, '', 9002, 0),
	('WA_PRDetail', 'irecordid', N'记录号', N'记录号', 3, 10, 0, '', 9003, 0),
	('WA_PRDetail', 'iyear', N'年度', N'年度', 3, 4, 0, '', 9004, 0),
	('WA_PRDetail', 'imonth', N'月份', N'月份', 3, 2, 0, '', 9005, 0),
	('WA_PRDetail', 'cgzgradenum', N'工资类别', N'工资类别', 2, 3, 0, '', 9006, 0)

-- 班组计件明细
insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, vDescription, iItemType, iItemLen, iItemDec, vReferenceObj, iShowOrder, bDisplay) values
	('WA_PRWGDetail', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('WA_PRWGDetail', 'cwgname', N'班组', N'班组', 9, 20, 0, 'wa_prworkgroup', 1, 1),
	('WA_PRWGDetail', 'cdeptcode', N'部门', N'部门', 9, 12, 0, 'department', 3, 1),
	('WA_PRWGDetail', 'cprdate', N'计件日期', N'计件日期', 5, 10, 0, '', 4, 1),
	('WA_PRWGDetail', 'cinvcode', N'存货', N'存货', 9, 60, 0, 'hr_v_inventory', 12, 1),
	('WA_PRWGDetail', 'cProcedureID', N'工序', N'工序', 9, 30, 0, 'sfc_operation', 14, 1),
	('WA_PRWGDetail', 'cEQCode', N'设备', N'设备', 9, 20, 0, 'eq_eqdata', 16, 1),
	('WA_PRWGDetail', 'iwpid', N'工序行号', N'工序行号', 3, 10, 0, '', 18, 0),
	('WA_PRWGDetail', 'cpoid', N'生产订单号', N'生产订单号', 2, 30, 0, '', 20, 0),
	('WA_PRWGDetail', 'iPORowID', N'生产订单行号', N'生产订单行号', 3, 10, 0, '', 22, 0),
	('WA_PRWGDetail', 'EleAmount0001', N'计件工资', N'计件工资', 4, 16, 2, '', 5001, 1),
	('WA_PRWGDetail', 'bisaudit', N'审核', N'审核标志', 6, 1, 0, '', 9001, 1),
	('WA_PRWGDetail', 'blastflag', N'末次标志', N'末次标志', 6, 1, 0, '', 9002, 0),
	('WA_PRWGDetail', 'irecordid', N'记录号', N'记录号', 3, 10, 0, '', 9003, 0),
	('WA_PRWGDetail', 'iyear', N'年度', N'年度', 3, 4, 0, '', 9004, 0),
	('WA_PRWGDetail', 'imonth', N'月份', N'月份', 3, 2, 0, '', 9005, 0),
	('WA_PRWGDetail', 'cgzgradenum', N'工资类别', N'工资类别', 2, 3, 0, '', 9006, 0)

-- 班组成员工作量、评分（DAWGStatWorkDay）；WA_PRWorkNum.iWorkNum 也由班组计件汇总按班组分配时取用（DAPRAmount.LoadPRFields）
insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, vDescription, iItemType, iItemLen, iItemDec, vReferenceObj, iShowOrder, bDisplay) values
	('WA_PRWorkNum', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('WA_PRWorkNum', 'cwgname', N'班组', N'班组', 9, 20, 0, 'wa_prworkgroup', 1, 1),
	('WA_PRWorkNum', 'cpsn_num', N'人员编码', N'人员编码', 2, 20, 0, '', 2, 1),
	('WA_PRWorkNum', 'cdepcode', N'部门', N'部门', 9, 12, 0, 'department', 3, 1),
	('WA_PRWorkNum', 'cday', N'日期', N'日期', 5, 10, 0, '', 4, 1),
	('WA_PRWorkNum', 'iWorkNum', N'工作量', N'工作量', 4, 16, 2, '', 5, 1),
	('WA_PRWorkNum', 'iworkhour', N'工时', N'考勤工时', 4, 16, 2, '', 6, 1),
	('WA_PRWorkNum', 'blastflag', N'末次标志', N'末次标志', 6, 1, 0, '', 9001, 0),
	('WA_PRWorkNum', 'cgzgradenum', N'工资类别', N'工资类别', 2, 3, 0, '', 9002, 0),
	('WA_PRScore', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('WA_PRScore', 'cwgname', N'班组', N'班组', 9, 20, 0, 'wa_prworkgroup', 1, 1),
	('WA_PRScore', 'cpsn_num', N'人员编码', N'人员编码', 2, 20, 0, '', 2, 1),
	('WA_PRScore', 'cdepcode', N'部门', N'部门', 9, 12, 0, 'department', 3, 1),
	('WA_PRScore', 'cday', N'日期', N'日期', 5, 10, 0, '', 4, 1),
	('WA_PRScore', 'iscore', N'评分', N'评分', 4, 16, 2, '', 5, 1),
	('WA_PRScore', 'blastflag', N'末次标志', N'末次标志', 6, 1, 0, '', 9001, 0),
	('WA_PRScore', 'cgzgradenum', N'工资类别', N'工资类别', 2, 3, 0, '', 9002, 0)

-- 班组分配结果、分配过程（DAWGAssign、DAWGAssignProcess）：cwgname、cassigntype 为参照型（代码按 PRValue 取值）
insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, vDescription, iItemType, iItemLen, iItemDec, vReferenceObj, iShowOrder, bDisplay) values
	('WA_PRAssignResult', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('WA_PRAssignResult', 'cwgname', N'班组', N'班组', 9, 20, 0, 'wa_prworkgroup', 1, 1),
	('WA_PRAssignResult', 'cpsn_num', N'人员编码', N'人员编码', 2, 20, 0, '', 2, 1),
	('WA_PRAssignResult', 'cdepcode', N'部门', N'部门', 9, 12, 0, 'department', 3, 1),
	('WA_PRAssignResult', 'cprdate', N'分配日期', N'分配日期', 5, 10, 0, '', 4, 1),
	('WA_PRAssignResult', 'EleAssign0001', N'分配工资', N'分配工资', 4, 16, 2, '', 11, 1),
	('WA_PRAssignResult', 'EleAssign0008', N'个人工作量', N'个人工作量', 4, 16, 2, '', 18, 1),
	('WA_PRAssignResult', 'bisaudit', N'审核', N'审核标志', 6, 1, 0, '', 9001, 1),
	('WA_PRAssignResult', 'iyear', N'年度', N'年度', 3, 4, 0, '', 9002, 0),
	('WA_PRAssignResult', 'imonth', N'月份', N'月份', 3, 2, 0, '', 9003, 0),
	('WA_PRAssignResult', 'cgzgradenum', N'工资类别', N'工资类别', 2, 3, 0, '', 9004, 0),
	('WA_PRAssignProcess', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('WA_PRAssignProcess', 'cwgname', N'班组', N'班组', 9, 20, 0, 'wa_prworkgroup', 1, 1),
	('WA_PRAssignProcess', 'cassigntype', N'分配方式', N'分配方式', 9, 2, 0, 'wa_prassigntype', 2, 1),
	('WA_PRAssignProcess', 'cassigndate', N'分配起始日期', N'分配起始日期', 5, 10, 0, '', 3, 1),
	('WA_PRAssignProcess', 'cenddate', N'分配截止日期', N'分配截止日期', 5, 10, 0, '', 4, 1),
	('WA_PRAssignProcess', 'EleVariable0001', N'班组计件工资', N'班组计件工资', 4, 16, 2, '', 11, 1),
	('WA_PRAssignProcess', 'EleVariable0002', N'班组工作量', N'班组工作量', 4, 16, 2, '', 12, 1),
	('WA_PRAssignProcess', 'iyear', N'年度', N'年度', 3, 4, 0, '', 9001, 0),
	('WA_PRAssignProcess', 'imonth', N'月份', N'月份', 3, 2, 0, '', 9002, 0),
	('WA_PRAssignProcess', 'cgzgradenum', N'工资类别', N'工资类别', 2, 3, 0, '', 9003, 0)

-- 班组成员、班组（DAWGWorkGroup）：成员的 cwgname 为参照型（代码按 PRValue 取值）
insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, vDescription, iItemType, iItemLen, iItemDec, vReferenceObj, iShowOrder, bDisplay) values
	('WA_PRWorkGroupMember', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('WA_PRWorkGroupMember', 'cwgname', N'班组', N'班组', 9, 20, 0, 'wa_prworkgroup', 1, 1),
	('WA_PRWorkGroupMember', 'cpsn_num', N'人员编码', N'人员编码', 2, 20, 0, '', 2, 1),
	('WA_PRWorkGroupMember', 'cEmpType', N'成员类型', N'成员类型', 2, 20, 0, '', 3, 1),
	('WA_PRWorkGroupMember', 'nModulus', N'分配系数', N'分配系数', 4, 16, 4, '', 4, 1),
	('WA_PRWorkGroupMember', 'cEnterDate', N'加入日期', N'加入日期', 5, 10, 0, '', 5, 1),
	('WA_PRWorkGroupMember', 'cLeaveDate', N'离开日期', N'离开日期', 5, 10, 0, '', 6, 1),
	('wa_prworkgroup', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('wa_prworkgroup', 'cwgcode', N'班组编码', N'班组编码', 2, 20, 0, '', 1, 1),
	('wa_prworkgroup', 'cwgname', N'班组名称', N'班组名称', 2, 60, 0, '', 2, 1),
	('wa_prworkgroup', 'cdepcode', N'部门', N'部门', 9, 12, 0, 'department', 3, 1),
	('wa_prworkgroup', 'cbegindate', N'启用日期', N'启用日期', 5, 10, 0, '', 4, 1),
	('wa_prworkgroup', 'cenddate', N'停用日期', N'停用日期', 5, 10, 0, '', 5, 1),
	('wa_prworkgroup', 'cassigntype', N'分配方式', N'分配方式', 9, 2, 0, 'wa_prassigntype', 6, 1),
	('wa_prworkgroup', 'cassignproject', N'分配方案', N'分配方案', 9, 40, 0, 'WA_PRAssignProject', 7, 1),
	('wa_prworkgroup', 'cgzgradenum', N'工资类别', N'工资类别', 2, 3, 0, '', 9001, 0)

-- 班组分配方案及其步骤（DAWGAssignProject）：步骤的方案、项目、项目类型、计算方式为参照型（按 <项目>_code 取编码），成员类型不是参照型
insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, vDescription, iItemType, iItemLen, iItemDec, vReferenceObj, iShowOrder, bDisplay) values
	('WA_PRAssignProject', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('WA_PRAssignProject', 'cprojectname', N'方案名称', N'方案名称', 2, 60, 0, '', 1, 1),
	('WA_PRAssignProject', 'cprojectdesc', N'方案说明', N'方案说明', 2, 255, 0, '', 2, 1),
	('WA_PRAssignProject', 'bsys', N'系统预置', N'系统预置', 6, 1, 0, '', 3, 1),
	('wa_prassignstep', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('wa_prassignstep', 'cProjectName', N'分配方案', N'分配方案', 9, 40, 0, 'WA_PRAssignProject', 1, 1),
	('wa_prassignstep', 'cStepDesc', N'步骤说明', N'步骤说明', 2, 255, 0, '', 2, 1),
	('wa_prassignstep', 'cItemName', N'项目', N'项目', 9, 30, 0, 'wa_prelement', 3, 1),
	('wa_prassignstep', 'cItemType', N'项目类型', N'项目类型', 9, 2, 0, 'wa_pritemtype', 4, 1),
	('wa_prassignstep', 'cMemberType', N'成员类型', N'参与计算的成员类型，以;分隔', 2, 255, 0, '', 5, 1),
	('wa_prassignstep', 'cCalcType', N'计算方式', N'计算方式', 9, 20, 0, 'hr_ct375', 6, 1),
	('wa_prassignstep', 'iOrder', N'步骤顺序', N'步骤顺序', 3, 4, 0, '', 7, 1)

-- 个人、班组计件工资汇总（DAPRAmount）：ckey 不在插入语句中，由默认值生成
insert into hr_sys_itemdict (cTableCode, cItemCode, vItemName, vDescription, iItemType, iItemLen, iItemDec, vReferenceObj, iShowOrder, bDisplay) values
	('wa_pramounttotal', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('wa_pramounttotal', 'cpsn_num', N'人员编码', N'人员编码', 2, 20, 0, '', 1, 1),
	('wa_pramounttotal', 'cdeptcode', N'部门', N'部门', 9, 12, 0, 'department', 2, 1),
	('wa_pramounttotal', 'dsummoney', N'计件工资合计', N'个人计件工资与分配工资之和', 4, 16, 2, '', 3, 1),
	('wa_pramounttotal', 'EleAmount0001', N'计件工资', N'计件工资', 4, 16, 2, '', 5001, 1),
	('wa_pramounttotal', 'EleAssign0001', N'分配工资', N'分配工资', 4, 16, 2, '', 6011, 1),
	('wa_pramounttotal', 'EleAssign0008', N'个人工作量', N'个人工作量', 4, 16, 2, '', 6018, 1),
	('wa_pramounttotal', 'blastflag', N'末次标志', N'末次标志', 6, 1, 0, '', 9001, 0),
	('wa_pramounttotal', 'irecordid', N'记录号', N'记录号', 3, 10, 0, '', 9002, 0),
	('wa_pramounttotal', 'iyear', N'年度', N'年度', 3, 4, 0, '', 9003, 0),
	('wa_pramounttotal', 'imonth', N'月份', N'月份', 3, 2, 0, '', 9004, 0),
	('wa_pramounttotal', 'cgzgradenum', N'工资类别', N'工资类别', 2, 3, 0, '', 9005, 0),
	('wa_prwgamount', 'ckey', N'主键', N'主键', 13, 36, 0, '', 0, 0),
	('wa_prwgamount', 'cwgname', N'班组', N'班组', 9, 20, 0, 'wa_prworkgroup', 1, 1),
	('wa_prwgamount', 'cdeptcode', N'部门', N'部门', 9, 12, 0, 'department', 2, 1),
	('wa_prwgamount', 'cprdate', N'计件日期', N'计件日期', 5, 10, 0, '', 3, 1),
	('wa_prwgamount', 'EleAmount0001', N'计件工资', N'计件工资', 4, 16, 2, '', 5001, 1),
	('wa_prwgamount', 'blastflag', N'末次标志', N'末次标志', 6, 1, 0, '', 9001, 0),
	('wa_prwgamount', 'irecordid', N'记录号', N'记录号', 3, 10, 0, '', 9002, 0),
	('wa_prwgamount', 'iyear', N'年度', N'年度', 3, 4, 0, '', 9003, 0),
	('wa_prwgamount', 'imonth', N'月份', N'月份', 3, 2, 0, '', 9004, 0),
	('wa_prwgamount', 'cgzgradenum', N'工资类别', N'工资类别', 2, 3, 0, '', 9005, 0)

-- 参照档案：vMainKey 为编码列，vDisplayItem 为显示列（GetSelectSql 按它们关联参照表）
-- 模块自己的档案
insert into hr_sys_setdict (cTableCode, vMainKey, vDisplayItem) values
	('wa_prworkgroup', 'cwgcode', 'cwgname'),
	('WA_PRAssignProject', 'ckey', 'cprojectname'),
	('wa_prelement', 'cEleItemCode', 'cEleItemName'),
	('wa_prassigntype', 'ccode', 'cname'),
	('wa_pritemtype', 'ccode', 'cname')

-- 宿主的档案
insert into hr_sys_setdict (cTableCode, vMainKey, vDisplayItem) values
	('department', 'cDepCode', 'cDepName'),
	('hr_hi_person', 'cPsn_Num', 'cPsn_Name'),
	('hr_v_inventory', 'cInvCode', 'cInvName'),
	('sfc_operation', 'OpCode', 'Description'),
	('eq_eqdata', 'cEQCode', 'cEQName'),
	('hr_ct375', 'cCodeID', 'vDescription'),
	('reason', 'cReasonCode', 'cReasonName')

-- 查询中心的查询类：计件项目、取数步骤的公式按查询类取数（QueryClass）；计件项目列表按 0107、11W01 列出各项目的公式
insert into hr_bd_queryclass (vclscode) values ('0107'), ('11W01'), ('11W02'), ('11W03'), ('11W04')

-- 列表栏目：计件要素设置按明细、单价表已有栏目定位新列（数据要素排在 EleAmount% 和 bIsAudit 之外的最后一列后，计件项目排在 EleAmount% 的最后一列后）
-- 列位置：前部固定栏目 1..9；参照型数据要素的编码列为 iDisplayOrder + 9、名称列为 iDisplayOrder + 10（与 InitFieldColWidth 一致）；计件项目 5000 + iDisplayOrder；审核 9001
insert into aa_columndic (cKey, cFld, cCaption, iColPos, bMustSel, bdisp, iColWidth) values
	('wa_prdetail', 'cpsn_num', N'人员编码', 1, 1, 1, 1000),
	('wa_prdetail', 'cpsn_name', N'姓名', 2, 1, 1, 1000),
	('wa_prdetail', 'cdeptcode_code', N'部门编码', 3, 0, 1, 1000),
	('wa_prdetail', 'cdeptcode', N'部门', 4, 0, 1, 1000),
	('wa_prdetail', 'cprdate', N'计件日期', 5, 1, 1, 1000),
	('wa_prdetail', 'cinvcode_code', N'存货编码', 21, 0, 1, 1000),
	('wa_prdetail', 'cinvcode', N'存货', 22, 0, 1, 1000),
	('wa_prdetail', 'cProcedureID_code', N'工序编码', 23, 0, 1, 1000),
	('wa_prdetail', 'cProcedureID', N'工序', 24, 0, 1, 1000),
	('wa_prdetail', 'cEQCode_code', N'设备编码', 25, 0, 1, 1000),
	('wa_prdetail', 'cEQCode', N'设备', 26, 0, 1, 1000),
	('wa_prdetail', 'EleAmount0001', N'计件工资', 5001, 0, 1, 1000),
	('wa_prdetail', 'bIsAudit', N'审核', 9001, 0, 1, 600),
	('wa_prwgdetail', 'cwgname_code', N'班组编码', 1, 1, 1, 1000),
	('wa_prwgdetail', 'cwgname', N'班组', 2, 1, 1, 1000),
	('wa_prwgdetail', 'cdeptcode_code', N'部门编码', 3, 0, 1, 1000),
	('wa_prwgdetail', 'cdeptcode', N'部门', 4, 0, 1, 1000),
	('wa_prwgdetail', 'cprdate', N'计件日期', 5, 1, 1, 1000),
	('wa_prwgdetail', 'cinvcode_code', N'存货编码', 21, 0, 1, 1000),
	('wa_prwgdetail', 'cinvcode', N'存货', 22, 0, 1, 1000),
	('wa_prwgdetail', 'cProcedureID_code', N'工序编码', 23, 0, 1, 1000),
	('wa_prwgdetail', 'cProcedureID', N'工序', 24, 0, 1, 1000),
	('wa_prwgdetail', 'cEQCode_code', N'设备编码', 25, 0, 1, 1000),
	('wa_prwgdetail', 'cEQCode', N'设备', 26, 0, 1, 1000),
	('wa_prwgdetail', 'EleAmount0001', N'计件工资', 5001, 0, 1, 1000),
	('wa_prwgdetail', 'bIsAudit', N'审核', 9001, 0, 1, 600),
	('wa_prprice', 'cinvcode_code', N'存货编码', 21, 0, 1, 1000),
	('wa_prprice', 'cinvcode', N'存货', 22, 0, 1, 1000),
	('wa_prprice', 'cProcedureID_code', N'工序编码', 23, 0, 1, 1000),
	('wa_prprice', 'cProcedureID', N'工序', 24, 0, 1, 1000),
	('wa_prprice', 'cEQCode_code', N'设备编码', 25, 0, 1, 1000),
	('wa_prprice', 'cEQCode', N'设备', 26, 0, 1, 1000)

-- 同样的栏目，每种语言一份（计件要素设置按语言插入、按栏目更新列宽）
insert into aa_columndic_base (cKey, cFld, cCaption, iColPos, bMustSel, bdisp, iColWidth, LocaleID)
	select aa_columndic.cKey, aa_columndic.cFld, aa_columndic.cCaption, aa_columndic.iColPos, aa_columndic.bMustSel, aa_columndic.bdisp, aa_columndic.iColWidth, U8LangDefine.LocaleID
	from aa_columndic, U8LangDefine
	where aa_columndic.cKey in ('wa_prdetail', 'wa_prwgdetail', 'wa_prprice')

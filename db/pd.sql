-- Pd: production (Plan, PlanBow, PlanWhs, Process, Oem, Accept). Tables of other areas get only the columns the Pd jobs use.

-- production plans: numbers SC<year><5 digits> from Corp.AutoSC; PlanIn/PlanOut moved by warehouse documents
create table if not exists PdPlan (PlanID int auto_increment primary key);
alter table PdPlan add column if not exists PlanNum nvarchar(50);
alter table PdPlan add column if not exists PlanStart datetime;
alter table PdPlan add column if not exists PlanEnd datetime;
alter table PdPlan add column if not exists PlanOrder decimal(18,4) default 0;
alter table PdPlan add column if not exists PlanIn decimal(18,4) default 0;
alter table PdPlan add column if not exists PlanOut decimal(18,4) default 0;
alter table PdPlan add column if not exists PlanAbout nvarchar(200);
alter table PdPlan add column if not exists PlanBoms int default 0;
alter table PdPlan add column if not exists PlanBows int default 0;
alter table PdPlan add column if not exists PlanChk int default 0;
alter table PdPlan add column if not exists PlanProcessNum int default 0;
alter table PdPlan add column if not exists ItemID int default 0;
alter table PdPlan add column if not exists UserAdd nvarchar(50);
alter table PdPlan add column if not exists iDateAdd datetime;
alter table PdPlan add column if not exists iDateMod datetime;
alter table PdPlan add column if not exists CorpID int;

-- a plan's materials, copied from the item's bill of materials
create table if not exists PdPlanBom (DetailID int auto_increment primary key);
alter table PdPlanBom add column if not exists PlanID int default 0;
alter table PdPlanBom add column if not exists BomItemID int default 0;
alter table PdPlanBom add column if not exists BomAmount decimal(18,4) default 0;
alter table PdPlanBom add column if not exists isLimit tinyint(1) default 0;
alter table PdPlanBom add column if not exists BomIn decimal(18,4) default 0;
alter table PdPlanBom add column if not exists BomOut decimal(18,4) default 0;
alter table PdPlanBom add column if not exists iDateAdd datetime;
alter table PdPlanBom add column if not exists iDateMod datetime;
alter table PdPlanBom add column if not exists CorpID int;

-- a plan's work steps, copied from the item's work; BowIn/BowBad moved by acceptance
create table if not exists PdPlanBow (BowID int auto_increment primary key);
alter table PdPlanBow add column if not exists PlanID int default 0;
alter table PdPlanBow add column if not exists WorkID int default 0;
alter table PdPlanBow add column if not exists DeptID int default 0;
alter table PdPlanBow add column if not exists UnitID int default 0;
alter table PdPlanBow add column if not exists BowPrice decimal(18,4) default 0;
alter table PdPlanBow add column if not exists BowPriceIn decimal(18,4) default 0;
alter table PdPlanBow add column if not exists BowPriceBad decimal(18,4) default 0;
alter table PdPlanBow add column if not exists BowAmount decimal(18,4) default 0;
alter table PdPlanBow add column if not exists BowIn decimal(18,4) default 0;
alter table PdPlanBow add column if not exists BowBad decimal(18,4) default 0;
alter table PdPlanBow add column if not exists iDateAdd datetime;
alter table PdPlanBow add column if not exists iDateMod datetime;
alter table PdPlanBow add column if not exists CorpID int;

-- processing (ProcessType 1) and outsourcing (ProcessType 2, Oem) orders of a plan; ProcessIn/ProcessBad moved by acceptance
create table if not exists PdProcess (ProcessID int auto_increment primary key);
alter table PdProcess add column if not exists ProcessNum nvarchar(50);
alter table PdProcess add column if not exists ProcessType int default 0;
alter table PdProcess add column if not exists ProcessPriceIn decimal(18,4) default 0;
alter table PdProcess add column if not exists ProcessPriceBad decimal(18,4) default 0;
alter table PdProcess add column if not exists ProcessAmount decimal(18,4) default 0;
alter table PdProcess add column if not exists ProcessIn decimal(18,4) default 0;
alter table PdProcess add column if not exists ProcessBad decimal(18,4) default 0;
alter table PdProcess add column if not exists WorkID int default 0;
alter table PdProcess add column if not exists DeptID int default 0;
alter table PdProcess add column if not exists UnitID int default 0;
alter table PdProcess add column if not exists ItemID int default 0;
alter table PdProcess add column if not exists PlanNum nvarchar(50);
alter table PdProcess add column if not exists ProcessChk int default 0;
alter table PdProcess add column if not exists iDateAdd datetime;
alter table PdProcess add column if not exists iDateMod datetime;
alter table PdProcess add column if not exists CorpID int;

-- acceptances of a process (one per process and day)
create table if not exists PdAccept (AcceptID int auto_increment primary key);
alter table PdAccept add column if not exists AcceptDate datetime;
alter table PdAccept add column if not exists AcceptIn decimal(18,4) default 0;
alter table PdAccept add column if not exists AcceptBad decimal(18,4) default 0;
alter table PdAccept add column if not exists AcceptAbout nvarchar(200);
alter table PdAccept add column if not exists ItemID int default 0;
alter table PdAccept add column if not exists PlanNum nvarchar(50);
alter table PdAccept add column if not exists ProcessNum nvarchar(50);
alter table PdAccept add column if not exists WorkID int default 0;
alter table PdAccept add column if not exists UserAdd nvarchar(50);
alter table PdAccept add column if not exists iDateAdd datetime;
alter table PdAccept add column if not exists iDateMod datetime;
alter table PdAccept add column if not exists CorpID int;

-- piece work of the staff within an acceptance
create table if not exists PdPiece (PieceID int auto_increment primary key);
alter table PdPiece add column if not exists PieceDate datetime;
alter table PdPiece add column if not exists PieceIn decimal(18,4) default 0;
alter table PdPiece add column if not exists PieceBad decimal(18,4) default 0;
alter table PdPiece add column if not exists PiecePriceIn decimal(18,4) default 0;
alter table PdPiece add column if not exists PiecePriceBad decimal(18,4) default 0;
alter table PdPiece add column if not exists PieceAbout nvarchar(200);
alter table PdPiece add column if not exists ItemID int default 0;
alter table PdPiece add column if not exists PlanNum nvarchar(50);
alter table PdPiece add column if not exists ProcessNum nvarchar(50);
alter table PdPiece add column if not exists WorkID int default 0;
alter table PdPiece add column if not exists HrID int default 0;
alter table PdPiece add column if not exists UserAdd nvarchar(50);
alter table PdPiece add column if not exists iDateAdd datetime;
alter table PdPiece add column if not exists iDateMod datetime;
alter table PdPiece add column if not exists CorpID int;

-- company counter of the plan numbers (SC)
create table if not exists Corp (CorpID int auto_increment primary key);
alter table Corp add column if not exists AutoSC int default 0;

-- items: what a plan copies (boms, work) and what NumberMap counts
create table if not exists WhItem (ItemID int auto_increment primary key);
alter table WhItem add column if not exists ProduceBoms int default 0;
alter table WhItem add column if not exists ProduceBows int default 0;
alter table WhItem add column if not exists isMaterial tinyint(1) default 0;
alter table WhItem add column if not exists isProduce tinyint(1) default 0;
alter table WhItem add column if not exists Deleted tinyint(1) default 0;
alter table WhItem add column if not exists CorpID int;

create table if not exists WhItemBom (BomID int auto_increment primary key);
alter table WhItemBom add column if not exists ItemID int default 0;
alter table WhItemBom add column if not exists BomItemID int default 0;
alter table WhItemBom add column if not exists BomAmount decimal(18,4) default 0;
alter table WhItemBom add column if not exists isLimit tinyint(1) default 0;
alter table WhItemBom add column if not exists CorpID int;

create table if not exists WhItemBow (BowID int auto_increment primary key);
alter table WhItemBow add column if not exists ItemID int default 0;
alter table WhItemBow add column if not exists WorkID int default 0;
alter table WhItemBow add column if not exists DeptID int default 0;
alter table WhItemBow add column if not exists UnitID int default 0;
alter table WhItemBow add column if not exists BowPriceIn decimal(18,4) default 0;
alter table WhItemBow add column if not exists BowPriceBad decimal(18,4) default 0;
alter table WhItemBow add column if not exists CorpID int;

-- warehouse documents of a plan (PlanWhs; LinkNum = PlanNum)
create table if not exists WhWhs (WhsID int auto_increment primary key);
alter table WhWhs add column if not exists WhsNum nvarchar(50);
alter table WhWhs add column if not exists WhsDate datetime;
alter table WhWhs add column if not exists WhsType int default 0;
alter table WhWhs add column if not exists WhsAbout nvarchar(500);
alter table WhWhs add column if not exists WhsChk int default 0;
alter table WhWhs add column if not exists CashIn decimal(18,4) default 0;
alter table WhWhs add column if not exists CashOut decimal(18,4) default 0;
alter table WhWhs add column if not exists LinkNum nvarchar(50);
alter table WhWhs add column if not exists CorpID int;

-- check states (SysParameterChk): per company, copied from the global list on first use
create table if not exists sysParameter (ParameterID int auto_increment primary key);
alter table sysParameter add column if not exists ParameterName nvarchar(50);
alter table sysParameter add column if not exists ParameterTitle nvarchar(100);
alter table sysParameter add column if not exists ParameterValue int default 0;
alter table sysParameter add column if not exists CorpID int;
alter table sysParameter add column if not exists iDateAdd datetime;
alter table sysParameter add column if not exists iDateMod datetime;

create table if not exists sysParameterGlobal (ParameterID int auto_increment primary key);
alter table sysParameterGlobal add column if not exists ParameterName nvarchar(50);
alter table sysParameterGlobal add column if not exists ParameterTitle nvarchar(100);
alter table sysParameterGlobal add column if not exists ParameterValue int default 0;

-- the state a new plan, process and outsourcing order starts in: 2 = waiting for audit (PdPlanChk, PdProcessChk, PdOemChk)
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PdPlanChk', '生产计划单审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PdPlanChk');
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PdProcessChk', '加工单审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PdProcessChk');
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PdOemChk', '外发单审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PdOemChk');

-- Wh documents (warehouse receipts and issues: class prileVex.Wh.Whs, WhsDetail).
-- WhWhs/WhWhsDetail are this area's; the others are shared: only the columns these jobs use.

create table if not exists WhWhs (WhsID int auto_increment primary key);
alter table WhWhs add column if not exists WhsDate datetime;
alter table WhWhs add column if not exists WhsNum nvarchar(30);
alter table WhWhs add column if not exists WhsChk int default 0;
alter table WhWhs add column if not exists WhsType int default 0;
alter table WhWhs add column if not exists WhsAbout nvarchar(200);
alter table WhWhs add column if not exists CashIn decimal(18,4) default 0;
alter table WhWhs add column if not exists CashOut decimal(18,4) default 0;
alter table WhWhs add column if not exists DepotID int default 0;
alter table WhWhs add column if not exists DriverID int default 0;
alter table WhWhs add column if not exists DriverNum nvarchar(30);
alter table WhWhs add column if not exists UnitID int default 0;
alter table WhWhs add column if not exists UnitAddrID int default 0;
alter table WhWhs add column if not exists HrID int default 0;
alter table WhWhs add column if not exists Locked tinyint(1) default 0;
alter table WhWhs add column if not exists LinkNum nvarchar(30);
alter table WhWhs add column if not exists iDateAdd datetime;
alter table WhWhs add column if not exists iDateMod datetime;
alter table WhWhs add column if not exists UserAdd nvarchar(10);
alter table WhWhs add column if not exists CorpID int;

create table if not exists WhWhsDetail (DetailID int auto_increment primary key);
alter table WhWhsDetail add column if not exists WhsID int;
alter table WhWhsDetail add column if not exists ItemID int;
alter table WhWhsDetail add column if not exists AmountIn decimal(18,4) default 0;
alter table WhWhsDetail add column if not exists AmountOut decimal(18,4) default 0;
alter table WhWhsDetail add column if not exists Price decimal(18,4) default 0;
alter table WhWhsDetail add column if not exists CashIn decimal(18,4) default 0;
alter table WhWhsDetail add column if not exists CashOut decimal(18,4) default 0;
alter table WhWhsDetail add column if not exists iDateAdd datetime;
alter table WhWhsDetail add column if not exists iDateMod datetime;
alter table WhWhsDetail add column if not exists CorpID int;

create table if not exists WhItem (ItemID int auto_increment primary key);
alter table WhItem add column if not exists ItemName nvarchar(50);
alter table WhItem add column if not exists StockNow decimal(18,4) default 0;
alter table WhItem add column if not exists iDateMod datetime;
alter table WhItem add column if not exists CorpID int;

create table if not exists PuOrder (OrderID int auto_increment primary key);
alter table PuOrder add column if not exists OrderNum nvarchar(30);
alter table PuOrder add column if not exists UnitID int default 0;
alter table PuOrder add column if not exists WhsIn decimal(18,4) default 0;
alter table PuOrder add column if not exists WhsOut decimal(18,4) default 0;
alter table PuOrder add column if not exists iDateMod datetime;
alter table PuOrder add column if not exists CorpID int;

create table if not exists PuOrderDetail (DetailID int auto_increment primary key);
alter table PuOrderDetail add column if not exists OrderID int;
alter table PuOrderDetail add column if not exists ItemID int;
alter table PuOrderDetail add column if not exists DetailPrice decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists AmountIn decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists AmountOut decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists WhsIn decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists WhsOut decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists iDateMod datetime;
alter table PuOrderDetail add column if not exists CorpID int;

create table if not exists SaOrder (OrderID int auto_increment primary key);
alter table SaOrder add column if not exists OrderNum nvarchar(30);
alter table SaOrder add column if not exists UnitID int default 0;
alter table SaOrder add column if not exists WhsIn decimal(18,4) default 0;
alter table SaOrder add column if not exists WhsOut decimal(18,4) default 0;
alter table SaOrder add column if not exists iDateMod datetime;
alter table SaOrder add column if not exists CorpID int;

create table if not exists SaOrderDetail (DetailID int auto_increment primary key);
alter table SaOrderDetail add column if not exists OrderID int;
alter table SaOrderDetail add column if not exists ItemID int;
alter table SaOrderDetail add column if not exists DetailPrice decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists AmountIn decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists AmountOut decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists WhsIn decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists WhsOut decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists iDateMod datetime;
alter table SaOrderDetail add column if not exists CorpID int;

create table if not exists PuUnit (UnitID int auto_increment primary key);
alter table PuUnit add column if not exists TotalWhsIn decimal(18,4) default 0;
alter table PuUnit add column if not exists TotalWhsOut decimal(18,4) default 0;
alter table PuUnit add column if not exists iDateMod datetime;
alter table PuUnit add column if not exists CorpID int;

create table if not exists SaUnit (UnitID int auto_increment primary key);
alter table SaUnit add column if not exists TotalWhsIn decimal(18,4) default 0;
alter table SaUnit add column if not exists TotalWhsOut decimal(18,4) default 0;
alter table SaUnit add column if not exists iDateMod datetime;
alter table SaUnit add column if not exists CorpID int;

create table if not exists PdPlan (PlanID int auto_increment primary key);
alter table PdPlan add column if not exists PlanNum nvarchar(30);
alter table PdPlan add column if not exists ItemID int;
alter table PdPlan add column if not exists PlanIN decimal(18,4) default 0;
alter table PdPlan add column if not exists PlanOut decimal(18,4) default 0;
alter table PdPlan add column if not exists iDateMod datetime;
alter table PdPlan add column if not exists CorpID int;

create table if not exists PdPlanBom (DetailID int auto_increment primary key);
alter table PdPlanBom add column if not exists PlanID int;
alter table PdPlanBom add column if not exists BomItemID int;
alter table PdPlanBom add column if not exists BomAmount decimal(18,4) default 0;
alter table PdPlanBom add column if not exists BomIn decimal(18,4) default 0;
alter table PdPlanBom add column if not exists BomOut decimal(18,4) default 0;
alter table PdPlanBom add column if not exists iDateMod datetime;
alter table PdPlanBom add column if not exists CorpID int;

create table if not exists Corp (CorpID int auto_increment primary key);
alter table Corp add column if not exists AutoRK int default 0;
alter table Corp add column if not exists AutoCK int default 0;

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
-- Defaults of the document check states (WhWhs*Chk, WhsChk: 2 to be approved, 3 valid) and of
-- IsNegativeStock (1 allowed, 2 refused) that SysParameterChk copies to a company on first use.
insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue)
select n, t, v from (
  select 'WhWhsCgRkChk' n, 'purchase receipt check state' t, 3 v union all
  select 'WhWhsCtCkChk', 'purchase return issue check state', 3 union all
  select 'WhWhsXsCkChk', 'sales issue check state', 3 union all
  select 'WhWhsXtRkChk', 'sales return receipt check state', 3 union all
  select 'WhWhsProduceRkChk', 'production receipt check state', 3 union all
  select 'WhWhsProduceCkChk', 'production issue check state', 3 union all
  select 'WhWhsMaterialRkChk', 'material return receipt check state', 3 union all
  select 'WhWhsMaterialCkChk', 'material issue check state', 3 union all
  select 'WhWhsLadingRkChk', 'lading receipt check state', 3 union all
  select 'WhWhsLadingCkChk', 'lading issue check state', 3 union all
  select 'IsNegativeStock', 'negative stock: 1 allowed, 2 refused', 1
) d where not exists (select 1 from sysParameterGlobal g where g.ParameterName = d.n);

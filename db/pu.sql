-- Pu: purchasing (suppliers, their addresses, contacts and notes; purchase orders and returns with their lines)
-- Every table as create-if-not-exists plus one alter per column, since several areas touch the same tables.

-- suppliers (Pu.Unit)
create table if not exists PuUnit (UnitID int auto_increment primary key);
alter table PuUnit add column if not exists UnitName nvarchar(50);
alter table PuUnit add column if not exists UnitBoss nvarchar(50);
alter table PuUnit add column if not exists AreaID int default 0;
alter table PuUnit add column if not exists UnitAddress nvarchar(50);
alter table PuUnit add column if not exists UnitSite nvarchar(50);
alter table PuUnit add column if not exists UnitTaxNum nvarchar(30);
alter table PuUnit add column if not exists UnitBank nvarchar(50);
alter table PuUnit add column if not exists UnitBankNum nvarchar(30);
alter table PuUnit add column if not exists UnitAbout nvarchar(200);
alter table PuUnit add column if not exists HrID int default 0;
alter table PuUnit add column if not exists PuUnitTagID int default 0;
alter table PuUnit add column if not exists UnitChk int default 0;
alter table PuUnit add column if not exists Annul tinyint(1) default 0;
alter table PuUnit add column if not exists Deleted tinyint(1) default 0;
alter table PuUnit add column if not exists TotalOrderIn decimal(18,4) default 0;
alter table PuUnit add column if not exists TotalOrderOut decimal(18,4) default 0;
alter table PuUnit add column if not exists TotalWhsIn decimal(18,4) default 0;
alter table PuUnit add column if not exists TotalWhsOut decimal(18,4) default 0;
alter table PuUnit add column if not exists TotalFeeIn decimal(18,4) default 0;
alter table PuUnit add column if not exists TotalFeeOut decimal(18,4) default 0;
alter table PuUnit add column if not exists UserAdd nvarchar(50);
alter table PuUnit add column if not exists iDateAdd datetime;
alter table PuUnit add column if not exists iDateMod datetime;
alter table PuUnit add column if not exists CorpID int;

-- supplier addresses (Pu.UnitAddr)
create table if not exists PuUnitAddr (AddrID int auto_increment primary key);
alter table PuUnitAddr add column if not exists UnitID int default 0;
alter table PuUnitAddr add column if not exists AddrLinker nvarchar(50);
alter table PuUnitAddr add column if not exists AddrTitle nvarchar(50);
alter table PuUnitAddr add column if not exists Address nvarchar(200);
alter table PuUnitAddr add column if not exists AddrAbout nvarchar(200);
alter table PuUnitAddr add column if not exists AddrTel nvarchar(30);
alter table PuUnitAddr add column if not exists iDateAdd datetime;
alter table PuUnitAddr add column if not exists iDateMod datetime;
alter table PuUnitAddr add column if not exists CorpID int;

-- supplier contacts (Pu.UnitLinker)
create table if not exists PuUnitLinker (LinkerID int auto_increment primary key);
alter table PuUnitLinker add column if not exists UnitID int default 0;
alter table PuUnitLinker add column if not exists LinkerName nvarchar(50);
alter table PuUnitLinker add column if not exists LinkerSex tinyint(1) default 0;
alter table PuUnitLinker add column if not exists LinkerJob nvarchar(50);
alter table PuUnitLinker add column if not exists LinkerTel nvarchar(30);
alter table PuUnitLinker add column if not exists LinkerMobile nvarchar(30);
alter table PuUnitLinker add column if not exists LinkerFax nvarchar(30);
alter table PuUnitLinker add column if not exists LinkerEmail nvarchar(50);
alter table PuUnitLinker add column if not exists LinkerQQ nvarchar(30);
alter table PuUnitLinker add column if not exists LinkerAbout nvarchar(200);
alter table PuUnitLinker add column if not exists iDateAdd datetime;
alter table PuUnitLinker add column if not exists iDateMod datetime;
alter table PuUnitLinker add column if not exists CorpID int;

-- supplier notes (Pu.UnitNote)
create table if not exists PuUnitNote (NoteID int auto_increment primary key);
alter table PuUnitNote add column if not exists UnitID int default 0;
alter table PuUnitNote add column if not exists NoteDate datetime;
alter table PuUnitNote add column if not exists NoteTitle nvarchar(50);
alter table PuUnitNote add column if not exists NoteChk int default 0;
alter table PuUnitNote add column if not exists NoteAbout nvarchar(200);
alter table PuUnitNote add column if not exists iDateAdd datetime;
alter table PuUnitNote add column if not exists iDateMod datetime;
alter table PuUnitNote add column if not exists CorpID int;

-- purchase orders (OrderType 1, Pu.Cg) and purchase returns (OrderType 2, Pu.Ct)
create table if not exists PuOrder (OrderID int auto_increment primary key);
alter table PuOrder add column if not exists OrderDate datetime;
alter table PuOrder add column if not exists OrderType int default 0;
alter table PuOrder add column if not exists OrderNum nvarchar(50);
alter table PuOrder add column if not exists OrderChk int default 0;
alter table PuOrder add column if not exists OrderAbout nvarchar(200);
alter table PuOrder add column if not exists UnitID int default 0;
alter table PuOrder add column if not exists HrID int default 0;
alter table PuOrder add column if not exists Locked tinyint(1) default 0;
alter table PuOrder add column if not exists OrderIn decimal(18,4) default 0;
alter table PuOrder add column if not exists OrderOut decimal(18,4) default 0;
alter table PuOrder add column if not exists PayIn decimal(18,4) default 0;
alter table PuOrder add column if not exists PayOut decimal(18,4) default 0;
alter table PuOrder add column if not exists FeeIn decimal(18,4) default 0;
alter table PuOrder add column if not exists FeeOut decimal(18,4) default 0;
alter table PuOrder add column if not exists WhsIn decimal(18,4) default 0;
alter table PuOrder add column if not exists WhsOut decimal(18,4) default 0;
alter table PuOrder add column if not exists VatIn decimal(18,4) default 0;
alter table PuOrder add column if not exists VatOut decimal(18,4) default 0;
alter table PuOrder add column if not exists UserAdd nvarchar(50);
alter table PuOrder add column if not exists iDateAdd datetime;
alter table PuOrder add column if not exists iDateMod datetime;
alter table PuOrder add column if not exists CorpID int;
-- the code finds an order by its number (its own lines after the insert, warehouse and finance records):
-- a number is the company's once
create unique index if not exists PuOrder_CorpOrderNum on PuOrder (CorpID, OrderNum);

-- order lines (Pu.CgDetail: AmountIn, Pu.CtDetail: AmountOut)
create table if not exists PuOrderDetail (DetailID int auto_increment primary key);
alter table PuOrderDetail add column if not exists OrderID int default 0;
alter table PuOrderDetail add column if not exists UnitID int default 0;
alter table PuOrderDetail add column if not exists ItemID int default 0;
alter table PuOrderDetail add column if not exists DetailPrice decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists AmountIn decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists AmountOut decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists WhsIn decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists WhsOut decimal(18,4) default 0;
alter table PuOrderDetail add column if not exists iDateAdd datetime;
alter table PuOrderDetail add column if not exists iDateMod datetime;
alter table PuOrderDetail add column if not exists CorpID int;

-- other areas' tables the purchasing jobs read or write (their own files may add more columns)
-- company counters of the order numbers (CG..., CT...)
create table if not exists Corp (CorpID int auto_increment primary key);
alter table Corp add column if not exists AutoCG int default 0;
alter table Corp add column if not exists AutoCT int default 0;

-- check states given to new records (SysParameterChk): per company, copied from the global list on first use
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

-- new suppliers, purchase orders and returns start "waiting for approval" (PuUnitChk/PuCgChk/PuCtChk = 2)
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PuUnitChk', '供应商审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PuUnitChk');
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PuCgChk', '采购订单审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PuCgChk');
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PuCtChk', '采购退货审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PuCtChk');

-- records that keep a supplier or an order from being deleted, and the items counted by NumberMap
create table if not exists FaMoney (MoneyID int auto_increment primary key);
alter table FaMoney add column if not exists UnitID int default 0;
alter table FaMoney add column if not exists CorpID int;

create table if not exists FaVat (VatID int auto_increment primary key);
alter table FaVat add column if not exists UnitID int default 0;
alter table FaVat add column if not exists CorpID int;

create table if not exists WhWhs (WhsID int auto_increment primary key);
alter table WhWhs add column if not exists UnitID int default 0;
alter table WhWhs add column if not exists LinkNum nvarchar(50);
alter table WhWhs add column if not exists CorpID int;

create table if not exists WhItem (ItemID int auto_increment primary key);
alter table WhItem add column if not exists isBuy tinyint(1) default 0;
alter table WhItem add column if not exists Deleted tinyint(1) default 0;
alter table WhItem add column if not exists CorpID int;

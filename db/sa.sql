-- Sa: sales (customers, their addresses/contacts/notes, sales orders and returns with their lines).
-- Tables, columns from the code's own SQL (src/**/Sa, Helper/SaState.cs).

create table if not exists SaUnit (UnitID int auto_increment primary key);
alter table SaUnit add column if not exists UnitName nvarchar(50);
alter table SaUnit add column if not exists UnitBoss nvarchar(50);
alter table SaUnit add column if not exists AreaID int;
alter table SaUnit add column if not exists UnitAddress nvarchar(50);
alter table SaUnit add column if not exists UnitSite nvarchar(50);
alter table SaUnit add column if not exists UnitTaxNum nvarchar(30);
alter table SaUnit add column if not exists UnitBank nvarchar(50);
alter table SaUnit add column if not exists UnitBankNum nvarchar(30);
alter table SaUnit add column if not exists UnitAbout nvarchar(200);
alter table SaUnit add column if not exists HrID int default 0;
alter table SaUnit add column if not exists SaUnitTagID int default 0;
alter table SaUnit add column if not exists UnitChk int default 0;
alter table SaUnit add column if not exists Annul tinyint(1) default 0;
alter table SaUnit add column if not exists UserAdd nvarchar(10);
alter table SaUnit add column if not exists iDateAdd datetime;
alter table SaUnit add column if not exists iDateMod datetime;
alter table SaUnit add column if not exists CorpID int;
alter table SaUnit add column if not exists Deleted tinyint(1) default 0;
alter table SaUnit add column if not exists TotalOrderIn decimal(18,4) default 0;
alter table SaUnit add column if not exists TotalOrderOut decimal(18,4) default 0;
alter table SaUnit add column if not exists TotalWhsIn decimal(18,4) default 0;
alter table SaUnit add column if not exists TotalWhsOut decimal(18,4) default 0;
alter table SaUnit add column if not exists TotalFeeIn decimal(18,4) default 0;
alter table SaUnit add column if not exists TotalFeeOut decimal(18,4) default 0;

create table if not exists SaUnitAddr (AddrID int auto_increment primary key);
alter table SaUnitAddr add column if not exists UnitID int;
alter table SaUnitAddr add column if not exists AddrTitle nvarchar(50);
alter table SaUnitAddr add column if not exists Address nvarchar(200);
alter table SaUnitAddr add column if not exists AddrLinker nvarchar(50);
alter table SaUnitAddr add column if not exists AddrTel nvarchar(30);
alter table SaUnitAddr add column if not exists AddrAbout nvarchar(200);
alter table SaUnitAddr add column if not exists iDateAdd datetime;
alter table SaUnitAddr add column if not exists iDateMod datetime;
alter table SaUnitAddr add column if not exists CorpID int;

create table if not exists SaUnitLinker (LinkerID int auto_increment primary key);
alter table SaUnitLinker add column if not exists UnitID int;
alter table SaUnitLinker add column if not exists LinkerName nvarchar(50);
alter table SaUnitLinker add column if not exists LinkerSex tinyint(1) default 0;
alter table SaUnitLinker add column if not exists LinkerJob nvarchar(50);
alter table SaUnitLinker add column if not exists LinkerTel nvarchar(30);
alter table SaUnitLinker add column if not exists LinkerMobile nvarchar(30);
alter table SaUnitLinker add column if not exists LinkerFax nvarchar(30);
alter table SaUnitLinker add column if not exists LinkerEmail nvarchar(50);
alter table SaUnitLinker add column if not exists LinkerQQ nvarchar(30);
alter table SaUnitLinker add column if not exists LinkerAbout nvarchar(200);
alter table SaUnitLinker add column if not exists iDateAdd datetime;
alter table SaUnitLinker add column if not exists iDateMod datetime;
alter table SaUnitLinker add column if not exists CorpID int;

create table if not exists SaUnitNote (NoteID int auto_increment primary key);
alter table SaUnitNote add column if not exists UnitID int;
alter table SaUnitNote add column if not exists NoteDate datetime;
alter table SaUnitNote add column if not exists NoteTitle nvarchar(50);
alter table SaUnitNote add column if not exists NoteChk int default 0;
alter table SaUnitNote add column if not exists NoteAbout nvarchar(200);
alter table SaUnitNote add column if not exists iDateAdd datetime;
alter table SaUnitNote add column if not exists iDateMod datetime;
alter table SaUnitNote add column if not exists CorpID int;

create table if not exists SaOrder (OrderID int auto_increment primary key);
alter table SaOrder add column if not exists OrderDate datetime;
alter table SaOrder add column if not exists OrderType int;
alter table SaOrder add column if not exists OrderNum nvarchar(30);
alter table SaOrder add column if not exists OrderChk int default 0;
alter table SaOrder add column if not exists OrderAbout nvarchar(200);
alter table SaOrder add column if not exists UnitID int;
alter table SaOrder add column if not exists HrID int default 0;
alter table SaOrder add column if not exists Locked tinyint(1) default 0;
alter table SaOrder add column if not exists iDateAdd datetime;
alter table SaOrder add column if not exists iDateMod datetime;
alter table SaOrder add column if not exists UserAdd nvarchar(10);
alter table SaOrder add column if not exists CorpID int;
alter table SaOrder add column if not exists OrderIn decimal(18,4) default 0;
alter table SaOrder add column if not exists OrderOut decimal(18,4) default 0;
alter table SaOrder add column if not exists PayIn decimal(18,4) default 0;
alter table SaOrder add column if not exists PayOut decimal(18,4) default 0;
alter table SaOrder add column if not exists FeeIn decimal(18,4) default 0;
alter table SaOrder add column if not exists FeeOut decimal(18,4) default 0;
alter table SaOrder add column if not exists WhsIn decimal(18,4) default 0;
alter table SaOrder add column if not exists WhsOut decimal(18,4) default 0;
alter table SaOrder add column if not exists VatIn decimal(18,4) default 0;
alter table SaOrder add column if not exists VatOut decimal(18,4) default 0;

create table if not exists SaOrderDetail (DetailID int auto_increment primary key);
alter table SaOrderDetail add column if not exists UnitID int;
alter table SaOrderDetail add column if not exists OrderID int;
alter table SaOrderDetail add column if not exists ItemID int;
alter table SaOrderDetail add column if not exists DetailPrice decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists AmountIn decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists AmountOut decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists WhsIn decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists WhsOut decimal(18,4) default 0;
alter table SaOrderDetail add column if not exists iDateAdd datetime;
alter table SaOrderDetail add column if not exists iDateMod datetime;
alter table SaOrderDetail add column if not exists CorpID int;

-- Tables of other areas that the sales jobs read or write (their owners may add more columns).

create table if not exists sysParameter (ParameterID int auto_increment primary key);
alter table sysParameter add column if not exists ParameterName nvarchar(50);
alter table sysParameter add column if not exists ParameterTitle nvarchar(50);
alter table sysParameter add column if not exists ParameterValue nvarchar(200);
alter table sysParameter add column if not exists CorpID int;
alter table sysParameter add column if not exists iDateAdd datetime;
alter table sysParameter add column if not exists iDateMod datetime;

create table if not exists sysParameterGlobal (ParameterID int auto_increment primary key);
alter table sysParameterGlobal add column if not exists ParameterName nvarchar(50);
alter table sysParameterGlobal add column if not exists ParameterTitle nvarchar(50);
alter table sysParameterGlobal add column if not exists ParameterValue nvarchar(200);

create table if not exists Corp (CorpID int auto_increment primary key);
alter table Corp add column if not exists AutoXS int default 0;
alter table Corp add column if not exists AutoXT int default 0;

create table if not exists WhWhs (WhsID int auto_increment primary key);
alter table WhWhs add column if not exists UnitID int;
alter table WhWhs add column if not exists LinkNum nvarchar(30);
alter table WhWhs add column if not exists CorpID int;

create table if not exists WhItem (ItemID int auto_increment primary key);
alter table WhItem add column if not exists isSell tinyint(1) default 0;
alter table WhItem add column if not exists Deleted tinyint(1) default 0;
alter table WhItem add column if not exists CorpID int;

create table if not exists FaMoney (MoneyID int auto_increment primary key);
alter table FaMoney add column if not exists UnitID int;
alter table FaMoney add column if not exists CorpID int;

create table if not exists FaVat (VatID int auto_increment primary key);
alter table FaVat add column if not exists UnitID int;
alter table FaVat add column if not exists CorpID int;

-- Default check states of new customers, sales orders and sales returns (SysParameterChk copies them per company).
insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) select 'SaUnitChk','客户审核','2' from dual where not exists (select 1 from sysParameterGlobal where ParameterName='SaUnitChk');
insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) select 'SaXsChk','销售订单审核','2' from dual where not exists (select 1 from sysParameterGlobal where ParameterName='SaXsChk');
insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) select 'SaXtChk','销售退货审核','2' from dual where not exists (select 1 from sysParameterGlobal where ParameterName='SaXtChk');

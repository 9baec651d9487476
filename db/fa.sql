-- Fa: finance (Money, Vat). Tables of other areas get only the columns the Fa jobs use.

-- money records: receipts/payments of staff (Hr) and units, transfers (Zz) between accounts
create table if not exists FaMoney (MoneyID int auto_increment primary key);
alter table FaMoney add column if not exists MoneyNum nvarchar(50);
alter table FaMoney add column if not exists MoneyType int default 0;
alter table FaMoney add column if not exists MoneyDate datetime;
alter table FaMoney add column if not exists BookID int default 0;
alter table FaMoney add column if not exists AccountID int default 0;
alter table FaMoney add column if not exists PayTagID int default 0;
alter table FaMoney add column if not exists MoneyIn decimal(18,4) default 0;
alter table FaMoney add column if not exists MoneyOut decimal(18,4) default 0;
alter table FaMoney add column if not exists MoneyAbout nvarchar(500);
alter table FaMoney add column if not exists MoneyChk int default 0;
alter table FaMoney add column if not exists LinkNum nvarchar(50);
alter table FaMoney add column if not exists HrID int default 0;
alter table FaMoney add column if not exists UnitID int default 0;
alter table FaMoney add column if not exists Locked tinyint(1) default 0;
alter table FaMoney add column if not exists UserAdd nvarchar(50);
alter table FaMoney add column if not exists iDateAdd datetime;
alter table FaMoney add column if not exists iDateMod datetime;
alter table FaMoney add column if not exists CorpID int;

-- VAT invoices: received (VatIn) and issued (VatOut, Cp)
create table if not exists FaVat (VatID int auto_increment primary key);
alter table FaVat add column if not exists VatNum nvarchar(50);
alter table FaVat add column if not exists VatDate datetime;
alter table FaVat add column if not exists VatTagID int default 0;
alter table FaVat add column if not exists VatIn decimal(18,4) default 0;
alter table FaVat add column if not exists VatOut decimal(18,4) default 0;
alter table FaVat add column if not exists VatAbout nvarchar(500);
alter table FaVat add column if not exists VatChk int default 0;
alter table FaVat add column if not exists LinkNum nvarchar(50);
alter table FaVat add column if not exists UnitID int default 0;
alter table FaVat add column if not exists Locked tinyint(1) default 0;
alter table FaVat add column if not exists UserAdd nvarchar(50);
alter table FaVat add column if not exists iDateAdd datetime;
alter table FaVat add column if not exists iDateMod datetime;
alter table FaVat add column if not exists CorpID int;

-- books and accounts: their running in/out totals (stateSysBookValue, stateSysAccountValue)
create table if not exists sysBook (BookID int auto_increment primary key);
alter table sysBook add column if not exists BookIn decimal(18,4) default 0;
alter table sysBook add column if not exists BookOut decimal(18,4) default 0;
alter table sysBook add column if not exists iDateMod datetime;
alter table sysBook add column if not exists CorpID int;

create table if not exists sysAccount (AccountID int auto_increment primary key);
alter table sysAccount add column if not exists AccountName nvarchar(50);
alter table sysAccount add column if not exists AccountStart decimal(18,4) default 0;
alter table sysAccount add column if not exists AccountIn decimal(18,4) default 0;
alter table sysAccount add column if not exists AccountOut decimal(18,4) default 0;
alter table sysAccount add column if not exists iDateMod datetime;
alter table sysAccount add column if not exists CorpID int;

-- company counters of the money numbers (FK, SK, ZZ)
create table if not exists Corp (CorpID int auto_increment primary key);
alter table Corp add column if not exists AutoFK int default 0;
alter table Corp add column if not exists AutoSK int default 0;
alter table Corp add column if not exists AutoZZ int default 0;

-- check states and other switches (SysParameterChk): per company, copied from the global list on first use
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

-- orders and units: money received/paid (Pay), fees (Fee) and VAT moved by the Fa records
create table if not exists SaOrder (OrderID int auto_increment primary key);
alter table SaOrder add column if not exists OrderNum nvarchar(50);
alter table SaOrder add column if not exists UnitID int default 0;
alter table SaOrder add column if not exists FeeIn decimal(18,4) default 0;
alter table SaOrder add column if not exists FeeOut decimal(18,4) default 0;
alter table SaOrder add column if not exists PayIn decimal(18,4) default 0;
alter table SaOrder add column if not exists PayOut decimal(18,4) default 0;
alter table SaOrder add column if not exists VatIn decimal(18,4) default 0;
alter table SaOrder add column if not exists VatOut decimal(18,4) default 0;
alter table SaOrder add column if not exists iDateMod datetime;
alter table SaOrder add column if not exists CorpID int;

create table if not exists PuOrder (OrderID int auto_increment primary key);
alter table PuOrder add column if not exists OrderNum nvarchar(50);
alter table PuOrder add column if not exists UnitID int default 0;
alter table PuOrder add column if not exists FeeIn decimal(18,4) default 0;
alter table PuOrder add column if not exists FeeOut decimal(18,4) default 0;
alter table PuOrder add column if not exists PayIn decimal(18,4) default 0;
alter table PuOrder add column if not exists PayOut decimal(18,4) default 0;
alter table PuOrder add column if not exists VatIn decimal(18,4) default 0;
alter table PuOrder add column if not exists VatOut decimal(18,4) default 0;
alter table PuOrder add column if not exists iDateMod datetime;
alter table PuOrder add column if not exists CorpID int;

create table if not exists SaUnit (UnitID int auto_increment primary key);
alter table SaUnit add column if not exists TotalFeeIn decimal(18,4) default 0;
alter table SaUnit add column if not exists TotalFeeOut decimal(18,4) default 0;
alter table SaUnit add column if not exists TotalOrderIn decimal(18,4) default 0;
alter table SaUnit add column if not exists TotalOrderOut decimal(18,4) default 0;
alter table SaUnit add column if not exists iDateMod datetime;
alter table SaUnit add column if not exists CorpID int;

create table if not exists PuUnit (UnitID int auto_increment primary key);
alter table PuUnit add column if not exists TotalFeeIn decimal(18,4) default 0;
alter table PuUnit add column if not exists TotalFeeOut decimal(18,4) default 0;
alter table PuUnit add column if not exists TotalOrderIn decimal(18,4) default 0;
alter table PuUnit add column if not exists TotalOrderOut decimal(18,4) default 0;
alter table PuUnit add column if not exists iDateMod datetime;
alter table PuUnit add column if not exists CorpID int;

-- the Fa switches a new company starts with (SysParameterChk copies them to sysParameter on first use):
-- check state of a new record (2 = to be approved, 3 = valid); IsNegativeMoney 1 = allowed, 2 = refused
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
select p.n, p.t, p.v from (
  select 'FaMoneyHrSkChk' n, 'Staff receipt check state' t, 3 v union all
  select 'FaMoneyHrFkChk', 'Staff payment check state', 3 union all
  select 'FaMoneyUnitSkChk', 'Unit receipt check state', 3 union all
  select 'FaMoneyUnitFkChk', 'Unit payment check state', 3 union all
  select 'FaMoneyZzChk', 'Transfer check state', 3 union all
  select 'FaVatRpChk', 'VAT received check state', 3 union all
  select 'FaVatCpChk', 'VAT issued check state', 3 union all
  select 'IsNegativeMoney', 'Negative account balance allowed', 1
) p where not exists (select 1 from sysParameterGlobal g where g.ParameterName = p.n);

-- Sys: the settings jobs (namespace prileVex.Sys). Columns from the code's own SQL.

-- departments (SysDept: two levels, ordered by OrderIDA then OrderIDB)
create table if not exists sysDept (DeptID int auto_increment primary key);
alter table sysDept add column if not exists DeptName nvarchar(50);
alter table sysDept add column if not exists ParentID int default 0;
alter table sysDept add column if not exists OrderIDA int default 0;
alter table sysDept add column if not exists OrderIDB int default 0;
alter table sysDept add column if not exists isClass tinyint(1) default 0;
alter table sysDept add column if not exists Annul tinyint(1) default 0;
alter table sysDept add column if not exists CorpID int;
alter table sysDept add column if not exists iDateAdd datetime;
alter table sysDept add column if not exists iDateMod datetime;
alter table sysDept add column if not exists Deleted tinyint(1) default 0;

-- depots (SysDepot)
create table if not exists sysDepot (DepotID int auto_increment primary key);
alter table sysDepot add column if not exists DepotName nvarchar(50);
alter table sysDepot add column if not exists DepotLinker nvarchar(50);
alter table sysDepot add column if not exists DepotTel nvarchar(50);
alter table sysDepot add column if not exists DepotAddress nvarchar(100);
alter table sysDepot add column if not exists Annul tinyint(1) default 0;
alter table sysDepot add column if not exists iOrderID int default 0;
alter table sysDepot add column if not exists iDateAdd datetime;
alter table sysDepot add column if not exists iDateMod datetime;
alter table sysDepot add column if not exists CorpID int;
alter table sysDepot add column if not exists Deleted tinyint(1) default 0;

-- areas (SysArea: three levels, ordered by OrderIDA, OrderIDB, OrderIDC)
create table if not exists sysArea (AreaID int auto_increment primary key);
alter table sysArea add column if not exists AreaName nvarchar(50);
alter table sysArea add column if not exists ParentID int default 0;
alter table sysArea add column if not exists ParentPath nvarchar(255);
alter table sysArea add column if not exists OrderIDA int default 0;
alter table sysArea add column if not exists OrderIDB int default 0;
alter table sysArea add column if not exists OrderIDC int default 0;
alter table sysArea add column if not exists isClass tinyint(1) default 0;
alter table sysArea add column if not exists Annul tinyint(1) default 0;
alter table sysArea add column if not exists iDateAdd datetime;
alter table sysArea add column if not exists iDateMod datetime;
alter table sysArea add column if not exists CorpID int;
alter table sysArea add column if not exists Deleted tinyint(1) default 0;

-- books of account (SysBook)
create table if not exists sysBook (BookID int auto_increment primary key);
alter table sysBook add column if not exists BookName nvarchar(50);
alter table sysBook add column if not exists OpenIn tinyint(1) default 0;
alter table sysBook add column if not exists OpenOut tinyint(1) default 0;
alter table sysBook add column if not exists BookIn decimal(18,4) default 0;
alter table sysBook add column if not exists BookOut decimal(18,4) default 0;
alter table sysBook add column if not exists Annul tinyint(1) default 0;
alter table sysBook add column if not exists CorpID int;
alter table sysBook add column if not exists iOrderID int default 0;
alter table sysBook add column if not exists iDateAdd datetime;
alter table sysBook add column if not exists iDateMod datetime;
alter table sysBook add column if not exists Deleted tinyint(1) default 0;

-- money documents (Fa area); SysBook.Delete counts them per book
create table if not exists FaMoney (MoneyID int auto_increment primary key);
alter table FaMoney add column if not exists BookID int;
alter table FaMoney add column if not exists CorpID int;

-- accounts (SysAccount)
create table if not exists sysAccount (AccountID int auto_increment primary key);
alter table sysAccount add column if not exists AccountName nvarchar(50);
alter table sysAccount add column if not exists AccountStart decimal(18,4) default 0;
alter table sysAccount add column if not exists AccountIn decimal(18,4) default 0;
alter table sysAccount add column if not exists AccountOut decimal(18,4) default 0;
alter table sysAccount add column if not exists iOrderID int default 0;
alter table sysAccount add column if not exists Annul tinyint(1) default 0;
alter table sysAccount add column if not exists iDateAdd datetime;
alter table sysAccount add column if not exists iDateMod datetime;
alter table sysAccount add column if not exists CorpID int;
alter table sysAccount add column if not exists Deleted tinyint(1) default 0;

-- shifts (SysShift)
create table if not exists sysShift (ShiftID int auto_increment primary key);
alter table sysShift add column if not exists ShiftName nvarchar(50);
alter table sysShift add column if not exists ShiftStart nvarchar(20);
alter table sysShift add column if not exists ShiftEnd nvarchar(20);
alter table sysShift add column if not exists ShiftAttend int default 0;
alter table sysShift add column if not exists ShiftUser int default 0;
alter table sysShift add column if not exists Annul tinyint(1) default 0;
alter table sysShift add column if not exists CorpID int;
alter table sysShift add column if not exists iOrderID int default 0;
alter table sysShift add column if not exists iDateAdd datetime;
alter table sysShift add column if not exists iDateMod datetime;
alter table sysShift add column if not exists Deleted tinyint(1) default 0;

-- work kinds with piece prices (SysWork)
create table if not exists sysWork (WorkID int auto_increment primary key);
alter table sysWork add column if not exists WorkName nvarchar(50);
alter table sysWork add column if not exists WorkPriceIn decimal(18,4) default 0;
alter table sysWork add column if not exists WorkPriceBad decimal(18,4) default 0;
alter table sysWork add column if not exists DeptID int default 0;
alter table sysWork add column if not exists UnitID int default 0;
alter table sysWork add column if not exists iOrderID int default 0;
alter table sysWork add column if not exists Annul tinyint(1) default 0;
alter table sysWork add column if not exists CorpID int;
alter table sysWork add column if not exists iDateAdd datetime;
alter table sysWork add column if not exists iDateMod datetime;
alter table sysWork add column if not exists Deleted tinyint(1) default 0;

-- wage structure items (SysWageStru), ordered within their StruType
create table if not exists sysWageStru (StruID int auto_increment primary key);
alter table sysWageStru add column if not exists StruName nvarchar(50);
alter table sysWageStru add column if not exists StruType int default 0;
alter table sysWageStru add column if not exists Annul tinyint(1) default 0;
alter table sysWageStru add column if not exists CorpID int;
alter table sysWageStru add column if not exists iOrderID int default 0;
alter table sysWageStru add column if not exists iDateAdd datetime;
alter table sysWageStru add column if not exists iDateMod datetime;
alter table sysWageStru add column if not exists Deleted tinyint(1) default 0;

-- tags (SysExtraTag), ordered within their TagType
create table if not exists sysExtraTag (TagID int auto_increment primary key);
alter table sysExtraTag add column if not exists TagType int default 0;
alter table sysExtraTag add column if not exists TagName nvarchar(50);
alter table sysExtraTag add column if not exists TagRatio decimal(18,4) default 0;
alter table sysExtraTag add column if not exists iOrderID int default 0;
alter table sysExtraTag add column if not exists iDateAdd datetime;
alter table sysExtraTag add column if not exists iDateMod datetime;
alter table sysExtraTag add column if not exists Annul tinyint(1) default 0;
alter table sysExtraTag add column if not exists Deleted tinyint(1) default 0;
alter table sysExtraTag add column if not exists CorpID int;

-- parameters of the system with their default values (SysParameterChk falls back to these)
create table if not exists sysParameterGlobal (ParameterID int auto_increment primary key);
alter table sysParameterGlobal add column if not exists ParameterName nvarchar(50);
alter table sysParameterGlobal add column if not exists ParameterTitle nvarchar(100);
alter table sysParameterGlobal add column if not exists ParameterValue int default 0;

-- parameters of each company (SysParameter; copied from sysParameterGlobal when missing)
create table if not exists sysParameter (ParameterID int auto_increment primary key);
alter table sysParameter add column if not exists ParameterName nvarchar(50);
alter table sysParameter add column if not exists ParameterTitle nvarchar(100);
alter table sysParameter add column if not exists ParameterValue int default 0;
alter table sysParameter add column if not exists iDateAdd datetime;
alter table sysParameter add column if not exists iDateMod datetime;
alter table sysParameter add column if not exists CorpID int;

-- print templates (SysPrint)
create table if not exists SysPrint (PrintID int auto_increment primary key);
alter table SysPrint add column if not exists PrintName nvarchar(50);
alter table SysPrint add column if not exists PrintCode nvarchar(50);
alter table SysPrint add column if not exists PrintHeader text;
alter table SysPrint add column if not exists PrintFooter text;
alter table SysPrint add column if not exists iDateAdd datetime;
alter table SysPrint add column if not exists CorpID int;

-- companies (Corp); the Auto* counters number the documents of other areas
create table if not exists Corp (CorpID int auto_increment primary key);
alter table Corp add column if not exists CorpTel nvarchar(50);
alter table Corp add column if not exists CorpFax nvarchar(50);
alter table Corp add column if not exists CorpAddress nvarchar(50);
alter table Corp add column if not exists AutoCG int default 0;
alter table Corp add column if not exists AutoCK int default 0;
alter table Corp add column if not exists AutoCT int default 0;
alter table Corp add column if not exists AutoFK int default 0;
alter table Corp add column if not exists AutoPD int default 0;
alter table Corp add column if not exists AutoRK int default 0;
alter table Corp add column if not exists AutoSC int default 0;
alter table Corp add column if not exists AutoSK int default 0;
alter table Corp add column if not exists AutoXS int default 0;
alter table Corp add column if not exists AutoXT int default 0;
alter table Corp add column if not exists AutoZZ int default 0;

-- staff; Sys.Hr keeps the users of the company here (the Hr area uses the same table)
create table if not exists HrStaff (HrID int auto_increment primary key);
alter table HrStaff add column if not exists hrNum nvarchar(50);
alter table HrStaff add column if not exists HrName nvarchar(50);
alter table HrStaff add column if not exists DeptID int default 0;
alter table HrStaff add column if not exists HrDuty nvarchar(50);
alter table HrStaff add column if not exists HrSex int default 0;
alter table HrStaff add column if not exists HrMobile nvarchar(50);
alter table HrStaff add column if not exists HrAddress nvarchar(100);
alter table HrStaff add column if not exists ShiftID int default 0;
alter table HrStaff add column if not exists HrAtt int default 0;
alter table HrStaff add column if not exists HrStart datetime;
alter table HrStaff add column if not exists HrFormat datetime;
alter table HrStaff add column if not exists HrEnd datetime;
alter table HrStaff add column if not exists UserName nvarchar(50);
alter table HrStaff add column if not exists HrPhoto nvarchar(255);
alter table HrStaff add column if not exists PstID int default 0;
alter table HrStaff add column if not exists HrChk int default 0;
alter table HrStaff add column if not exists HrReward decimal(18,4) default 0;
alter table HrStaff add column if not exists HrFaultA int default 0;
alter table HrStaff add column if not exists HrFaultB int default 0;
alter table HrStaff add column if not exists HrFaultC int default 0;
alter table HrStaff add column if not exists HrMentA int default 0;
alter table HrStaff add column if not exists HrMentB int default 0;
alter table HrStaff add column if not exists HrMentC int default 0;
alter table HrStaff add column if not exists iType int default 0;
alter table HrStaff add column if not exists Annul tinyint(1) default 0;
alter table HrStaff add column if not exists iDateAdd datetime;
alter table HrStaff add column if not exists iDateMod datetime;
alter table HrStaff add column if not exists CorpID int;
alter table HrStaff add column if not exists Deleted tinyint(1) default 0;

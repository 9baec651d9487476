-- Schema of the ERP database, in MariaDB form (sql_mode=MSSQL, lower_case_table_names=1): the tables,
-- columns, views and procedures that the jobs use, taken from the code's own SQL, and the default parameters
-- a new company starts with. Loaded into a fresh database by stubs/mariadb/start.sh.

-- T-SQL's getdate()
create function getdate() returns datetime(3) not deterministic no sql return now(3);

-- clients logged in to the server and whether they must sync
create table syncClient (
  ClientID int auto_increment primary key,
  ClientIP varchar(64),
  PstID int,
  CorpID int,
  SyncState tinyint(1) default 0
);

-- last change time of each synchronized table, per company
create table synModule (
  ModuleID int auto_increment primary key,
  TableName varchar(64),
  ServerTime datetime(3),
  CorpID int
);

-- books of account (SysBook)
create table sysBook (
  BookID int auto_increment primary key,
  BookName nvarchar(50),
  OpenIn tinyint(1) default 0,
  OpenOut tinyint(1) default 0,
  BookIn decimal(18,4) default 0,
  BookOut decimal(18,4) default 0,
  Annul tinyint(1) default 0,
  CorpID int,
  iOrderID int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  Deleted tinyint(1) default 0
);

-- accounts (SysAccount)
create table sysAccount (
  AccountID int auto_increment primary key,
  AccountName nvarchar(50),
  AccountStart decimal(18,4) default 0,
  AccountIn decimal(18,4) default 0,
  AccountOut decimal(18,4) default 0,
  iOrderID int default 0,
  Annul tinyint(1) default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int,
  Deleted tinyint(1) default 0
);

-- companies (Corp); the Auto* counters number the documents of other areas
create table Corp (
  CorpID int auto_increment primary key,
  CorpTel nvarchar(50),
  CorpFax nvarchar(50),
  CorpAddress nvarchar(50),
  AutoCG int default 0,
  AutoCK int default 0,
  AutoCT int default 0,
  AutoFK int default 0,
  AutoPD int default 0,
  AutoRK int default 0,
  AutoSC int default 0,
  AutoSK int default 0,
  AutoXS int default 0,
  AutoXT int default 0,
  AutoZZ int default 0
);

-- parameters of each company (SysParameter; copied from sysParameterGlobal when missing)
create table sysParameter (
  ParameterID int auto_increment primary key,
  ParameterName nvarchar(50),
  ParameterTitle nvarchar(100),
  ParameterValue int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- parameters of the system with their default values (SysParameterChk falls back to these)
create table sysParameterGlobal (
  ParameterID int auto_increment primary key,
  ParameterName nvarchar(50),
  ParameterTitle nvarchar(100),
  ParameterValue int default 0
);

-- departments (SysDept: two levels, ordered by OrderIDA then OrderIDB)
create table sysDept (
  DeptID int auto_increment primary key,
  DeptName nvarchar(50),
  ParentID int default 0,
  OrderIDA int default 0,
  OrderIDB int default 0,
  isClass tinyint(1) default 0,
  Annul tinyint(1) default 0,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  Deleted tinyint(1) default 0
);

-- depots (SysDepot)
create table sysDepot (
  DepotID int auto_increment primary key,
  DepotName nvarchar(50),
  DepotLinker nvarchar(50),
  DepotTel nvarchar(50),
  DepotAddress nvarchar(100),
  Annul tinyint(1) default 0,
  iOrderID int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int,
  Deleted tinyint(1) default 0
);

-- areas (SysArea: three levels, ordered by OrderIDA, OrderIDB, OrderIDC)
create table sysArea (
  AreaID int auto_increment primary key,
  AreaName nvarchar(50),
  ParentID int default 0,
  ParentPath nvarchar(255),
  OrderIDA int default 0,
  OrderIDB int default 0,
  OrderIDC int default 0,
  isClass tinyint(1) default 0,
  Annul tinyint(1) default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int,
  Deleted tinyint(1) default 0
);

-- shifts (SysShift)
create table sysShift (
  ShiftID int auto_increment primary key,
  ShiftName nvarchar(50),
  ShiftStart nvarchar(20),
  ShiftEnd nvarchar(20),
  ShiftAttend int default 0,
  ShiftUser int default 0,
  Annul tinyint(1) default 0,
  CorpID int,
  iOrderID int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  Deleted tinyint(1) default 0
);

-- work kinds with piece prices (SysWork)
create table sysWork (
  WorkID int auto_increment primary key,
  WorkName nvarchar(50),
  WorkPriceIn decimal(18,4) default 0,
  WorkPriceBad decimal(18,4) default 0,
  DeptID int default 0,
  UnitID int default 0,
  iOrderID int default 0,
  Annul tinyint(1) default 0,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  Deleted tinyint(1) default 0
);

-- wage structure items (SysWageStru), ordered within their StruType
create table sysWageStru (
  StruID int auto_increment primary key,
  StruName nvarchar(50),
  StruType int default 0,
  Annul tinyint(1) default 0,
  CorpID int,
  iOrderID int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  Deleted tinyint(1) default 0
);

-- tags (SysExtraTag), ordered within their TagType
create table sysExtraTag (
  TagID int auto_increment primary key,
  TagType int default 0,
  TagName nvarchar(50),
  TagRatio decimal(18,4) default 0,
  iOrderID int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  Annul tinyint(1) default 0,
  Deleted tinyint(1) default 0,
  CorpID int
);

-- print templates (SysPrint)
create table SysPrint (
  PrintID int auto_increment primary key,
  PrintName nvarchar(50),
  PrintCode nvarchar(50),
  PrintHeader text,
  PrintFooter text,
  iDateAdd datetime(3),
  CorpID int
);

-- staff records (Hr; also Sys.Hr): check state HrChk, overtime balances, reward counters
create table HrStaff (
  HrID int auto_increment primary key,
  HrNum nvarchar(30),
  HrPhoto nvarchar(50),
  HrName nvarchar(50),
  HrSex tinyint(1) default 0,
  DeptID int,
  HrDuty nvarchar(50),
  ShiftID int,
  HrAtt tinyint(1) default 0,
  HrStart datetime(3),
  HrChk int default 0,
  StaffType int default 0,
  HrFormat datetime(3),
  HrEnd datetime(3),
  HrBirthday datetime(3),
  HrMarry int default 0,
  HrEdu nvarchar(50),
  HrBelief nvarchar(50),
  HrIDnum nvarchar(30),
  HrJobYear int default 0,
  HrBank nvarchar(50),
  HrBankNum nvarchar(30),
  HrMobile nvarchar(50),
  HrEmail nvarchar(50),
  HrRegAddress nvarchar(50),
  HrAddress nvarchar(50),
  HrAbout nvarchar(200),
  UserAdd nvarchar(10),
  UserName nvarchar(50),
  CorpID int,
  PstID int default 0,
  HrExtraIn decimal(18,4) default 0,
  HrExtraOut decimal(18,4) default 0,
  HrReward int default 0,
  HrFaultA int default 0,
  HrFaultB int default 0,
  HrFaultC int default 0,
  HrMentA int default 0,
  HrMentB int default 0,
  HrMentC int default 0,
  iType int default 0,
  Annul tinyint(1) default 0,
  Deleted tinyint(1) default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

-- labour contracts (Lab)
create table HrStaffLab (
  LabID int auto_increment primary key,
  LabTagID int,
  LabNum nvarchar(30),
  LabStart datetime(3),
  LabEnd datetime(3),
  LabAbout nvarchar(200),
  HrID int,
  DeptID int,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

-- staff contacts (Linker)
create table HrStaffLinker (
  LinkerID int auto_increment primary key,
  LinkerName nvarchar(50),
  LinkerRelat nvarchar(20),
  LinkerSex tinyint(1) default 0,
  LinkerTel nvarchar(50),
  LinkerMobile nvarchar(50),
  LinkerQQ nvarchar(50),
  LinkerEmail nvarchar(50),
  LinkerAddress nvarchar(50),
  HrID int,
  DeptID int,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

-- post changes (Post)
create table HrStaffPost (
  PostID int auto_increment primary key,
  PostDate datetime(3),
  DeptID int,
  HrDuty nvarchar(50),
  PostAbout nvarchar(200),
  HrID int,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

-- insurance (Sos)
create table HrStaffSos (
  SosID int auto_increment primary key,
  SosTagID int,
  SosNum nvarchar(30),
  SosStart datetime(3),
  SosEnd datetime(3),
  SosAbout nvarchar(200),
  HrID int,
  DeptID int,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

-- attendance (Att); adds to the month's HrWage row
create table HrAtt (
  AttID int auto_increment primary key,
  AttDate datetime(3),
  AttType int default 0,
  ShiftID int,
  ShiftStart datetime(3),
  ShiftEnd datetime(3),
  AttStart datetime(3),
  AttEnd datetime(3),
  iStart int default 0,
  iEnd int default 0,
  iEditStart int default 0,
  iEditEnd int default 0,
  iExtraIn decimal(18,4) default 0,
  iExtraOut decimal(18,4) default 0,
  iLeave decimal(18,4) default 0,
  iAbsent int default 0,
  AttAbout nvarchar(200),
  HrID int,
  DeptID int,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

-- overtime in (ExtraType 1, ExtraIn) and out (ExtraType 2, ExtraOut)
create table HrExtra (
  ExtraID int auto_increment primary key,
  ExtraDate datetime(3),
  ExtraType int default 0,
  ExtraStart datetime(3),
  ExtraEnd datetime(3),
  ExtraTagID int,
  ExtraHour decimal(18,4) default 0,
  ExtraHolsIn decimal(18,4) default 0,
  ExtraHolsOut decimal(18,4) default 0,
  ExtraMoneyIn decimal(18,4) default 0,
  ExtraMoneyOut decimal(18,4) default 0,
  ExtraAbout nvarchar(200),
  ExtraChk int default 0,
  HrID int,
  DeptID int,
  CorpID int,
  UserAdd nvarchar(10),
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

-- rewards and penalties (Reward)
create table HrReward (
  RewardID int auto_increment primary key,
  RewardDate datetime(3),
  StruType int default 0,
  StruID int,
  MoneyIn decimal(18,4) default 0,
  MoneyOut decimal(18,4) default 0,
  HrMentA int default 0,
  HrMentB int default 0,
  HrMentC int default 0,
  HrFaultA int default 0,
  HrFaultB int default 0,
  HrFaultC int default 0,
  RewardAbout nvarchar(200),
  HrID int,
  DeptID int,
  CorpID int,
  UserAdd nvarchar(10),
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

-- one row per staff and month (Wage; kept up by Att, ExtraIn, ExtraOut, Reward via NewHrWage)
create table HrWage (
  WageID int auto_increment primary key,
  iYear int,
  iMonth int,
  WageDay decimal(18,4) default 0,
  WageLateTime int default 0,
  WageLateNum int default 0,
  WageExtraInHour decimal(18,4) default 0,
  WageExtraOutHour decimal(18,4) default 0,
  WageExtraIn decimal(18,4) default 0,
  WageExtraOut decimal(18,4) default 0,
  WageAbsent decimal(18,4) default 0,
  WageAttIn decimal(18,4) default 0,
  WageAttOut decimal(18,4) default 0,
  WageJobIn decimal(18,4) default 0,
  WageJobOut decimal(18,4) default 0,
  WageOtherIn decimal(18,4) default 0,
  WageOtherOut decimal(18,4) default 0,
  WageCash decimal(18,4) default 0,
  WageAgent decimal(18,4) default 0,
  WageBase decimal(18,4) default 0,
  WagePiece decimal(18,4) default 0,
  WageOvertime decimal(18,4) default 0,
  WageAward decimal(18,4) default 0,
  WagePunish decimal(18,4) default 0,
  WageTotal decimal(18,4) default 0,
  WagePaid decimal(18,4) default 0,
  WageFaultA int default 0,
  WageFaultB int default 0,
  WageFaultC int default 0,
  WageMentA int default 0,
  WageMentB int default 0,
  WageMentC int default 0,
  HrID int,
  DeptID int,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

-- purchase orders (OrderType 1, Pu.Cg) and purchase returns (OrderType 2, Pu.Ct)
create table PuOrder (
  OrderID int auto_increment primary key,
  OrderDate datetime(3),
  OrderType int default 1,
  OrderNum nvarchar(50),
  OrderChk int default 0,
  OrderAbout nvarchar(500),
  UnitID int default 0,
  HrID int default 0,
  Locked tinyint(1) default 0,
  OrderIn decimal(18,4) default 0,
  OrderOut decimal(18,4) default 0,
  PayIn decimal(18,4) default 0,
  PayOut decimal(18,4) default 0,
  FeeIn decimal(18,4) default 0,
  FeeOut decimal(18,4) default 0,
  WhsIn decimal(18,4) default 0,
  WhsOut decimal(18,4) default 0,
  VatIn decimal(18,4) default 0,
  VatOut decimal(18,4) default 0,
  UserAdd nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- suppliers (Pu.Unit)
create table PuUnit (
  UnitID int auto_increment primary key,
  UnitName nvarchar(50),
  UnitBoss nvarchar(50),
  AreaID int default 0,
  UnitAddress nvarchar(50),
  UnitSite nvarchar(50),
  UnitTaxNum nvarchar(30),
  UnitBank nvarchar(50),
  UnitBankNum nvarchar(30),
  UnitAbout nvarchar(200),
  HrID int default 0,
  PuUnitTagID int default 0,
  UnitChk int default 0,
  Annul tinyint(1) default 0,
  Deleted tinyint(1) default 0,
  TotalOrderIn decimal(18,4) default 0,
  TotalOrderOut decimal(18,4) default 0,
  TotalWhsIn decimal(18,4) default 0,
  TotalWhsOut decimal(18,4) default 0,
  TotalFeeIn decimal(18,4) default 0,
  TotalFeeOut decimal(18,4) default 0,
  UserAdd nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- supplier addresses (Pu.UnitAddr)
create table PuUnitAddr (
  AddrID int auto_increment primary key,
  UnitID int default 0,
  AddrLinker nvarchar(50),
  AddrTitle nvarchar(50),
  Address nvarchar(200),
  AddrAbout nvarchar(200),
  AddrTel nvarchar(30),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- supplier contacts (Pu.UnitLinker)
create table PuUnitLinker (
  LinkerID int auto_increment primary key,
  UnitID int default 0,
  LinkerName nvarchar(50),
  LinkerSex tinyint(1) default 0,
  LinkerJob nvarchar(50),
  LinkerTel nvarchar(30),
  LinkerMobile nvarchar(30),
  LinkerFax nvarchar(30),
  LinkerEmail nvarchar(50),
  LinkerQQ nvarchar(30),
  LinkerAbout nvarchar(200),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- supplier notes (Pu.UnitNote)
create table PuUnitNote (
  NoteID int auto_increment primary key,
  UnitID int default 0,
  NoteDate datetime(3),
  NoteTitle nvarchar(50),
  NoteChk int default 0,
  NoteAbout nvarchar(200),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- order lines (Pu.CgDetail: AmountIn, Pu.CtDetail: AmountOut)
create table PuOrderDetail (
  DetailID int auto_increment primary key,
  OrderID int default 0,
  UnitID int default 0,
  ItemID int default 0,
  DetailPrice decimal(18,4) default 0,
  AmountIn decimal(18,4) default 0,
  AmountOut decimal(18,4) default 0,
  WhsIn decimal(18,4) default 0,
  WhsOut decimal(18,4) default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

create table SaOrder (
  OrderID int auto_increment primary key,
  OrderDate datetime(3),
  OrderType int default 1,
  OrderNum nvarchar(50),
  OrderChk int default 0,
  OrderAbout nvarchar(500),
  UnitID int default 0,
  HrID int default 0,
  Locked tinyint(1) default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  UserAdd nvarchar(50),
  CorpID int,
  OrderIn decimal(18,4) default 0,
  OrderOut decimal(18,4) default 0,
  PayIn decimal(18,4) default 0,
  PayOut decimal(18,4) default 0,
  FeeIn decimal(18,4) default 0,
  FeeOut decimal(18,4) default 0,
  WhsIn decimal(18,4) default 0,
  WhsOut decimal(18,4) default 0,
  VatIn decimal(18,4) default 0,
  VatOut decimal(18,4) default 0
) auto_increment=1000000000; -- sales orders are numbered far from purchase orders: [Orders] holds one row per OrderID

create table SaUnit (
  UnitID int auto_increment primary key,
  UnitName nvarchar(50),
  UnitBoss nvarchar(50),
  AreaID int,
  UnitAddress nvarchar(50),
  UnitSite nvarchar(50),
  UnitTaxNum nvarchar(30),
  UnitBank nvarchar(50),
  UnitBankNum nvarchar(30),
  UnitAbout nvarchar(200),
  HrID int default 0,
  SaUnitTagID int default 0,
  UnitChk int default 0,
  Annul tinyint(1) default 0,
  UserAdd nvarchar(10),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int,
  Deleted tinyint(1) default 0,
  TotalOrderIn decimal(18,4) default 0,
  TotalOrderOut decimal(18,4) default 0,
  TotalWhsIn decimal(18,4) default 0,
  TotalWhsOut decimal(18,4) default 0,
  TotalFeeIn decimal(18,4) default 0,
  TotalFeeOut decimal(18,4) default 0
) auto_increment=1000000000; -- customers are numbered far from suppliers: [FaMoney], [FaVat] and [WhWhs] hold both kinds' UnitID

create table SaUnitAddr (
  AddrID int auto_increment primary key,
  UnitID int,
  AddrTitle nvarchar(50),
  Address nvarchar(200),
  AddrLinker nvarchar(50),
  AddrTel nvarchar(30),
  AddrAbout nvarchar(200),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

create table SaUnitLinker (
  LinkerID int auto_increment primary key,
  UnitID int,
  LinkerName nvarchar(50),
  LinkerSex tinyint(1) default 0,
  LinkerJob nvarchar(50),
  LinkerTel nvarchar(30),
  LinkerMobile nvarchar(30),
  LinkerFax nvarchar(30),
  LinkerEmail nvarchar(50),
  LinkerQQ nvarchar(30),
  LinkerAbout nvarchar(200),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

create table SaUnitNote (
  NoteID int auto_increment primary key,
  UnitID int,
  NoteDate datetime(3),
  NoteTitle nvarchar(50),
  NoteChk int default 0,
  NoteAbout nvarchar(200),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

create table SaOrderDetail (
  DetailID int auto_increment primary key,
  UnitID int,
  OrderID int,
  ItemID int,
  DetailPrice decimal(18,4) default 0,
  AmountIn decimal(18,4) default 0,
  AmountOut decimal(18,4) default 0,
  WhsIn decimal(18,4) default 0,
  WhsOut decimal(18,4) default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

create table WhItem (
  ItemID int auto_increment primary key,
  CorpID int,
  ItemName nvarchar(50),
  ItemCode nvarchar(50),
  ItemPer nvarchar(20),
  ItemPrice decimal(18,4) default 0,
  StockStart decimal(18,4) default 0,
  StockNow decimal(18,4) default 0,
  StockMin decimal(18,4) default 0,
  StockMax decimal(18,4) default 0,
  StockType int default 0,
  ItemChk int default 0,
  Annul tinyint(1) default 0,
  Deleted tinyint(1) default 0,
  isBuy tinyint(1) default 0,
  isProduce tinyint(1) default 0,
  isSell tinyint(1) default 0,
  isMaterial tinyint(1) default 0,
  isLading tinyint(1) default 0,
  isTool tinyint(1) default 0,
  isAssets tinyint(1) default 0,
  BuyTagID int default 0,
  BuyPrice decimal(18,4) default 0,
  StockStartBuy decimal(18,4) default 0,
  StockMinBuy decimal(18,4) default 0,
  StockMaxBuy decimal(18,4) default 0,
  StockTypeBuy int default 0,
  SellTagID int default 0,
  SellPrice decimal(18,4) default 0,
  StockStartSell decimal(18,4) default 0,
  StockMinSell decimal(18,4) default 0,
  StockMaxSell decimal(18,4) default 0,
  StockTypeSell int default 0,
  MaterialTagID int default 0,
  ProduceTagID int default 0,
  LadingTagID int default 0,
  ItemInventory int default 0,
  ItemInventoryDate datetime(3),
  UserAdd nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  ProduceBoms int default 0,
  ProduceBows int default 0
);

create table WhItemBom (
  BomID int auto_increment primary key,
  ItemID int default 0,
  BomItemID int default 0,
  BomAmount decimal(18,4) default 0,
  isLimit tinyint(1) default 0,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

create table WhItemBow (
  BowID int auto_increment primary key,
  ItemID int default 0,
  WorkID int default 0,
  UnitID int default 0,
  DeptID int default 0,
  BowPriceIn decimal(18,4) default 0,
  BowPriceBad decimal(18,4) default 0,
  CorpID int,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

create table WhItemInventory (
  InventoryID int auto_increment primary key,
  InventoryNum nvarchar(50),
  InventoryDate datetime(3),
  DepotID int default 0,
  InventoryChk int default 0,
  InventoryAbout nvarchar(200),
  CorpID int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

create table WhItemInventoryDetail (
  DetailID int auto_increment primary key,
  InventoryID int default 0,
  ItemID int default 0,
  InventoryStock decimal(18,4) default 0,
  isInventory tinyint(1) default 0,
  CorpID int default 0,
  iDateMod datetime(3)
);

create table WhLend (
  LendID int auto_increment primary key,
  LendDate datetime(3),
  LendAbout nvarchar(200),
  LendAmount decimal(18,4) default 0,
  BackAmount decimal(18,4) default 0,
  BackDate datetime(3),
  LendChk int default 0,
  HrID int default 0,
  ItemID int default 0,
  UserApply nvarchar(50),
  UserAdd nvarchar(50),
  UserGrant nvarchar(50),
  UserHandle nvarchar(50),
  UserCheck nvarchar(50),
  UserReView nvarchar(50),
  CorpID int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

create table WhLendBack (
  BackID int auto_increment primary key,
  LendID int default 0,
  ItemID int default 0,
  BackDate datetime(3),
  BackType int default 0,
  BackAmount decimal(18,4) default 0,
  CorpID int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3)
);

create table WhWhs (
  WhsID int auto_increment primary key,
  WhsDate datetime(3),
  WhsNum nvarchar(50),
  WhsChk int default 0,
  WhsType int default 0,
  WhsAbout nvarchar(500),
  CashIn decimal(18,4) default 0,
  CashOut decimal(18,4) default 0,
  DepotID int default 0,
  DriverID int default 0,
  DriverNum nvarchar(30),
  UnitID int default 0,
  UnitAddrID int default 0,
  HrID int default 0,
  Locked tinyint(1) default 0,
  LinkNum nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  UserAdd nvarchar(10),
  CorpID int
);

create table WhWhsDetail (
  DetailID int auto_increment primary key,
  WhsID int,
  ItemID int,
  AmountIn decimal(18,4) default 0,
  AmountOut decimal(18,4) default 0,
  Price decimal(18,4) default 0,
  CashIn decimal(18,4) default 0,
  CashOut decimal(18,4) default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- production plans: numbers SC<year><5 digits> from Corp.AutoSC; PlanIn/PlanOut moved by warehouse documents
create table PdPlan (
  PlanID int auto_increment primary key,
  PlanNum nvarchar(50),
  PlanStart datetime(3),
  PlanEnd datetime(3),
  PlanOrder decimal(18,4) default 0,
  PlanIn decimal(18,4) default 0,
  PlanOut decimal(18,4) default 0,
  PlanAbout nvarchar(200),
  PlanBoms int default 0,
  PlanBows int default 0,
  PlanChk int default 0,
  PlanProcessNum int default 0,
  ItemID int default 0,
  UserAdd nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- a plan's materials, copied from the item's bill of materials
create table PdPlanBom (
  DetailID int auto_increment primary key,
  PlanID int default 0,
  BomItemID int default 0,
  BomAmount decimal(18,4) default 0,
  isLimit tinyint(1) default 0,
  BomIn decimal(18,4) default 0,
  BomOut decimal(18,4) default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- a plan's work steps, copied from the item's work; BowIn/BowBad moved by acceptance
create table PdPlanBow (
  BowID int auto_increment primary key,
  PlanID int default 0,
  WorkID int default 0,
  DeptID int default 0,
  UnitID int default 0,
  BowPrice decimal(18,4) default 0,
  BowPriceIn decimal(18,4) default 0,
  BowPriceBad decimal(18,4) default 0,
  BowAmount decimal(18,4) default 0,
  BowIn decimal(18,4) default 0,
  BowBad decimal(18,4) default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- processing (ProcessType 1) and outsourcing (ProcessType 2, Oem) orders of a plan; ProcessIn/ProcessBad moved by acceptance
create table PdProcess (
  ProcessID int auto_increment primary key,
  ProcessNum nvarchar(50),
  ProcessType int default 0,
  ProcessPriceIn decimal(18,4) default 0,
  ProcessPriceBad decimal(18,4) default 0,
  ProcessAmount decimal(18,4) default 0,
  ProcessIn decimal(18,4) default 0,
  ProcessBad decimal(18,4) default 0,
  WorkID int default 0,
  DeptID int default 0,
  UnitID int default 0,
  ItemID int default 0,
  PlanNum nvarchar(50),
  ProcessChk int default 0,
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- acceptances of a process (one per process and day)
create table PdAccept (
  AcceptID int auto_increment primary key,
  AcceptDate datetime(3),
  AcceptIn decimal(18,4) default 0,
  AcceptBad decimal(18,4) default 0,
  AcceptAbout nvarchar(200),
  ItemID int default 0,
  PlanNum nvarchar(50),
  ProcessNum nvarchar(50),
  WorkID int default 0,
  UserAdd nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- piece work of the staff within an acceptance
create table PdPiece (
  PieceID int auto_increment primary key,
  PieceDate datetime(3),
  PieceIn decimal(18,4) default 0,
  PieceBad decimal(18,4) default 0,
  PiecePriceIn decimal(18,4) default 0,
  PiecePriceBad decimal(18,4) default 0,
  PieceAbout nvarchar(200),
  ItemID int default 0,
  PlanNum nvarchar(50),
  ProcessNum nvarchar(50),
  WorkID int default 0,
  HrID int default 0,
  UserAdd nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- money records: receipts/payments of staff (Hr) and units, transfers (Zz) between accounts
create table FaMoney (
  MoneyID int auto_increment primary key,
  MoneyNum nvarchar(50),
  MoneyType int default 0,
  MoneyDate datetime(3),
  BookID int default 0,
  AccountID int default 0,
  PayTagID int default 0,
  MoneyIn decimal(18,4) default 0,
  MoneyOut decimal(18,4) default 0,
  MoneyAbout nvarchar(500),
  MoneyChk int default 0,
  LinkNum nvarchar(50),
  HrID int default 0,
  UnitID int default 0,
  Locked tinyint(1) default 0,
  UserAdd nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- VAT invoices: received (VatIn) and issued (VatOut, Cp)
create table FaVat (
  VatID int auto_increment primary key,
  VatNum nvarchar(50),
  VatDate datetime(3),
  VatTagID int default 0,
  VatIn decimal(18,4) default 0,
  VatOut decimal(18,4) default 0,
  VatAbout nvarchar(500),
  VatChk int default 0,
  LinkNum nvarchar(50),
  UnitID int default 0,
  Locked tinyint(1) default 0,
  UserAdd nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- sellers and drivers (UnitType Seller/Driver); annulled ones are left out of the pages
create table Unit (
  UnitID int auto_increment primary key,
  UnitType nvarchar(20),
  SellerName nvarchar(50),
  SellerOwner nvarchar(50),
  SellerLinker nvarchar(50),
  SellerTel nvarchar(50),
  SellerFax nvarchar(50),
  SellerItem text,
  FactoryAddress text,
  FactoryContact nvarchar(500),
  OfficeAddress text,
  OfficeContact nvarchar(500),
  UnitRank nvarchar(50),
  SellerCredit decimal(18,4) default 0,
  Note text,
  DriverName nvarchar(50),
  DriverLinker nvarchar(50),
  DriverAddress nvarchar(500),
  DriverTel nvarchar(50),
  DriverFax nvarchar(50),
  DriverItem text,
  Annul tinyint(1) default 0,
  UserAdd nvarchar(50),
  iDateAdd datetime(3),
  iDateMod datetime(3),
  CorpID int
);

-- users of a company
create table [User] (
  UserID int auto_increment primary key,
  CorpID int
);

create or replace view Orders as
  select OrderID, OrderNum, OrderDate, OrderType, if(OrderType = 2, 'CTOrder', 'BuyOrder') as OrderClass, UnitID,
    OrderIn, OrderOut, OrderChk, OrderAbout, UserAdd, iDateAdd, iDateMod, CorpID from PuOrder
  union all
  select OrderID, OrderNum, OrderDate, OrderType, if(OrderType = 2, 'XTOrder', 'SellOrder') as OrderClass, UnitID,
    OrderIn, OrderOut, OrderChk, OrderAbout, UserAdd, iDateAdd, iDateMod, CorpID from SaOrder;

DELIMITER $$
create procedure procPage(in tbl varchar(64), in fixedWhere varchar(500), in strWhere text, in StrOrder text,
  in pageIndex int, in pageSize int, out rowCount bigint, out columnCount bigint)
begin
  declare rowStart int default pageSize * (pageIndex - 1) + 1;
  declare w text;
  if pageIndex <= 0 then set rowStart = 1; end if;
  set w = concat(if(ifnull(strWhere, '') = '', 'where 1=1', strWhere), ' and ', fixedWhere);
  set @sqlCount = concat('select count(0) into @rowCount from [', tbl, '] ', w);
  prepare st from @sqlCount; execute st; deallocate prepare st;
  set rowCount = @rowCount;
  select count(0) into columnCount from information_schema.columns where table_schema = database() and table_name = tbl;
  set @sqlPage = concat('select * from (select row_number() over (', ifnull(StrOrder, ''), ') as RowIndex, t.* from [', tbl, '] t ',
    w, ') p where RowIndex between ', rowStart, ' and ', rowStart + pageSize - 1);
  prepare st from @sqlPage; execute st; deallocate prepare st;
end $$

create procedure procOrder_Order_Page(in pageIndex int, in pageSize int, in strWhere text, in StrOrder text, in pdClient int, out rowCount bigint, out columnCount bigint)
  call procPage('Orders', '1=1', strWhere, StrOrder, pageIndex, pageSize, rowCount, columnCount) $$

create procedure procOrder_BuyOrder_Page(in pageIndex int, in pageSize int, in strWhere text, in StrOrder text, in pdClient int, out rowCount bigint, out columnCount bigint)
  call procPage('Orders', 'OrderClass=''BuyOrder''', strWhere, StrOrder, pageIndex, pageSize, rowCount, columnCount) $$

create procedure procOrder_CTOrder_Page(in pageIndex int, in pageSize int, in strWhere text, in StrOrder text, in pdClient int, out rowCount bigint, out columnCount bigint)
  call procPage('Orders', 'OrderClass=''CTOrder''', strWhere, StrOrder, pageIndex, pageSize, rowCount, columnCount) $$

create procedure procOrder_SellOrder_Page(in pageIndex int, in pageSize int, in strWhere text, in StrOrder text, in pdClient int, out rowCount bigint, out columnCount bigint)
  call procPage('Orders', 'OrderClass=''SellOrder''', strWhere, StrOrder, pageIndex, pageSize, rowCount, columnCount) $$

create procedure procOrder_XTOrder_Page(in pageIndex int, in pageSize int, in strWhere text, in StrOrder text, in pdClient int, out rowCount bigint, out columnCount bigint)
  call procPage('Orders', 'OrderClass=''XTOrder''', strWhere, StrOrder, pageIndex, pageSize, rowCount, columnCount) $$

create procedure procUnit_Seller_Page(in pageIndex int, in pageSize int, in strWhere text, in StrOrder text, in pdClient int, out rowCount bigint, out columnCount bigint)
  call procPage('Unit', 'UnitType=''Seller'' and Annul=0', strWhere, StrOrder, pageIndex, pageSize, rowCount, columnCount) $$

create procedure procUnit_Seller_Add(in SellerName nvarchar(50), in UserAdd nvarchar(50), in SellerOwner nvarchar(50),
  in SellerLinker nvarchar(50), in SellerTel nvarchar(50), in SellerFax nvarchar(50), in SellerItem text, in FactoryAddress text,
  in FactoryContact nvarchar(500), in OfficeAddress text, in OfficeContact nvarchar(500), in UnitRank nvarchar(50),
  in SellerCredit decimal(18,4), in Note text, in CorpId int, in pdClient int, out Msg nvarchar(200))
begin
  set Msg = '';
  if exists (select 1 from [Unit] u where u.UnitType = 'Seller' and u.SellerName = SellerName and u.CorpID = CorpId and u.Annul = 0) then
    set Msg = '销售商名称已存在！';
  else
    insert into [Unit] (UnitType, SellerName, UserAdd, SellerOwner, SellerLinker, SellerTel, SellerFax, SellerItem, FactoryAddress,
      FactoryContact, OfficeAddress, OfficeContact, UnitRank, SellerCredit, Note, Annul, iDateAdd, iDateMod, CorpID)
    values ('Seller', SellerName, UserAdd, SellerOwner, SellerLinker, SellerTel, SellerFax, SellerItem, FactoryAddress,
      FactoryContact, OfficeAddress, OfficeContact, UnitRank, SellerCredit, Note, 0, now(3), now(3), CorpId);
  end if;
end $$

create procedure procUnit_Seller_Update(in UnitId int, in SellerName nvarchar(50), in SellerOwner nvarchar(50),
  in SellerLinker nvarchar(50), in SellerTel nvarchar(50), in SellerFax nvarchar(50), in SellerItem text, in FactoryAddress text,
  in FactoryContact nvarchar(500), in OfficeAddress text, in OfficeContact nvarchar(500), in UnitRank nvarchar(50),
  in SellerCredit decimal(18,4), in Note text, in CorpId int, in pdClient int)
  update [Unit] u set u.SellerName = SellerName, u.SellerOwner = SellerOwner, u.SellerLinker = SellerLinker, u.SellerTel = SellerTel,
    u.SellerFax = SellerFax, u.SellerItem = SellerItem, u.FactoryAddress = FactoryAddress, u.FactoryContact = FactoryContact,
    u.OfficeAddress = OfficeAddress, u.OfficeContact = OfficeContact, u.UnitRank = UnitRank, u.SellerCredit = SellerCredit,
    u.Note = Note, u.iDateMod = now(3)
  where u.UnitID = UnitId and u.CorpID = CorpId and u.UnitType = 'Seller' $$

create procedure procUnit_Seller_Delete(in UnitId int, in CorpId int, in pdClient int)
  delete from [Unit] where [Unit].UnitID = UnitId and [Unit].CorpID = CorpId and [Unit].UnitType = 'Seller' $$

create procedure procUnit_Seller_Annul(in CorpId int, in UnitId int, in pdClient int)
  update [Unit] u set u.Annul = 1, u.iDateMod = now(3) where u.UnitID = UnitId and u.CorpID = CorpId and u.UnitType = 'Seller' and u.Annul = 0 $$

create procedure procUnit_Driver_Page(in pageIndex int, in pageSize int, in strWhere text, in StrOrder text, in pdClient int, out rowCount bigint, out columnCount bigint)
  call procPage('Unit', 'UnitType=''Driver'' and Annul=0', strWhere, StrOrder, pageIndex, pageSize, rowCount, columnCount) $$

create procedure procUnit_Driver_Add(in DriverName nvarchar(50), in UserAdd nvarchar(50), in DriverAddress nvarchar(500),
  in DriverLinker nvarchar(50), in DriverTel nvarchar(50), in DriverFax nvarchar(50), in DriverItem text, in Note text,
  in CorpId int, in pdClient int, out Msg nvarchar(200))
begin
  set Msg = '';
  if exists (select 1 from [Unit] u where u.UnitType = 'Driver' and u.DriverName = DriverName and u.CorpID = CorpId and u.Annul = 0) then
    set Msg = '司机名称已存在！';
  else
    insert into [Unit] (UnitType, DriverName, UserAdd, DriverAddress, DriverLinker, DriverTel, DriverFax, DriverItem, Note, Annul, iDateAdd, iDateMod, CorpID)
    values ('Driver', DriverName, UserAdd, DriverAddress, DriverLinker, DriverTel, DriverFax, DriverItem, Note, 0, now(3), now(3), CorpId);
  end if;
end $$

create procedure procUnit_Driver_Update(in UnitId int, in DriverName nvarchar(50), in DriverLinker nvarchar(50),
  in DriverAddress nvarchar(500), in DriverTel nvarchar(50), in DriverFax nvarchar(50), in DriverItem text, in Note text,
  in CorpId int, in pdClient int)
  update [Unit] u set u.DriverName = DriverName, u.DriverLinker = DriverLinker, u.DriverAddress = DriverAddress,
    u.DriverTel = DriverTel, u.DriverFax = DriverFax, u.DriverItem = DriverItem, u.Note = Note, u.iDateMod = now(3)
  where u.UnitID = UnitId and u.CorpID = CorpId and u.UnitType = 'Driver' $$

create procedure procUnit_Driver_Delete(in UnitId int, in CorpId int, in pdClient int)
  delete from [Unit] where [Unit].UnitID = UnitId and [Unit].CorpID = CorpId and [Unit].UnitType = 'Driver' $$

create procedure procUnit_Driver_Annul(in CorpId int, in UnitId int, in pdClient int)
  update [Unit] u set u.Annul = 1, u.iDateMod = now(3) where u.UnitID = UnitId and u.CorpID = CorpId and u.UnitType = 'Driver' and u.Annul = 0 $$

create procedure procItem_Run(in Cols text, in Src text, in Cond text, in SortBy text, in DefOrder text,
  in RowFrom int, in RowCnt int, in ColCount int, out rowCount int, out columnCount int)
begin
  declare w text default '';
  if ifnull(trim(Cond), '') <> '' then
    set w = concat(' and (', trim(leading 'where' from trim(Cond)), ')');
  end if;
  set @procItem_sql = concat('select count(0) into @procItem_n from ', Src, w);
  prepare st from @procItem_sql; execute st; deallocate prepare st;
  set rowCount = @procItem_n, columnCount = ColCount;
  set @procItem_sql = concat('select ', Cols, ' from ', Src, w, ' ',
    if(ifnull(trim(SortBy), '') = '', DefOrder, SortBy), ' limit ', greatest(RowFrom, 0), ',', greatest(RowCnt, 0));
  prepare st from @procItem_sql; execute st; deallocate prepare st;
end $$

create procedure procItem_ItemDeport_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,StockStart,StockNow,StockMin,StockMax,StockType,UserAdd', concat('WhItem where Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, SortBy, 'order by ItemID desc', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 10, rowCount, columnCount);
end $$

create procedure procItem_ItemDeport_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,StockStart,StockNow,StockMin,StockMax,StockType,UserAdd', concat('WhItem where Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, SortBy, 'order by ItemID desc', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 10, rowCount, columnCount);
end $$

create procedure procItem_ItemDeport_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,StockStart,StockNow,StockMin,StockMax,StockType,UserAdd', concat('WhItem where Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, '', 'order by ItemID desc', 0, 1, 10, @procItem_rows, @procItem_cols);
end $$

create procedure procItem_ItemDeportCount_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,InventoryChk,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,isInventory', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,h.InventoryChk,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.isInventory from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ') t where 1=1'), `Condition`, SortBy, 'order by InventoryID desc, DetailID', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 12, rowCount, columnCount);
end $$

create procedure procItem_ItemDeportCount_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,InventoryChk,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,isInventory', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,h.InventoryChk,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.isInventory from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ') t where 1=1'), `Condition`, SortBy, 'order by InventoryID desc, DetailID', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 12, rowCount, columnCount);
end $$

create procedure procItem_ItemDeportCount_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,InventoryChk,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,isInventory', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,h.InventoryChk,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.isInventory from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ') t where 1=1'), `Condition`, '', 'order by InventoryID desc, DetailID', 0, 1, 12, @procItem_rows, @procItem_cols);
end $$

create procedure procItem_ItemDeportAdjust_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,AdjustAmount', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.InventoryStock-i.StockNow as AdjustAmount from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.isInventory=1 and d.InventoryStock<>i.StockNow and d.CorpID=', CorpId, ') t where 1=1'), `Condition`, SortBy, 'order by InventoryID desc, DetailID', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 11, rowCount, columnCount);
end $$

create procedure procItem_ItemDeportAdjust_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,AdjustAmount', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.InventoryStock-i.StockNow as AdjustAmount from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.isInventory=1 and d.InventoryStock<>i.StockNow and d.CorpID=', CorpId, ') t where 1=1'), `Condition`, SortBy, 'order by InventoryID desc, DetailID', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 11, rowCount, columnCount);
end $$

create procedure procItem_ItemDeportAdjust_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,AdjustAmount', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.InventoryStock-i.StockNow as AdjustAmount from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.isInventory=1 and d.InventoryStock<>i.StockNow and d.CorpID=', CorpId, ') t where 1=1'), `Condition`, '', 'order by InventoryID desc, DetailID', 0, 1, 11, @procItem_rows, @procItem_cols);
end $$

create procedure procItem_ItemWhs_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('DepotID,ItemID,ItemName,ItemCode,ItemPer,AmountIn,AmountOut,StockAmount', concat('(select w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer,sum(d.AmountIn) as AmountIn,sum(d.AmountOut) as AmountOut,sum(d.AmountIn)-sum(d.AmountOut) as StockAmount from WhWhsDetail d join WhWhs w on w.WhsID=d.WhsID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ' group by w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer) t where 1=1'), `Condition`, SortBy, 'order by DepotID, ItemID', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 8, rowCount, columnCount);
end $$

create procedure procItem_ItemWhs_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('DepotID,ItemID,ItemName,ItemCode,ItemPer,AmountIn,AmountOut,StockAmount', concat('(select w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer,sum(d.AmountIn) as AmountIn,sum(d.AmountOut) as AmountOut,sum(d.AmountIn)-sum(d.AmountOut) as StockAmount from WhWhsDetail d join WhWhs w on w.WhsID=d.WhsID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ' group by w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer) t where 1=1'), `Condition`, SortBy, 'order by DepotID, ItemID', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 8, rowCount, columnCount);
end $$

create procedure procItem_ItemWhs_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('DepotID,ItemID,ItemName,ItemCode,ItemPer,AmountIn,AmountOut,StockAmount', concat('(select w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer,sum(d.AmountIn) as AmountIn,sum(d.AmountOut) as AmountOut,sum(d.AmountIn)-sum(d.AmountOut) as StockAmount from WhWhsDetail d join WhWhs w on w.WhsID=d.WhsID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ' group by w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer) t where 1=1'), `Condition`, '', 'order by DepotID, ItemID', 0, 1, 8, @procItem_rows, @procItem_cols);
end $$

create procedure procSell_Commodity_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,SellTagID,SellPrice,StockNow,StockStartSell,StockMinSell,StockMaxSell,StockTypeSell,ItemChk', concat('WhItem where isSell=1 and Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, SortBy, 'order by ItemID desc', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 12, rowCount, columnCount);
end $$

create procedure procSell_Commodity_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,SellTagID,SellPrice,StockNow,StockStartSell,StockMinSell,StockMaxSell,StockTypeSell,ItemChk', concat('WhItem where isSell=1 and Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, '', 'order by ItemID desc', 0, 1, 12, @procItem_rows, @procItem_cols);
end $$

create procedure procItem_ItemDeport_Add(in ItemName nvarchar(50), in ItemCode nvarchar(50), in ItemPer nvarchar(20),
  in StockStart decimal(18,4), in StockMin decimal(18,4), in StockMax decimal(18,4), in StockType int,
  in UserAdd nvarchar(50), in CorpId int, in pdClient int, out Msg nvarchar(200))
begin
  set Msg = '';
  if exists (select 1 from WhItem w where w.CorpID = CorpId and w.Deleted = 0
             and (w.ItemName = ItemName or (ifnull(ItemCode, '') <> '' and w.ItemCode = ItemCode))) then
    set Msg = '物品名称或编码已存在';
  else
    insert into WhItem (ItemName, ItemCode, ItemPer, StockStart, StockNow, StockMin, StockMax, StockType, ItemChk,
      UserAdd, CorpID, iDateAdd, iDateMod)
    values (ItemName, ItemCode, ItemPer, StockStart, StockStart, StockMin, StockMax, StockType, 2,
      UserAdd, CorpId, now(3), now(3));
  end if;
end $$

create procedure procItem_ItemDeport_Update(in ItemId int, in ItemName nvarchar(50), in ItemCode nvarchar(50),
  in ItemPer nvarchar(20), in StockMin decimal(18,4), in StockMax decimal(18,4), in StockType int, in CorpId int,
  in pdClient int)
begin
  update WhItem w set w.ItemName = ItemName, w.ItemCode = ItemCode, w.ItemPer = ItemPer, w.StockMin = StockMin,
    w.StockMax = StockMax, w.StockType = StockType, w.iDateMod = now(3)
  where w.ItemID = ItemId and w.CorpID = CorpId and w.Deleted = 0;
end $$

create procedure procItem_ItemDeport_Delete(in ItemId int, in CorpId int, in pdClient int)
begin
  update WhItem w set w.Deleted = 1, w.iDateMod = now(3) where w.ItemID = ItemId and w.CorpID = CorpId and w.Deleted = 0;
end $$

create procedure procSell_Item_Add(in ItemName nvarchar(50), in ItemCode nvarchar(50), in SellTagID int,
  in SellPrice decimal(18,4), in StockMinSell decimal(18,4), in StockMaxSell decimal(18,4),
  in StockStartSell decimal(18,4), in StockTypeSell int, in UserAdd nvarchar(50), in CorpId int, in pdClient int,
  out Msg nvarchar(200))
begin
  declare id int default null;
  declare isKind int default 0;
  set Msg = '';
  set id = (select w.ItemID from WhItem w where w.CorpID = CorpId and w.Deleted = 0
    and (w.ItemName = ItemName or (ifnull(ItemCode, '') <> '' and w.ItemCode = ItemCode)) order by w.ItemID limit 1);
  set isKind = (select w.isSell from WhItem w where w.ItemID = id);
  if id is null then
    insert into WhItem (ItemName, ItemCode, isSell, SellTagID, SellPrice, StockMinSell, StockMaxSell,
      StockStartSell, StockTypeSell, StockStart, StockNow, ItemChk, UserAdd, CorpID, iDateAdd, iDateMod)
    values (ItemName, ItemCode, 1, SellTagID, SellPrice, StockMinSell, StockMaxSell,
      StockStartSell, StockTypeSell, StockStartSell, StockStartSell, 2, UserAdd, CorpId, now(3), now(3));
  elseif isKind = 1 then
    set Msg = '物品名称或编码已存在';
  else
    update WhItem w set w.isSell = 1, w.SellTagID = SellTagID, w.SellPrice = SellPrice,
      w.StockMinSell = StockMinSell, w.StockMaxSell = StockMaxSell, w.StockStartSell = StockStartSell,
      w.StockTypeSell = StockTypeSell, w.iDateMod = now(3)
    where w.ItemID = id;
  end if;
end $$

create procedure procSell_Item_Update(in ItemId int, in ItemName nvarchar(50), in ItemCode nvarchar(50), in SellTagID int,
  in SellPrice decimal(18,4), in StockMinSell decimal(18,4), in StockMaxSell decimal(18,4),
  in StockTypeSell int, in CorpId int, in pdClient int)
begin
  update WhItem w set w.ItemName = ItemName, w.ItemCode = ItemCode, w.SellTagID = SellTagID,
    w.SellPrice = SellPrice, w.StockMinSell = StockMinSell, w.StockMaxSell = StockMaxSell,
    w.StockTypeSell = StockTypeSell, w.iDateMod = now(3)
  where w.ItemID = ItemId and w.CorpID = CorpId and w.isSell = 1 and w.Deleted = 0;
end $$

create procedure procSell_Item_Delete(in ItemId int, in CorpId int, in pdClient int)
begin
  if exists (select 1 from WhItem w where w.ItemID = ItemId and w.CorpID = CorpId and
      (w.isBuy + w.isSell + w.isProduce + w.isMaterial + w.isLading + w.isTool + w.isAssets - w.isSell) > 0) then
    update WhItem w set w.isSell = 0, w.iDateMod = now(3) where w.ItemID = ItemId and w.CorpID = CorpId and w.isSell = 1;
  else
    update WhItem w set w.Deleted = 1, w.iDateMod = now(3) where w.ItemID = ItemId and w.CorpID = CorpId and w.Deleted = 0;
  end if;
end $$

DELIMITER ;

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

-- the state a new plan, process and outsourcing order starts in: 2 = waiting for audit (PdPlanChk, PdProcessChk, PdOemChk)
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PdPlanChk', '生产计划单审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PdPlanChk');

insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PdProcessChk', '加工单审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PdProcessChk');

insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PdOemChk', '外发单审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PdOemChk');

-- new suppliers, purchase orders and returns start "waiting for approval" (PuUnitChk/PuCgChk/PuCtChk = 2)
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PuUnitChk', '供应商审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PuUnitChk');

insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PuCgChk', '采购订单审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PuCgChk');

insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
  select 'PuCtChk', '采购退货审核', 2 from dual where not exists (select 1 from sysParameterGlobal where ParameterName='PuCtChk');

-- Default check states of new customers, sales orders and sales returns (SysParameterChk copies them per company).
insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) select 'SaUnitChk','客户审核','2' from dual where not exists (select 1 from sysParameterGlobal where ParameterName='SaUnitChk');

insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) select 'SaXsChk','销售订单审核','2' from dual where not exists (select 1 from sysParameterGlobal where ParameterName='SaXsChk');

insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) select 'SaXtChk','销售退货审核','2' from dual where not exists (select 1 from sysParameterGlobal where ParameterName='SaXtChk');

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

-- the state a new tool loan starts in (ItemLend.Add reads it through SysParameterChk; 2 = lent, as a loan
-- whose returns are all taken back becomes again)
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
select 'WhWhsToolCkChk', '工具借出状态', '2' from dual
where not exists (select 1 from sysParameterGlobal where ParameterName = 'WhWhsToolCkChk');

-- new staff start "waiting for audit" (HrStaffChk = 2); time off may be taken before the overtime that pays
-- for it (IsExtraOutAfterExtraIn = 1, IsExtraOutAfterExtraIn_Valid)
insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) select 'HrStaffChk','员工审核','2' from dual where not exists (select 1 from sysParameterGlobal where ParameterName='HrStaffChk');

insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) select 'IsExtraOutAfterExtraIn','允许先调休后加班','1' from dual where not exists (select 1 from sysParameterGlobal where ParameterName='IsExtraOutAfterExtraIn');

-- the companies of the sign-in stand-in's users: their documents are numbered from their Corp row
insert into Corp (CorpID) values (1), (2);

-- the tables a client syncs (GETSYNTABLELIST): one row per company for each table whose changes the code marks
insert into synModule (TableName, ServerTime, CorpID)
select t.TableName, now(3), c.CorpID from Corp c cross join (
  select 'HrStaff' TableName union all select 'PuUnit' union all select 'SaUnit' union all select 'WhItem' union all
  select 'sysAccount' union all select 'sysArea' union all select 'sysBook' union all select 'sysDepot' union all
  select 'sysDept' union all select 'sysExtraTag' union all select 'sysShift' union all select 'sysWageStru' union all
  select 'sysWork') t;

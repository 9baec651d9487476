-- Hr: the people jobs (namespace prileVex.Hr). Tables from the code's own SQL.

-- staff records (Hr; also Sys.Hr): check state HrChk, overtime balances, reward counters
create table if not exists HrStaff (HrID int auto_increment primary key);
alter table HrStaff add column if not exists HrNum nvarchar(30);
alter table HrStaff add column if not exists HrPhoto nvarchar(50);
alter table HrStaff add column if not exists HrName nvarchar(50);
alter table HrStaff add column if not exists HrSex tinyint(1) default 0;
alter table HrStaff add column if not exists DeptID int;
alter table HrStaff add column if not exists HrDuty nvarchar(50);
alter table HrStaff add column if not exists ShiftID int;
alter table HrStaff add column if not exists HrAtt tinyint(1) default 0;
alter table HrStaff add column if not exists HrStart datetime;
alter table HrStaff add column if not exists HrChk int default 0;
alter table HrStaff add column if not exists StaffType int default 0;
alter table HrStaff add column if not exists HrFormat datetime;
alter table HrStaff add column if not exists HrEnd datetime;
alter table HrStaff add column if not exists HrBirthday datetime;
alter table HrStaff add column if not exists HrMarry int default 0;
alter table HrStaff add column if not exists HrEdu nvarchar(50);
alter table HrStaff add column if not exists HrBelief nvarchar(50);
alter table HrStaff add column if not exists HrIDnum nvarchar(30);
alter table HrStaff add column if not exists HrJobYear int default 0;
alter table HrStaff add column if not exists HrBank nvarchar(50);
alter table HrStaff add column if not exists HrBankNum nvarchar(30);
alter table HrStaff add column if not exists HrMobile nvarchar(50);
alter table HrStaff add column if not exists HrEmail nvarchar(50);
alter table HrStaff add column if not exists HrRegAddress nvarchar(50);
alter table HrStaff add column if not exists HrAddress nvarchar(50);
alter table HrStaff add column if not exists HrAbout nvarchar(200);
alter table HrStaff add column if not exists UserAdd nvarchar(10);
alter table HrStaff add column if not exists UserName nvarchar(50);
alter table HrStaff add column if not exists CorpID int;
alter table HrStaff add column if not exists PstID int default 0;
alter table HrStaff add column if not exists HrExtraIn decimal(18,4) default 0;
alter table HrStaff add column if not exists HrExtraOut decimal(18,4) default 0;
alter table HrStaff add column if not exists HrReward int default 0;
alter table HrStaff add column if not exists HrFaultA int default 0;
alter table HrStaff add column if not exists HrFaultB int default 0;
alter table HrStaff add column if not exists HrFaultC int default 0;
alter table HrStaff add column if not exists HrMentA int default 0;
alter table HrStaff add column if not exists HrMentB int default 0;
alter table HrStaff add column if not exists HrMentC int default 0;
alter table HrStaff add column if not exists iType int default 0;
alter table HrStaff add column if not exists Annul tinyint(1) default 0;
alter table HrStaff add column if not exists Deleted tinyint(1) default 0;
alter table HrStaff add column if not exists iDateAdd datetime;
alter table HrStaff add column if not exists iDateMod datetime;

-- labour contracts (Lab)
create table if not exists HrStaffLab (LabID int auto_increment primary key);
alter table HrStaffLab add column if not exists LabTagID int;
alter table HrStaffLab add column if not exists LabNum nvarchar(30);
alter table HrStaffLab add column if not exists LabStart datetime;
alter table HrStaffLab add column if not exists LabEnd datetime;
alter table HrStaffLab add column if not exists LabAbout nvarchar(200);
alter table HrStaffLab add column if not exists HrID int;
alter table HrStaffLab add column if not exists DeptID int;
alter table HrStaffLab add column if not exists CorpID int;
alter table HrStaffLab add column if not exists iDateAdd datetime;
alter table HrStaffLab add column if not exists iDateMod datetime;

-- staff contacts (Linker)
create table if not exists HrStaffLinker (LinkerID int auto_increment primary key);
alter table HrStaffLinker add column if not exists LinkerName nvarchar(50);
alter table HrStaffLinker add column if not exists LinkerRelat nvarchar(20);
alter table HrStaffLinker add column if not exists LinkerSex tinyint(1) default 0;
alter table HrStaffLinker add column if not exists LinkerTel nvarchar(50);
alter table HrStaffLinker add column if not exists LinkerMobile nvarchar(50);
alter table HrStaffLinker add column if not exists LinkerQQ nvarchar(50);
alter table HrStaffLinker add column if not exists LinkerEmail nvarchar(50);
alter table HrStaffLinker add column if not exists LinkerAddress nvarchar(50);
alter table HrStaffLinker add column if not exists HrID int;
alter table HrStaffLinker add column if not exists DeptID int;
alter table HrStaffLinker add column if not exists CorpID int;
alter table HrStaffLinker add column if not exists iDateAdd datetime;
alter table HrStaffLinker add column if not exists iDateMod datetime;

-- post changes (Post)
create table if not exists HrStaffPost (PostID int auto_increment primary key);
alter table HrStaffPost add column if not exists PostDate datetime;
alter table HrStaffPost add column if not exists DeptID int;
alter table HrStaffPost add column if not exists HrDuty nvarchar(50);
alter table HrStaffPost add column if not exists PostAbout nvarchar(200);
alter table HrStaffPost add column if not exists HrID int;
alter table HrStaffPost add column if not exists CorpID int;
alter table HrStaffPost add column if not exists iDateAdd datetime;
alter table HrStaffPost add column if not exists iDateMod datetime;

-- insurance (Sos)
create table if not exists HrStaffSos (SosID int auto_increment primary key);
alter table HrStaffSos add column if not exists SosTagID int;
alter table HrStaffSos add column if not exists SosNum nvarchar(30);
alter table HrStaffSos add column if not exists SosStart datetime;
alter table HrStaffSos add column if not exists SosEnd datetime;
alter table HrStaffSos add column if not exists SosAbout nvarchar(200);
alter table HrStaffSos add column if not exists HrID int;
alter table HrStaffSos add column if not exists DeptID int;
alter table HrStaffSos add column if not exists CorpID int;
alter table HrStaffSos add column if not exists iDateAdd datetime;
alter table HrStaffSos add column if not exists iDateMod datetime;

-- attendance (Att); adds to the month's HrWage row
create table if not exists HrAtt (AttID int auto_increment primary key);
alter table HrAtt add column if not exists AttDate datetime;
alter table HrAtt add column if not exists AttType int default 0;
alter table HrAtt add column if not exists ShiftID int;
alter table HrAtt add column if not exists ShiftStart datetime;
alter table HrAtt add column if not exists ShiftEnd datetime;
alter table HrAtt add column if not exists AttStart datetime;
alter table HrAtt add column if not exists AttEnd datetime;
alter table HrAtt add column if not exists iStart int default 0;
alter table HrAtt add column if not exists iEnd int default 0;
alter table HrAtt add column if not exists iEditStart int default 0;
alter table HrAtt add column if not exists iEditEnd int default 0;
alter table HrAtt add column if not exists iExtraIn decimal(18,4) default 0;
alter table HrAtt add column if not exists iExtraOut decimal(18,4) default 0;
alter table HrAtt add column if not exists iLeave decimal(18,4) default 0;
alter table HrAtt add column if not exists iAbsent int default 0;
alter table HrAtt add column if not exists AttAbout nvarchar(200);
alter table HrAtt add column if not exists HrID int;
alter table HrAtt add column if not exists DeptID int;
alter table HrAtt add column if not exists CorpID int;
alter table HrAtt add column if not exists iDateAdd datetime;
alter table HrAtt add column if not exists iDateMod datetime;

-- overtime in (ExtraType 1, ExtraIn) and out (ExtraType 2, ExtraOut)
create table if not exists HrExtra (ExtraID int auto_increment primary key);
alter table HrExtra add column if not exists ExtraDate datetime;
alter table HrExtra add column if not exists ExtraType int default 0;
alter table HrExtra add column if not exists ExtraStart datetime;
alter table HrExtra add column if not exists ExtraEnd datetime;
alter table HrExtra add column if not exists ExtraTagID int;
alter table HrExtra add column if not exists ExtraHour decimal(18,4) default 0;
alter table HrExtra add column if not exists ExtraHolsIn decimal(18,4) default 0;
alter table HrExtra add column if not exists ExtraHolsOut decimal(18,4) default 0;
alter table HrExtra add column if not exists ExtraMoneyIn decimal(18,4) default 0;
alter table HrExtra add column if not exists ExtraMoneyOut decimal(18,4) default 0;
alter table HrExtra add column if not exists ExtraAbout nvarchar(200);
alter table HrExtra add column if not exists ExtraChk int default 0;
alter table HrExtra add column if not exists HrID int;
alter table HrExtra add column if not exists DeptID int;
alter table HrExtra add column if not exists CorpID int;
alter table HrExtra add column if not exists UserAdd nvarchar(10);
alter table HrExtra add column if not exists iDateAdd datetime;
alter table HrExtra add column if not exists iDateMod datetime;

-- rewards and penalties (Reward)
create table if not exists HrReward (RewardID int auto_increment primary key);
alter table HrReward add column if not exists RewardDate datetime;
alter table HrReward add column if not exists StruType int default 0;
alter table HrReward add column if not exists StruID int;
alter table HrReward add column if not exists MoneyIn decimal(18,4) default 0;
alter table HrReward add column if not exists MoneyOut decimal(18,4) default 0;
alter table HrReward add column if not exists HrMentA int default 0;
alter table HrReward add column if not exists HrMentB int default 0;
alter table HrReward add column if not exists HrMentC int default 0;
alter table HrReward add column if not exists HrFaultA int default 0;
alter table HrReward add column if not exists HrFaultB int default 0;
alter table HrReward add column if not exists HrFaultC int default 0;
alter table HrReward add column if not exists RewardAbout nvarchar(200);
alter table HrReward add column if not exists HrID int;
alter table HrReward add column if not exists DeptID int;
alter table HrReward add column if not exists CorpID int;
alter table HrReward add column if not exists UserAdd nvarchar(10);
alter table HrReward add column if not exists iDateAdd datetime;
alter table HrReward add column if not exists iDateMod datetime;

-- one row per staff and month (Wage; kept up by Att, ExtraIn, ExtraOut, Reward via NewHrWage)
create table if not exists HrWage (WageID int auto_increment primary key);
alter table HrWage add column if not exists iYear int;
alter table HrWage add column if not exists iMonth int;
alter table HrWage add column if not exists WageDay decimal(18,4) default 0;
alter table HrWage add column if not exists WageLateTime int default 0;
alter table HrWage add column if not exists WageLateNum int default 0;
alter table HrWage add column if not exists WageExtraInHour decimal(18,4) default 0;
alter table HrWage add column if not exists WageExtraOutHour decimal(18,4) default 0;
alter table HrWage add column if not exists WageExtraIn decimal(18,4) default 0;
alter table HrWage add column if not exists WageExtraOut decimal(18,4) default 0;
alter table HrWage add column if not exists WageAbsent decimal(18,4) default 0;
alter table HrWage add column if not exists WageAttIn decimal(18,4) default 0;
alter table HrWage add column if not exists WageAttOut decimal(18,4) default 0;
alter table HrWage add column if not exists WageJobIn decimal(18,4) default 0;
alter table HrWage add column if not exists WageJobOut decimal(18,4) default 0;
alter table HrWage add column if not exists WageOtherIn decimal(18,4) default 0;
alter table HrWage add column if not exists WageOtherOut decimal(18,4) default 0;
alter table HrWage add column if not exists WageCash decimal(18,4) default 0;
alter table HrWage add column if not exists WageAgent decimal(18,4) default 0;
alter table HrWage add column if not exists WageBase decimal(18,4) default 0;
alter table HrWage add column if not exists WagePiece decimal(18,4) default 0;
alter table HrWage add column if not exists WageOvertime decimal(18,4) default 0;
alter table HrWage add column if not exists WageAward decimal(18,4) default 0;
alter table HrWage add column if not exists WagePunish decimal(18,4) default 0;
alter table HrWage add column if not exists WageTotal decimal(18,4) default 0;
alter table HrWage add column if not exists WagePaid decimal(18,4) default 0;
alter table HrWage add column if not exists WageFaultA int default 0;
alter table HrWage add column if not exists WageFaultB int default 0;
alter table HrWage add column if not exists WageFaultC int default 0;
alter table HrWage add column if not exists WageMentA int default 0;
alter table HrWage add column if not exists WageMentB int default 0;
alter table HrWage add column if not exists WageMentC int default 0;
alter table HrWage add column if not exists HrID int;
alter table HrWage add column if not exists DeptID int;
alter table HrWage add column if not exists CorpID int;
alter table HrWage add column if not exists iDateAdd datetime;
alter table HrWage add column if not exists iDateMod datetime;

-- owned by Sys: only the columns SysParameterChk reads for HrStaffChk / IsExtraOutAfterExtraIn
create table if not exists sysParameter (ParameterID int auto_increment primary key);
alter table sysParameter add column if not exists ParameterName nvarchar(50);
alter table sysParameter add column if not exists ParameterTitle nvarchar(50);
alter table sysParameter add column if not exists ParameterValue int default 0;
alter table sysParameter add column if not exists CorpID int;
alter table sysParameter add column if not exists iDateAdd datetime;
alter table sysParameter add column if not exists iDateMod datetime;

-- owned by Sys: the company-less defaults SysParameterChk falls back to
create table if not exists sysParameterGlobal (ParameterID int auto_increment primary key);
alter table sysParameterGlobal add column if not exists ParameterName nvarchar(50);
alter table sysParameterGlobal add column if not exists ParameterTitle nvarchar(50);
alter table sysParameterGlobal add column if not exists ParameterValue int default 0;

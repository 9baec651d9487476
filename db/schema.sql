-- Schema of the ERP database, in MariaDB form (sql_mode=MSSQL, lower_case_table_names=1).
-- Tables, columns and procedures are taken from the code's own SQL; each area adds its part.

-- T-SQL's getdate()
create function getdate() returns datetime not deterministic no sql return now();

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
  ServerTime datetime,
  CorpID int
);

-- Orders, sellers, drivers and users

-- paging helper of the *_Page procedures: rows of tbl matching strWhere (a "where ..." text) and fixedWhere
drop procedure if exists procPage;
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
DELIMITER ;

-- purchase and sales orders in one view: OrderClass BuyOrder/CTOrder (PuOrder type 1/2), SellOrder/XTOrder (SaOrder type 1/2)
create table if not exists PuOrder (OrderID int auto_increment primary key);
create table if not exists SaOrder (OrderID int auto_increment primary key);
alter table PuOrder add column if not exists OrderNum nvarchar(50), add column if not exists OrderDate datetime,
  add column if not exists OrderType int default 1, add column if not exists UnitID int default 0,
  add column if not exists OrderIn decimal(18,4) default 0, add column if not exists OrderOut decimal(18,4) default 0,
  add column if not exists OrderChk int default 0, add column if not exists OrderAbout nvarchar(500),
  add column if not exists UserAdd nvarchar(50), add column if not exists iDateAdd datetime,
  add column if not exists iDateMod datetime, add column if not exists CorpID int;
alter table SaOrder add column if not exists OrderNum nvarchar(50), add column if not exists OrderDate datetime,
  add column if not exists OrderType int default 1, add column if not exists UnitID int default 0,
  add column if not exists OrderIn decimal(18,4) default 0, add column if not exists OrderOut decimal(18,4) default 0,
  add column if not exists OrderChk int default 0, add column if not exists OrderAbout nvarchar(500),
  add column if not exists UserAdd nvarchar(50), add column if not exists iDateAdd datetime,
  add column if not exists iDateMod datetime, add column if not exists CorpID int;
create or replace view Orders as
  select OrderID, OrderNum, OrderDate, OrderType, if(OrderType = 2, 'CTOrder', 'BuyOrder') as OrderClass, UnitID,
    OrderIn, OrderOut, OrderChk, OrderAbout, UserAdd, iDateAdd, iDateMod, CorpID from PuOrder
  union all
  select OrderID, OrderNum, OrderDate, OrderType, if(OrderType = 2, 'XTOrder', 'SellOrder') as OrderClass, UnitID,
    OrderIn, OrderOut, OrderChk, OrderAbout, UserAdd, iDateAdd, iDateMod, CorpID from SaOrder;

drop procedure if exists procOrder_Order_Page;
drop procedure if exists procOrder_BuyOrder_Page;
drop procedure if exists procOrder_CTOrder_Page;
drop procedure if exists procOrder_SellOrder_Page;
drop procedure if exists procOrder_XTOrder_Page;
DELIMITER $$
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
DELIMITER ;

-- sellers and drivers (UnitType Seller/Driver); annulled ones are left out of the pages
create table if not exists Unit (UnitID int auto_increment primary key);
alter table Unit add column if not exists UnitType nvarchar(20), add column if not exists SellerName nvarchar(50),
  add column if not exists SellerOwner nvarchar(50), add column if not exists SellerLinker nvarchar(50),
  add column if not exists SellerTel nvarchar(50), add column if not exists SellerFax nvarchar(50),
  add column if not exists SellerItem text, add column if not exists FactoryAddress text,
  add column if not exists FactoryContact nvarchar(500), add column if not exists OfficeAddress text,
  add column if not exists OfficeContact nvarchar(500), add column if not exists UnitRank nvarchar(50),
  add column if not exists SellerCredit decimal(18,4) default 0, add column if not exists Note text,
  add column if not exists DriverName nvarchar(50), add column if not exists DriverLinker nvarchar(50),
  add column if not exists DriverAddress nvarchar(500), add column if not exists DriverTel nvarchar(50),
  add column if not exists DriverFax nvarchar(50), add column if not exists DriverItem text,
  add column if not exists Annul tinyint(1) default 0, add column if not exists UserAdd nvarchar(50),
  add column if not exists iDateAdd datetime, add column if not exists iDateMod datetime, add column if not exists CorpID int;

drop procedure if exists procUnit_Seller_Page;
drop procedure if exists procUnit_Seller_Add;
drop procedure if exists procUnit_Seller_Update;
drop procedure if exists procUnit_Seller_Delete;
drop procedure if exists procUnit_Seller_Annul;
drop procedure if exists procUnit_Driver_Page;
drop procedure if exists procUnit_Driver_Add;
drop procedure if exists procUnit_Driver_Update;
drop procedure if exists procUnit_Driver_Delete;
drop procedure if exists procUnit_Driver_Annul;
DELIMITER $$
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
      FactoryContact, OfficeAddress, OfficeContact, UnitRank, SellerCredit, Note, 0, now(), now(), CorpId);
  end if;
end $$
create procedure procUnit_Seller_Update(in UnitId int, in SellerName nvarchar(50), in SellerOwner nvarchar(50),
  in SellerLinker nvarchar(50), in SellerTel nvarchar(50), in SellerFax nvarchar(50), in SellerItem text, in FactoryAddress text,
  in FactoryContact nvarchar(500), in OfficeAddress text, in OfficeContact nvarchar(500), in UnitRank nvarchar(50),
  in SellerCredit decimal(18,4), in Note text, in CorpId int, in pdClient int)
  update [Unit] u set u.SellerName = SellerName, u.SellerOwner = SellerOwner, u.SellerLinker = SellerLinker, u.SellerTel = SellerTel,
    u.SellerFax = SellerFax, u.SellerItem = SellerItem, u.FactoryAddress = FactoryAddress, u.FactoryContact = FactoryContact,
    u.OfficeAddress = OfficeAddress, u.OfficeContact = OfficeContact, u.UnitRank = UnitRank, u.SellerCredit = SellerCredit,
    u.Note = Note, u.iDateMod = now()
  where u.UnitID = UnitId and u.CorpID = CorpId and u.UnitType = 'Seller' $$
create procedure procUnit_Seller_Delete(in UnitId int, in CorpId int, in pdClient int)
  delete from [Unit] where [Unit].UnitID = UnitId and [Unit].CorpID = CorpId and [Unit].UnitType = 'Seller' $$
create procedure procUnit_Seller_Annul(in CorpId int, in UnitId int, in pdClient int)
  update [Unit] u set u.Annul = 1, u.iDateMod = now() where u.UnitID = UnitId and u.CorpID = CorpId and u.UnitType = 'Seller' and u.Annul = 0 $$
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
    values ('Driver', DriverName, UserAdd, DriverAddress, DriverLinker, DriverTel, DriverFax, DriverItem, Note, 0, now(), now(), CorpId);
  end if;
end $$
create procedure procUnit_Driver_Update(in UnitId int, in DriverName nvarchar(50), in DriverLinker nvarchar(50),
  in DriverAddress nvarchar(500), in DriverTel nvarchar(50), in DriverFax nvarchar(50), in DriverItem text, in Note text,
  in CorpId int, in pdClient int)
  update [Unit] u set u.DriverName = DriverName, u.DriverLinker = DriverLinker, u.DriverAddress = DriverAddress,
    u.DriverTel = DriverTel, u.DriverFax = DriverFax, u.DriverItem = DriverItem, u.Note = Note, u.iDateMod = now()
  where u.UnitID = UnitId and u.CorpID = CorpId and u.UnitType = 'Driver' $$
create procedure procUnit_Driver_Delete(in UnitId int, in CorpId int, in pdClient int)
  delete from [Unit] where [Unit].UnitID = UnitId and [Unit].CorpID = CorpId and [Unit].UnitType = 'Driver' $$
create procedure procUnit_Driver_Annul(in CorpId int, in UnitId int, in pdClient int)
  update [Unit] u set u.Annul = 1, u.iDateMod = now() where u.UnitID = UnitId and u.CorpID = CorpId and u.UnitType = 'Driver' and u.Annul = 0 $$
DELIMITER ;

-- users of a company
create table if not exists [User] (UserID int auto_increment primary key);
alter table [User] add column if not exists CorpID int;

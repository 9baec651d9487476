-- Wh items (issue 9): items and their kinds, bills of materials and work, stocktaking, loans.
-- Tables as 'create if not exists' + one 'add column if not exists' per column (areas share tables).

create table if not exists WhItem (ItemID int auto_increment primary key);
alter table WhItem add column if not exists CorpID int default 0;
alter table WhItem add column if not exists ItemName nvarchar(50);
alter table WhItem add column if not exists ItemCode nvarchar(50);
alter table WhItem add column if not exists ItemPer nvarchar(20);
alter table WhItem add column if not exists ItemPrice decimal(18,4) default 0;
alter table WhItem add column if not exists StockStart decimal(18,4) default 0;
alter table WhItem add column if not exists StockNow decimal(18,4) default 0;
alter table WhItem add column if not exists StockMin decimal(18,4) default 0;
alter table WhItem add column if not exists StockMax decimal(18,4) default 0;
alter table WhItem add column if not exists StockType int default 0;
alter table WhItem add column if not exists ItemChk int default 0;
alter table WhItem add column if not exists Annul tinyint(1) default 0;
alter table WhItem add column if not exists Deleted tinyint(1) default 0;
alter table WhItem add column if not exists isBuy tinyint(1) default 0;
alter table WhItem add column if not exists isProduce tinyint(1) default 0;
alter table WhItem add column if not exists isSell tinyint(1) default 0;
alter table WhItem add column if not exists isMaterial tinyint(1) default 0;
alter table WhItem add column if not exists isLading tinyint(1) default 0;
alter table WhItem add column if not exists isTool tinyint(1) default 0;
alter table WhItem add column if not exists isAssets tinyint(1) default 0;
alter table WhItem add column if not exists BuyTagID int default 0;
alter table WhItem add column if not exists BuyPrice decimal(18,4) default 0;
alter table WhItem add column if not exists StockStartBuy decimal(18,4) default 0;
alter table WhItem add column if not exists StockMinBuy decimal(18,4) default 0;
alter table WhItem add column if not exists StockMaxBuy decimal(18,4) default 0;
alter table WhItem add column if not exists StockTypeBuy int default 0;
alter table WhItem add column if not exists SellTagID int default 0;
alter table WhItem add column if not exists SellPrice decimal(18,4) default 0;
alter table WhItem add column if not exists StockStartSell decimal(18,4) default 0;
alter table WhItem add column if not exists StockMinSell decimal(18,4) default 0;
alter table WhItem add column if not exists StockMaxSell decimal(18,4) default 0;
alter table WhItem add column if not exists StockTypeSell int default 0;
alter table WhItem add column if not exists MaterialTagID int default 0;
alter table WhItem add column if not exists ProduceTagID int default 0;
alter table WhItem add column if not exists LadingTagID int default 0;
alter table WhItem add column if not exists ItemInventory int default 0;
alter table WhItem add column if not exists ItemInventoryDate datetime;
alter table WhItem add column if not exists UserAdd nvarchar(50);
alter table WhItem add column if not exists iDateAdd datetime;
alter table WhItem add column if not exists iDateMod datetime;

create table if not exists WhItemBom (BomID int auto_increment primary key);
alter table WhItemBom add column if not exists ItemID int default 0;
alter table WhItemBom add column if not exists BomItemID int default 0;
alter table WhItemBom add column if not exists BomAmount decimal(18,4) default 0;
alter table WhItemBom add column if not exists isLimit tinyint(1) default 0;
alter table WhItemBom add column if not exists CorpID int default 0;
alter table WhItemBom add column if not exists iDateAdd datetime;
alter table WhItemBom add column if not exists iDateMod datetime;

create table if not exists WhItemBow (BowID int auto_increment primary key);
alter table WhItemBow add column if not exists ItemID int default 0;
alter table WhItemBow add column if not exists WorkID int default 0;
alter table WhItemBow add column if not exists UnitID int default 0;
alter table WhItemBow add column if not exists DeptID int default 0;
alter table WhItemBow add column if not exists BowPriceIn decimal(18,4) default 0;
alter table WhItemBow add column if not exists BowPriceBad decimal(18,4) default 0;
alter table WhItemBow add column if not exists CorpID int default 0;
alter table WhItemBow add column if not exists iDateAdd datetime;
alter table WhItemBow add column if not exists iDateMod datetime;

create table if not exists WhItemInventory (InventoryID int auto_increment primary key);
alter table WhItemInventory add column if not exists InventoryNum nvarchar(50);
alter table WhItemInventory add column if not exists InventoryDate datetime;
alter table WhItemInventory add column if not exists DepotID int default 0;
alter table WhItemInventory add column if not exists InventoryChk int default 0;
alter table WhItemInventory add column if not exists InventoryAbout nvarchar(200);
alter table WhItemInventory add column if not exists CorpID int default 0;
alter table WhItemInventory add column if not exists iDateAdd datetime;
alter table WhItemInventory add column if not exists iDateMod datetime;

create table if not exists WhItemInventoryDetail (DetailID int auto_increment primary key);
alter table WhItemInventoryDetail add column if not exists InventoryID int default 0;
alter table WhItemInventoryDetail add column if not exists ItemID int default 0;
alter table WhItemInventoryDetail add column if not exists InventoryStock decimal(18,4) default 0;
alter table WhItemInventoryDetail add column if not exists isInventory tinyint(1) default 0;
alter table WhItemInventoryDetail add column if not exists CorpID int default 0;
alter table WhItemInventoryDetail add column if not exists iDateMod datetime;

create table if not exists WhLend (LendID int auto_increment primary key);
alter table WhLend add column if not exists LendDate datetime;
alter table WhLend add column if not exists LendAbout nvarchar(200);
alter table WhLend add column if not exists LendAmount decimal(18,4) default 0;
alter table WhLend add column if not exists BackAmount decimal(18,4) default 0;
alter table WhLend add column if not exists BackDate datetime;
alter table WhLend add column if not exists LendChk int default 0;
alter table WhLend add column if not exists HrID int default 0;
alter table WhLend add column if not exists ItemID int default 0;
alter table WhLend add column if not exists UserApply nvarchar(50);
alter table WhLend add column if not exists UserAdd nvarchar(50);
alter table WhLend add column if not exists UserGrant nvarchar(50);
alter table WhLend add column if not exists UserHandle nvarchar(50);
alter table WhLend add column if not exists UserCheck nvarchar(50);
alter table WhLend add column if not exists UserReView nvarchar(50);
alter table WhLend add column if not exists CorpID int default 0;
alter table WhLend add column if not exists iDateAdd datetime;
alter table WhLend add column if not exists iDateMod datetime;

create table if not exists WhLendBack (BackID int auto_increment primary key);
alter table WhLendBack add column if not exists LendID int default 0;
alter table WhLendBack add column if not exists ItemID int default 0;
alter table WhLendBack add column if not exists BackDate datetime;
alter table WhLendBack add column if not exists BackType int default 0;
alter table WhLendBack add column if not exists BackAmount decimal(18,4) default 0;
alter table WhLendBack add column if not exists CorpID int default 0;
alter table WhLendBack add column if not exists iDateAdd datetime;
alter table WhLendBack add column if not exists iDateMod datetime;

-- tables of other areas that the item jobs read (their own files define them in full)
create table if not exists Corp (CorpID int auto_increment primary key);
alter table Corp add column if not exists AutoPD int default 0;

create table if not exists sysParameter (ParameterID int auto_increment primary key);
alter table sysParameter add column if not exists ParameterName nvarchar(50);
alter table sysParameter add column if not exists ParameterTitle nvarchar(100);
alter table sysParameter add column if not exists ParameterValue nvarchar(200);
alter table sysParameter add column if not exists CorpID int default 0;
alter table sysParameter add column if not exists iDateAdd datetime;
alter table sysParameter add column if not exists iDateMod datetime;

create table if not exists sysParameterGlobal (ParameterID int auto_increment primary key);
alter table sysParameterGlobal add column if not exists ParameterName nvarchar(50);
alter table sysParameterGlobal add column if not exists ParameterTitle nvarchar(100);
alter table sysParameterGlobal add column if not exists ParameterValue nvarchar(200);

-- the state a new tool loan starts in (ItemLend.Add reads it through SysParameterChk; 2 = lent, as a loan
-- whose returns are all taken back becomes again)
insert into sysParameterGlobal (ParameterName, ParameterTitle, ParameterValue)
select 'WhWhsToolCkChk', '工具借出状态', '2' from dual
where not exists (select 1 from sysParameterGlobal where ParameterName = 'WhWhsToolCkChk');

create table if not exists PuOrderDetail (DetailID int auto_increment primary key);
alter table PuOrderDetail add column if not exists ItemID int default 0;
alter table PuOrderDetail add column if not exists CorpID int default 0;

create table if not exists PdPlanBom (DetailID int auto_increment primary key);
alter table PdPlanBom add column if not exists BomItemID int default 0;
alter table PdPlanBom add column if not exists CorpID int default 0;

create table if not exists WhWhs (WhsID int auto_increment primary key);
alter table WhWhs add column if not exists DepotID int default 0;
alter table WhWhs add column if not exists CorpID int default 0;

create table if not exists WhWhsDetail (DetailID int auto_increment primary key);
alter table WhWhsDetail add column if not exists WhsID int default 0;
alter table WhWhsDetail add column if not exists ItemID int default 0;
alter table WhWhsDetail add column if not exists AmountIn decimal(18,4) default 0;
alter table WhWhsDetail add column if not exists AmountOut decimal(18,4) default 0;
alter table WhWhsDetail add column if not exists CorpID int default 0;

-- Rows of a procedure's list/page/view: Src is "<from ...> where <own filter>", Cond the request's where text
-- ("where a=1 and b=2", from ParshHelper.CreateWhereText), SortBy its order text ("order by x desc").
drop procedure if exists procItem_Run;
DELIMITER $$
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
end$$
DELIMITER ;

-- procItem_ItemDeport: List (rows rowStart..rowEnd), Page (page pageIndex of pageSize), View (first row matching Condition)
drop procedure if exists procItem_ItemDeport_List;
drop procedure if exists procItem_ItemDeport_Page;
drop procedure if exists procItem_ItemDeport_View;
DELIMITER $$
create procedure procItem_ItemDeport_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,StockStart,StockNow,StockMin,StockMax,StockType,UserAdd', concat('WhItem where Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, SortBy, 'order by ItemID desc', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 10, rowCount, columnCount);
end$$
create procedure procItem_ItemDeport_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,StockStart,StockNow,StockMin,StockMax,StockType,UserAdd', concat('WhItem where Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, SortBy, 'order by ItemID desc', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 10, rowCount, columnCount);
end$$
create procedure procItem_ItemDeport_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,StockStart,StockNow,StockMin,StockMax,StockType,UserAdd', concat('WhItem where Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, '', 'order by ItemID desc', 0, 1, 10, @procItem_rows, @procItem_cols);
end$$
DELIMITER ;

-- procItem_ItemDeportCount: List (rows rowStart..rowEnd), Page (page pageIndex of pageSize), View (first row matching Condition)
drop procedure if exists procItem_ItemDeportCount_List;
drop procedure if exists procItem_ItemDeportCount_Page;
drop procedure if exists procItem_ItemDeportCount_View;
DELIMITER $$
create procedure procItem_ItemDeportCount_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,InventoryChk,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,isInventory', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,h.InventoryChk,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.isInventory from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ') t where 1=1'), `Condition`, SortBy, 'order by InventoryID desc, DetailID', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 12, rowCount, columnCount);
end$$
create procedure procItem_ItemDeportCount_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,InventoryChk,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,isInventory', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,h.InventoryChk,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.isInventory from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ') t where 1=1'), `Condition`, SortBy, 'order by InventoryID desc, DetailID', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 12, rowCount, columnCount);
end$$
create procedure procItem_ItemDeportCount_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,InventoryChk,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,isInventory', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,h.InventoryChk,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.isInventory from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ') t where 1=1'), `Condition`, '', 'order by InventoryID desc, DetailID', 0, 1, 12, @procItem_rows, @procItem_cols);
end$$
DELIMITER ;

-- procItem_ItemDeportAdjust: List (rows rowStart..rowEnd), Page (page pageIndex of pageSize), View (first row matching Condition)
drop procedure if exists procItem_ItemDeportAdjust_List;
drop procedure if exists procItem_ItemDeportAdjust_Page;
drop procedure if exists procItem_ItemDeportAdjust_View;
DELIMITER $$
create procedure procItem_ItemDeportAdjust_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,AdjustAmount', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.InventoryStock-i.StockNow as AdjustAmount from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.isInventory=1 and d.InventoryStock<>i.StockNow and d.CorpID=', CorpId, ') t where 1=1'), `Condition`, SortBy, 'order by InventoryID desc, DetailID', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 11, rowCount, columnCount);
end$$
create procedure procItem_ItemDeportAdjust_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,AdjustAmount', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.InventoryStock-i.StockNow as AdjustAmount from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.isInventory=1 and d.InventoryStock<>i.StockNow and d.CorpID=', CorpId, ') t where 1=1'), `Condition`, SortBy, 'order by InventoryID desc, DetailID', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 11, rowCount, columnCount);
end$$
create procedure procItem_ItemDeportAdjust_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('InventoryID,InventoryNum,InventoryDate,DepotID,DetailID,ItemID,ItemName,ItemCode,StockNow,InventoryStock,AdjustAmount', concat('(select h.InventoryID,h.InventoryNum,h.InventoryDate,h.DepotID,d.DetailID,d.ItemID,i.ItemName,i.ItemCode,i.StockNow,d.InventoryStock,d.InventoryStock-i.StockNow as AdjustAmount from WhItemInventoryDetail d join WhItemInventory h on h.InventoryID=d.InventoryID join WhItem i on i.ItemID=d.ItemID where d.isInventory=1 and d.InventoryStock<>i.StockNow and d.CorpID=', CorpId, ') t where 1=1'), `Condition`, '', 'order by InventoryID desc, DetailID', 0, 1, 11, @procItem_rows, @procItem_cols);
end$$
DELIMITER ;

-- procItem_ItemWhs: List (rows rowStart..rowEnd), Page (page pageIndex of pageSize), View (first row matching Condition)
drop procedure if exists procItem_ItemWhs_List;
drop procedure if exists procItem_ItemWhs_Page;
drop procedure if exists procItem_ItemWhs_View;
DELIMITER $$
create procedure procItem_ItemWhs_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('DepotID,ItemID,ItemName,ItemCode,ItemPer,AmountIn,AmountOut,StockAmount', concat('(select w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer,sum(d.AmountIn) as AmountIn,sum(d.AmountOut) as AmountOut,sum(d.AmountIn)-sum(d.AmountOut) as StockAmount from WhWhsDetail d join WhWhs w on w.WhsID=d.WhsID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ' group by w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer) t where 1=1'), `Condition`, SortBy, 'order by DepotID, ItemID', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 8, rowCount, columnCount);
end$$
create procedure procItem_ItemWhs_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('DepotID,ItemID,ItemName,ItemCode,ItemPer,AmountIn,AmountOut,StockAmount', concat('(select w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer,sum(d.AmountIn) as AmountIn,sum(d.AmountOut) as AmountOut,sum(d.AmountIn)-sum(d.AmountOut) as StockAmount from WhWhsDetail d join WhWhs w on w.WhsID=d.WhsID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ' group by w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer) t where 1=1'), `Condition`, SortBy, 'order by DepotID, ItemID', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 8, rowCount, columnCount);
end$$
create procedure procItem_ItemWhs_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('DepotID,ItemID,ItemName,ItemCode,ItemPer,AmountIn,AmountOut,StockAmount', concat('(select w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer,sum(d.AmountIn) as AmountIn,sum(d.AmountOut) as AmountOut,sum(d.AmountIn)-sum(d.AmountOut) as StockAmount from WhWhsDetail d join WhWhs w on w.WhsID=d.WhsID join WhItem i on i.ItemID=d.ItemID where d.CorpID=', CorpId, ' group by w.DepotID,d.ItemID,i.ItemName,i.ItemCode,i.ItemPer) t where 1=1'), `Condition`, '', 'order by DepotID, ItemID', 0, 1, 8, @procItem_rows, @procItem_cols);
end$$
DELIMITER ;

-- procSell_Commodity: List (rows rowStart..rowEnd), Page (page pageIndex of pageSize), View (first row matching Condition)
drop procedure if exists procSell_Commodity_List;
drop procedure if exists procSell_Commodity_Page;
drop procedure if exists procSell_Commodity_View;
DELIMITER $$
create procedure procSell_Commodity_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,SellTagID,SellPrice,StockNow,StockStartSell,StockMinSell,StockMaxSell,StockTypeSell,ItemChk', concat('WhItem where isSell=1 and Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, SortBy, 'order by ItemID desc', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 12, rowCount, columnCount);
end$$
create procedure procSell_Commodity_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,SellTagID,SellPrice,StockNow,StockStartSell,StockMinSell,StockMaxSell,StockTypeSell,ItemChk', concat('WhItem where isSell=1 and Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, SortBy, 'order by ItemID desc', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 12, rowCount, columnCount);
end$$
create procedure procSell_Commodity_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,SellTagID,SellPrice,StockNow,StockStartSell,StockMinSell,StockMaxSell,StockTypeSell,ItemChk', concat('WhItem where isSell=1 and Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, '', 'order by ItemID desc', 0, 1, 12, @procItem_rows, @procItem_cols);
end$$
DELIMITER ;

-- procBuy_Item: List (rows rowStart..rowEnd), Page (page pageIndex of pageSize), View (first row matching Condition)
drop procedure if exists procBuy_Item_List;
drop procedure if exists procBuy_Item_Page;
drop procedure if exists procBuy_Item_View;
DELIMITER $$
create procedure procBuy_Item_List(in rowStart int, in CorpId int, in rowEnd int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,BuyTagID,BuyPrice,StockNow,StockStartBuy,StockMinBuy,StockMaxBuy,StockTypeBuy,ItemChk', concat('WhItem where isBuy=1 and Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, SortBy, 'order by ItemID desc', greatest(rowStart, 1) - 1, rowEnd - greatest(rowStart, 1) + 1, 12, rowCount, columnCount);
end$$
create procedure procBuy_Item_Page(in pageIndex int, in CorpId int, in pageSize int, in `Condition` text, in SortBy text,
  in pdClient varchar(20), out rowCount int, out columnCount int)
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,BuyTagID,BuyPrice,StockNow,StockStartBuy,StockMinBuy,StockMaxBuy,StockTypeBuy,ItemChk', concat('WhItem where isBuy=1 and Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, SortBy, 'order by ItemID desc', (greatest(pageIndex, 1) - 1) * pageSize, pageSize, 12, rowCount, columnCount);
end$$
create procedure procBuy_Item_View(in `Condition` text, in CorpId int, in pdClient varchar(20))
begin
  call procItem_Run('ItemID,ItemName,ItemCode,ItemPer,BuyTagID,BuyPrice,StockNow,StockStartBuy,StockMinBuy,StockMaxBuy,StockTypeBuy,ItemChk', concat('WhItem where isBuy=1 and Deleted=0 and Annul=0 and CorpID=', CorpId), `Condition`, '', 'order by ItemID desc', 0, 1, 12, @procItem_rows, @procItem_cols);
end$$
DELIMITER ;

-- procItem_ItemDeport: items of the depot (WhItem). Add refuses a name or code already used (Msg says why).
drop procedure if exists procItem_ItemDeport_Add;
drop procedure if exists procItem_ItemDeport_Update;
drop procedure if exists procItem_ItemDeport_Delete;
DELIMITER $$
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
      UserAdd, CorpId, now(), now());
  end if;
end$$
create procedure procItem_ItemDeport_Update(in ItemId int, in ItemName nvarchar(50), in ItemCode nvarchar(50),
  in ItemPer nvarchar(20), in StockMin decimal(18,4), in StockMax decimal(18,4), in StockType int, in CorpId int,
  in pdClient int)
begin
  update WhItem w set w.ItemName = ItemName, w.ItemCode = ItemCode, w.ItemPer = ItemPer, w.StockMin = StockMin,
    w.StockMax = StockMax, w.StockType = StockType, w.iDateMod = now()
  where w.ItemID = ItemId and w.CorpID = CorpId and w.Deleted = 0;
end$$
create procedure procItem_ItemDeport_Delete(in ItemId int, in CorpId int, in pdClient int)
begin
  update WhItem w set w.Deleted = 1, w.iDateMod = now() where w.ItemID = ItemId and w.CorpID = CorpId and w.Deleted = 0;
end$$
DELIMITER ;

-- procItem_ItemDeportAdjust / procItem_ItemDeportCount: their callers pass no record to add, edit or delete
-- (Add: only CorpId; Update: only UnitId; Delete: an unnamed key), so these refuse with the reason.
drop procedure if exists procItem_ItemDeportAdjust_Add;
drop procedure if exists procItem_ItemDeportAdjust_Update;
drop procedure if exists procItem_ItemDeportCount_Add;
drop procedure if exists procItem_ItemDeportCount_Update;
DELIMITER $$
create procedure procItem_ItemDeportAdjust_Add(in CorpId int, in pdClient int, out Msg nvarchar(200))
begin
  set Msg = '调整来自盘点，不能直接新增';
end$$
create procedure procItem_ItemDeportAdjust_Update(in UnitId int, in CorpId int, in pdClient int)
begin
end$$
create procedure procItem_ItemDeportCount_Add(in CorpId int, in pdClient int, out Msg nvarchar(200))
begin
  set Msg = '盘点数量来自盘点单，不能直接新增';
end$$
create procedure procItem_ItemDeportCount_Update(in UnitId int, in CorpId int, in pdClient int)
begin
end$$
DELIMITER ;

-- procSell_Item: the isSell kind of WhItem. Add makes an item of that name (or code) a sell item, or adds a new
-- one; an item already of this kind is refused (Msg). Delete clears the kind while the item is used as another
-- kind, else deletes the item.
drop procedure if exists procSell_Item_Add;
drop procedure if exists procSell_Item_Update;
drop procedure if exists procSell_Item_Delete;
DELIMITER $$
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
      StockStartSell, StockTypeSell, StockStartSell, StockStartSell, 2, UserAdd, CorpId, now(), now());
  elseif isKind = 1 then
    set Msg = '物品名称或编码已存在';
  else
    update WhItem w set w.isSell = 1, w.SellTagID = SellTagID, w.SellPrice = SellPrice,
      w.StockMinSell = StockMinSell, w.StockMaxSell = StockMaxSell, w.StockStartSell = StockStartSell,
      w.StockTypeSell = StockTypeSell, w.iDateMod = now()
    where w.ItemID = id;
  end if;
end$$
create procedure procSell_Item_Update(in ItemId int, in ItemName nvarchar(50), in ItemCode nvarchar(50), in SellTagID int,
  in SellPrice decimal(18,4), in StockMinSell decimal(18,4), in StockMaxSell decimal(18,4),
  in StockTypeSell int, in CorpId int, in pdClient int)
begin
  update WhItem w set w.ItemName = ItemName, w.ItemCode = ItemCode, w.SellTagID = SellTagID,
    w.SellPrice = SellPrice, w.StockMinSell = StockMinSell, w.StockMaxSell = StockMaxSell,
    w.StockTypeSell = StockTypeSell, w.iDateMod = now()
  where w.ItemID = ItemId and w.CorpID = CorpId and w.isSell = 1 and w.Deleted = 0;
end$$
create procedure procSell_Item_Delete(in ItemId int, in CorpId int, in pdClient int)
begin
  if exists (select 1 from WhItem w where w.ItemID = ItemId and w.CorpID = CorpId and
      (w.isBuy + w.isSell + w.isProduce + w.isMaterial + w.isLading + w.isTool + w.isAssets - w.isSell) > 0) then
    update WhItem w set w.isSell = 0, w.iDateMod = now() where w.ItemID = ItemId and w.CorpID = CorpId and w.isSell = 1;
  else
    update WhItem w set w.Deleted = 1, w.iDateMod = now() where w.ItemID = ItemId and w.CorpID = CorpId and w.Deleted = 0;
  end if;
end$$
DELIMITER ;

-- procBuy_Item: the isBuy kind of WhItem. Add makes an item of that name (or code) a buy item, or adds a new
-- one; an item already of this kind is refused (Msg). Delete clears the kind while the item is used as another
-- kind, else deletes the item.
drop procedure if exists procBuy_Item_Add;
drop procedure if exists procBuy_Item_Update;
drop procedure if exists procBuy_Item_Delete;
DELIMITER $$
create procedure procBuy_Item_Add(in ItemName nvarchar(50), in ItemCode nvarchar(50), in BuyTagID int,
  in BuyPrice decimal(18,4), in StockMinBuy decimal(18,4), in StockMaxBuy decimal(18,4),
  in StockStartBuy decimal(18,4), in StockTypeBuy int, in UserAdd nvarchar(50), in CorpId int, in pdClient int,
  out Msg nvarchar(200))
begin
  declare id int default null;
  declare isKind int default 0;
  set Msg = '';
  set id = (select w.ItemID from WhItem w where w.CorpID = CorpId and w.Deleted = 0
    and (w.ItemName = ItemName or (ifnull(ItemCode, '') <> '' and w.ItemCode = ItemCode)) order by w.ItemID limit 1);
  set isKind = (select w.isBuy from WhItem w where w.ItemID = id);
  if id is null then
    insert into WhItem (ItemName, ItemCode, isBuy, BuyTagID, BuyPrice, StockMinBuy, StockMaxBuy,
      StockStartBuy, StockTypeBuy, StockStart, StockNow, ItemChk, UserAdd, CorpID, iDateAdd, iDateMod)
    values (ItemName, ItemCode, 1, BuyTagID, BuyPrice, StockMinBuy, StockMaxBuy,
      StockStartBuy, StockTypeBuy, StockStartBuy, StockStartBuy, 2, UserAdd, CorpId, now(), now());
  elseif isKind = 1 then
    set Msg = '物品名称或编码已存在';
  else
    update WhItem w set w.isBuy = 1, w.BuyTagID = BuyTagID, w.BuyPrice = BuyPrice,
      w.StockMinBuy = StockMinBuy, w.StockMaxBuy = StockMaxBuy, w.StockStartBuy = StockStartBuy,
      w.StockTypeBuy = StockTypeBuy, w.iDateMod = now()
    where w.ItemID = id;
  end if;
end$$
create procedure procBuy_Item_Update(in ItemId int, in ItemName nvarchar(50), in ItemCode nvarchar(50), in BuyTagID int,
  in BuyPrice decimal(18,4), in StockMinBuy decimal(18,4), in StockMaxBuy decimal(18,4),
  in StockTypeBuy int, in CorpId int, in pdClient int)
begin
  update WhItem w set w.ItemName = ItemName, w.ItemCode = ItemCode, w.BuyTagID = BuyTagID,
    w.BuyPrice = BuyPrice, w.StockMinBuy = StockMinBuy, w.StockMaxBuy = StockMaxBuy,
    w.StockTypeBuy = StockTypeBuy, w.iDateMod = now()
  where w.ItemID = ItemId and w.CorpID = CorpId and w.isBuy = 1 and w.Deleted = 0;
end$$
create procedure procBuy_Item_Delete(in ItemId int, in CorpId int, in pdClient int)
begin
  if exists (select 1 from WhItem w where w.ItemID = ItemId and w.CorpID = CorpId and
      (w.isBuy + w.isSell + w.isProduce + w.isMaterial + w.isLading + w.isTool + w.isAssets - w.isBuy) > 0) then
    update WhItem w set w.isBuy = 0, w.iDateMod = now() where w.ItemID = ItemId and w.CorpID = CorpId and w.isBuy = 1;
  else
    update WhItem w set w.Deleted = 1, w.iDateMod = now() where w.ItemID = ItemId and w.CorpID = CorpId and w.Deleted = 0;
  end if;
end$$
DELIMITER ;

/*
 * The blank client database: the tables DataManager, ChangeLog and the upload tasks read and
 * write, with the seed rows the client never downloads (the one Profile row that SaveProfile
 * updates and LoadProfile reads, and the five template groups the home menu is built from). The
 * build runs this script to make Barcoder.sdx beside Barcoder.dll, which the client copies to each
 * user's database on first start and copies back over it on a purge. Written in SQL Server
 * Compact's DDL as far as SQLite also accepts it; text that SQL Compact compares without regard to
 * case is declared COLLATE NOCASE. Resource, ResourceOwner, Template and Procurement are filled
 * by column position (TableDirect), so their column order matters.
 */
CREATE TABLE [Profile] ([Id] int NOT NULL PRIMARY KEY, [UserName] nvarchar(255) COLLATE NOCASE, [ServerName] nvarchar(255),
    [Secure] bit NOT NULL DEFAULT 0, [Language] nvarchar(20), [ProfileId] uniqueidentifier NULL, [ProfileName] nvarchar(255),
    [Device] varbinary(16) NULL, [Platform] int NOT NULL DEFAULT 2);
CREATE TABLE [ProfilePermission] ([Id] uniqueidentifier NOT NULL);

CREATE TABLE [Folder] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(255) COLLATE NOCASE,
    [ParentId] uniqueidentifier NULL, [Left] int, [Right] int);
CREATE TABLE [ResourceType] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(255) COLLATE NOCASE,
    [FolderId] uniqueidentifier NOT NULL, [ParentId] uniqueidentifier NULL, [Left] int, [Right] int, [CanCreate] bit,
    [XML] image NULL, [XPD] image NULL, [BaseId] uniqueidentifier NULL);
CREATE TABLE [Resource] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(255) COLLATE NOCASE,
    [TypeId] uniqueidentifier NOT NULL, [Barcode] nvarchar(100) COLLATE NOCASE, [System] nvarchar(100) COLLATE NOCASE,
    [Serial] nvarchar(100) COLLATE NOCASE, [LocationId] uniqueidentifier NULL, [MD5] nvarchar(32), [XML] image NULL);
CREATE TABLE [ResourceOwner] ([Id] uniqueidentifier NOT NULL, [OwnerId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_ResourceOwner] PRIMARY KEY ([Id], [OwnerId]));

CREATE TABLE [ChangeLog] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Source] nvarchar(255), [ChangeType] smallint);

CREATE TABLE [AuditUnknown] ([Id] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [ScanId] nvarchar(100) NOT NULL COLLATE NOCASE, [Type] tinyint, [LastScanned] datetime);
CREATE TABLE [AuditLocation] ([Id] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [ScanId] nvarchar(100) NOT NULL COLLATE NOCASE, [Type] tinyint, [ResourceId] uniqueidentifier NULL,
    [LocationId] uniqueidentifier NOT NULL, [LastScanned] datetime);
CREATE TABLE [AuditRFID] ([Id] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [ScanId] nvarchar(100) NOT NULL COLLATE NOCASE, [Type] tinyint, [ResourceId] uniqueidentifier NULL,
    [LocationId] uniqueidentifier NULL, [LastScanned] datetime);

CREATE TABLE [TemplateGroup] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(100), [DisplayOrder] int);
CREATE TABLE [Template] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(100) COLLATE NOCASE,
    [GroupId] uniqueidentifier, [DisplayOrder] int, [XML] image NULL, [XPD] image NULL);

CREATE TABLE [Procurement] ([Id] uniqueidentifier NOT NULL, [LineItemId] uniqueidentifier NOT NULL, [TotalQty] int,
    [ReceivedQty] int, [SupplierId] uniqueidentifier NULL, [SupplierName] nvarchar(255), [Date] datetime NULL,
    [LineItemName] nvarchar(255), [LineItemDesc] nvarchar(255), [ResourceTypeId] uniqueidentifier NULL,
    [CatalogItemId] uniqueidentifier NULL, [UnitCost] money NULL, [TaxAmount] money NULL, [OwnerId] uniqueidentifier NULL,
    [CurrencyId] uniqueidentifier NULL, [ExchangeRate] numeric(18,6) NULL, [RefPOId] uniqueidentifier NULL,
    [StockRoomId] uniqueidentifier NULL, [Manufacturer] nvarchar(255), [Model] nvarchar(255));

INSERT INTO [Profile] ([Id], [UserName], [ServerName], [Secure], [Language], [ProfileName], [Platform]) VALUES (1, '', '', 0, '', '', 2);

INSERT INTO [TemplateGroup] ([Id], [Name], [DisplayOrder]) VALUES ('08870c44-1785-421b-892c-0169132002c3', 'View', 1);
INSERT INTO [TemplateGroup] ([Id], [Name], [DisplayOrder]) VALUES ('eb4ab1bf-251f-4963-8fa1-ab59709a4bbd', 'Update', 2);
INSERT INTO [TemplateGroup] ([Id], [Name], [DisplayOrder]) VALUES ('5eec5f5c-bf2e-4e51-a6b0-fee436d2f731', 'Create', 3);
INSERT INTO [TemplateGroup] ([Id], [Name], [DisplayOrder]) VALUES ('46ba4806-0f25-4dc6-b4f0-26bf8c2d3a65', 'Search', 4);
INSERT INTO [TemplateGroup] ([Id], [Name], [DisplayOrder]) VALUES ('8f4b15b6-0cf5-4d19-985f-88e8c97f550f', 'Audit', 5);

-- Table BarcodeAuditHistory: who changed which data classes and associations of a resource from which device (spBCESInsertAudit, from BarcodeNseCallbackHandler).
CREATE TABLE dbo.BarcodeAuditHistory (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ResourceGuid uniqueidentifier NOT NULL,
    TypeGuid uniqueidentifier NOT NULL,
    UserName nvarchar(200) NULL,
    Machine nvarchar(200) NULL,
    AuditDate datetime NOT NULL DEFAULT GETDATE())

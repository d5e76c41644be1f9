-- Table BarcodeLicense: device and console licences in use; LastAccessedDate is the last licence request (EF entity BarcodeLicense and LicenseDataSet; LicenseDAL).
CREATE TABLE dbo.BarcodeLicense (
    DeviceId nvarchar(100) NOT NULL PRIMARY KEY,
    Guid uniqueidentifier NOT NULL,
    DeviceName nvarchar(100) NULL,
    LastUserId nvarchar(200) NULL,
    CreatedDate datetime NOT NULL,
    ModifiedDate datetime NOT NULL,
    LastAccessedDate AS ModifiedDate,
    DeviceType int NOT NULL,
    IsDeleted bit NOT NULL)

-- Table BCELSDeviceLicense: device licences of the licensing solution (LINQ to SQL DeviceLicense in ValmeVel DAL/Entities.cs; DeviceLicenseCRUD, TableSignature).
CREATE TABLE dbo.BCELSDeviceLicense (
    BCELSDeviceLicenseId uniqueidentifier NOT NULL PRIMARY KEY,
    DeviceId nvarchar(100) NOT NULL,
    DeviceName nvarchar(100) NOT NULL,
    CreatedDate datetime NOT NULL,
    AccessedDate datetime NULL,
    Status tinyint NOT NULL,
    RecycleBy datetime NULL,
    Username nvarchar(100) NOT NULL)

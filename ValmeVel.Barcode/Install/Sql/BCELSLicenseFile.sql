-- Table BCELSLicenseFile: imported licence files (LINQ to SQL LicenseFile in ValmeVel DAL/Entities.cs; LicenseFileCRUD).
CREATE TABLE dbo.BCELSLicenseFile (
    BCELSLicenseFileId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Binary] image NOT NULL,
    InstalledDate datetime NULL)

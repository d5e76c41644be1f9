-- Procedure spBCESGetDataClassRows: for one data class, the row count per listed resource, then the rows of its table (_id, _ResourceGuid and the columns by name) (ValmeVel.Barcode.Synchronization GenerateResourceXMLHelper, for GetResources and SetResourceManifest).
CREATE PROCEDURE dbo.spBCESGetDataClassRows
    @ResourceGuids nvarchar(max),
    @DataClassGuid uniqueidentifier
AS
SET NOCOUNT ON
DECLARE @Table sysname, @Sql nvarchar(max)

-- The platform keeps a data class's rows in the table Inv_<name, spaces as underscores>.
SELECT @Table = 'Inv_' + REPLACE(Name, ' ', '_') FROM dbo.DataClass WHERE Guid = @DataClassGuid
IF @Table IS NULL OR OBJECT_ID(@Table, 'U') IS NULL
BEGIN
    DECLARE @Text nvarchar(36)
    SET @Text = CAST(@DataClassGuid AS nvarchar(36))
    RAISERROR('No table for data class %s.', 16, 1, @Text)
    RETURN
END

SET @Sql = N'SELECT t._ResourceGuid, COUNT(*) AS [Rows] FROM dbo.' + QUOTENAME(@Table) + N' t'
    + N' JOIN dbo.fnBCESGuidList(@ResourceGuids) g ON g.Guid = t._ResourceGuid GROUP BY t._ResourceGuid;'
    + N' SELECT t.* FROM dbo.' + QUOTENAME(@Table) + N' t'
    + N' JOIN dbo.fnBCESGuidList(@ResourceGuids) g ON g.Guid = t._ResourceGuid ORDER BY t._ResourceGuid, t._id'
EXEC sp_executesql @Sql, N'@ResourceGuids nvarchar(max)', @ResourceGuids

-- Procedure spBCESGetUsersFromDepartments: the users associated with the listed departments (CommonUtilities.GetUsersFromDepartments, for SyncProfileModel.FromXml's usersDepartments list).
CREATE PROCEDURE dbo.spBCESGetUsersFromDepartments
    @DepartmentGuids nvarchar(max)
AS
SET NOCOUNT ON
DECLARE @User uniqueidentifier
SET @User = 'fd864f19-4437-4a4f-8709-58eb5e3ae0a4' -- GeneralConstants.constUserTypeGuid

SELECT DISTINCT u.Guid
FROM dbo.ResourceAssociation a
JOIN dbo.fnBCESGuidList(@DepartmentGuids) d ON d.Guid IN (a.ParentResourceGuid, a.ChildResourceGuid)
JOIN dbo.vResource u ON u.Guid = CASE WHEN a.ParentResourceGuid = d.Guid THEN a.ChildResourceGuid ELSE a.ParentResourceGuid END
WHERE u.ResourceTypeGuid = @User

-- Function fnBCESProfileResources: the resources a sync profile downloads, from the profile item's config, the user's added resources and associations AssociationLevel deep, within the trustee scope (spBCESGetProfileResourceCount, spBCESGetProfileResources, spBCESGetProfileResourceDeltaManifest, spBCESGetProfileProcurementManifest).
CREATE FUNCTION dbo.fnBCESProfileResources (@ProfileGuid uniqueidentifier, @AssociationLevel int, @TrusteeScope nvarchar(max), @UserSpecifiedResources xml)
RETURNS @Resources TABLE (ResourceGuid uniqueidentifier NOT NULL PRIMARY KEY, ResourceTypeGuid uniqueidentifier NOT NULL)
AS
BEGIN
    DECLARE @Config xml, @Level int, @Count int
    DECLARE @Scope TABLE (ResourceGuid uniqueidentifier NOT NULL PRIMARY KEY)
    DECLARE @Types TABLE (ResourceTypeGuid uniqueidentifier NOT NULL PRIMARY KEY)
    DECLARE @Listed TABLE (ListName nvarchar(50) NOT NULL, ResourceGuid uniqueidentifier NOT NULL)

    SELECT @Config = CAST(CAST(State AS nvarchar(max)) AS xml) FROM dbo.vItem WHERE Guid = @ProfileGuid

    INSERT INTO @Scope SELECT ResourceGuid FROM dbo.fnBCESResourcesInScope(@TrusteeScope)

    -- The profile's resource types and every type derived from them.
    INSERT INTO @Types
    SELECT t.n.value('.', 'uniqueidentifier') FROM @Config.nodes('/*/config/resourceTypes/resourceType') t(n)
    UNION
    SELECT h.ResourceTypeGuid FROM @Config.nodes('/*/config/resourceTypes/resourceType') t(n)
    JOIN dbo.ResourceTypeHierarchy h ON h.BaseResourceTypeGuid = t.n.value('.', 'uniqueidentifier')

    -- Resources the profile names in its lists (users, locations, cost centres, stock rooms, orders, ...).
    INSERT INTO @Listed
    SELECT b.n.value('local-name(.)', 'nvarchar(50)'), r.n.value('.', 'uniqueidentifier')
    FROM @Config.nodes('/*/config/*') b(n)
    CROSS APPLY b.n.nodes('*') r(n)
    WHERE b.n.value('local-name(.)', 'nvarchar(50)') IN ('users', 'departments', 'costcenters', 'locations', 'stockrooms', 'resourceTargets', 'purchaseorders', 'invoices')

    -- Resources of the profile's types; listed locations and cost centres keep only those associated with one of them.
    INSERT INTO @Resources
    SELECT r.Guid, r.ResourceTypeGuid
    FROM dbo.vResource r
    JOIN @Types t ON t.ResourceTypeGuid = r.ResourceTypeGuid
    JOIN @Scope s ON s.ResourceGuid = r.Guid
    WHERE NOT EXISTS (SELECT 1 FROM @Listed WHERE ListName IN ('locations', 'costcenters'))
       OR EXISTS (SELECT 1 FROM dbo.ResourceAssociation a
                  JOIN @Listed l ON l.ResourceGuid = a.ChildResourceGuid AND l.ListName IN ('locations', 'costcenters')
                  WHERE a.ParentResourceGuid = r.Guid)

    -- The listed resources themselves and those the user added to the profile.
    INSERT INTO @Resources
    SELECT r.Guid, r.ResourceTypeGuid
    FROM dbo.vResource r
    JOIN @Scope s ON s.ResourceGuid = r.Guid
    WHERE r.Guid IN (SELECT ResourceGuid FROM @Listed
                     UNION
                     SELECT u.n.value('.', 'uniqueidentifier') FROM @UserSpecifiedResources.nodes('/profile/resource') u(n))
      AND r.Guid NOT IN (SELECT ResourceGuid FROM @Resources)

    -- Resources associated with those, one level per pass.
    SET @Level = 0
    SET @Count = (SELECT COUNT(*) FROM @Resources)
    WHILE @Level < @AssociationLevel
    BEGIN
        INSERT INTO @Resources
        SELECT DISTINCT r.Guid, r.ResourceTypeGuid
        FROM dbo.ResourceAssociation a
        JOIN @Resources p ON p.ResourceGuid = a.ParentResourceGuid
        JOIN dbo.vResource r ON r.Guid = a.ChildResourceGuid
        JOIN @Scope s ON s.ResourceGuid = r.Guid
        WHERE r.Guid NOT IN (SELECT ResourceGuid FROM @Resources)

        IF (SELECT COUNT(*) FROM @Resources) = @Count BREAK
        SET @Count = (SELECT COUNT(*) FROM @Resources)
        SET @Level = @Level + 1
    END
    RETURN
END

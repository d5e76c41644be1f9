-- Function fnBCESGuidList: the Guids of a comma-separated list, as the code's SetGuidToString and string.Join(",") make them (the procedures below that take Guid lists).
CREATE FUNCTION dbo.fnBCESGuidList (@List nvarchar(max))
RETURNS TABLE
AS
RETURN
    SELECT DISTINCT CAST(g.Value AS uniqueidentifier) AS Guid
    FROM (SELECT NULLIF(LTRIM(RTRIM(x.n.value('.', 'nvarchar(40)'))), '') AS Value
          FROM (SELECT CAST('<g>' + REPLACE(ISNULL(@List, ''), ',', '</g><g>') + '</g>' AS xml) AS Doc) d
          CROSS APPLY d.Doc.nodes('/g') x(n)) g
    WHERE g.Value IS NOT NULL

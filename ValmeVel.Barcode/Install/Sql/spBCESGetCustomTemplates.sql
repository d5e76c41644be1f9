-- Procedure spBCESGetCustomTemplates: every custom template item (class BarcoderWorkflowTemplate; the standard templates live in the code, not as items), Guid and name (ValmeVel SyncProfile.SetupCustomTemplateList, CustomTemplatesDAL).
CREATE PROCEDURE dbo.spBCESGetCustomTemplates
AS
SET NOCOUNT ON
SELECT i.Guid, i.Name
FROM dbo.vItem i
WHERE i.ClassGuid = '6c3d5c3e-7c86-4864-bffc-9d9bb1682002'
ORDER BY i.Name

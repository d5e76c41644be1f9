/*
 * The model metadata of BCESSMPDBEntities: every entity set the context names resolves to its
 * entity class, and queries reach the product tables and the data class tables by their column
 * names. Opening the connection is where SQL Server would be needed.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Linq;
using ValmeVel.Barcode.SMPIntegration;
using Xunit;

namespace Server.Integration.Tests
{
    public class EntityModelTests
    {
        [Fact]
        public void QueriesMapOntoTheTables()
        {
            using (BCESSMPDBEntities db = Database.NewUOW())
            {
                string license = ((ObjectQuery)db.BarcodeLicense.Where(x => x.DeviceId == "d1" && x.IsDeleted == false)).ToTraceString();
                string audit = ((ObjectQuery)db.Inv_Barcode_Audit.Where(x => x.Scan_Date != null).Select(x => x.C_ResourceGuid)).ToTraceString();

                Assert.Contains("FROM [dbo].[BarcodeLicense]", license);
                Assert.Contains("[Scan Date]", audit);
                Assert.Contains("[_ResourceGuid]", audit);
            }
        }
    }
}

/*
 * The environment checks and the product's licensing: data class column types as the template
 * pages name them, the product's trial as its solution defines it (7 days, 10 licences), and the
 * product installed through its installation item (whose SQL objects need the platform database,
 * where the install ends here) still unlicensed, as the platform's licensing refuses.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;
using Brareza.NS.StandardItems.Product;
using Brareza.NS.Utilities;
using Brareza.Resource;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SMPIntegration;
using Xunit;

namespace Server.Integration.Tests
{
    /// <summary>
    /// Checks how SMPEnvironment names data class column types and how the barcode product reports
    /// its trial and licence.
    /// </summary>
    public class EnvironmentTests
    {
        [Fact]
        public void ColumnTypesAreNamedFromTheDataClass()
        {
            // There are three columns: a plain nvarchar, an int shown as a static list, and a
            // uniqueidentifier shown as a SQL query list.
            var dataClass = new EditableResourceDataClass();
            dataClass.Attributes.Add(new DataClassAttribute { columnName = "Serial", shortName = "c1", sqlType = "nvarchar(255)" });
            dataClass.Attributes.Add(new DataClassAttribute { columnName = "Status", shortName = "c2", sqlType = "int", displayList = DataClassColumnPresentation.DisplayList.StaticList });
            dataClass.Attributes.Add(new DataClassAttribute { columnName = "Owner", shortName = "c3", sqlType = "uniqueidentifier", displayList = DataClassColumnPresentation.DisplayList.SqlQueryList });

            // The length is dropped, so "nvarchar(255)" gives "nvarchar". When a display list is
            // set, its kind in lowercase replaces the SQL type.
            Assert.Equal("nvarchar", SMPEnvironment.GetTypeNameFromDataClass(dataClass, "Serial", "c1"));
            Assert.Equal("staticlist", SMPEnvironment.GetTypeNameFromDataClass(dataClass, "Status", "c2"));
            Assert.Equal("sqlquerylist", SMPEnvironment.GetTypeNameFromDataClass(dataClass, "Owner", "c3"));
            // Here "xml" comes back unchanged from the resource manager.
            Assert.Equal("xml", SMPEnvironment.GetLocalizedSQLTypeName("xml", new BrarezaResourceManager(typeof(SMPEnvironment))));
            // The TaxDepreciation association maps to the AccountingInformation data class.
            Assert.Equal(Guids.DataClass.AccountingInformation, SMPEnvironment.GetAssociationToDataClassMappingForSMPSpecialMultiStorageReplicatedDataTypes()[Guids.Association.TaxDepreciation]);
        }

        [Fact]
        public void TheSolutionDefinesTheTrialAndTheInstalledProductStaysUnlicensed()
        {
            Guid product = Guids.BarcodeSolution.Product;
            // The solution item is saved under the product Guid, so Item.GetItem returns that same
            // instance and GetInstance builds the policy for it.
            new BarcodeSmpSolution { Guid = product, Name = "Barcode Solution" }.Save();
            var policy = (BarcodeLicensingPolicy)LicensingPolicy.GetInstance(product, product);

            Assert.Same(BarcodeSmpSolution.Solution, Item.GetItem(product));
            Assert.Equal(7, policy.AllowedTrialDays);
            Assert.Equal(10, policy.AllowedTrialLicenses);
            Assert.Equal(1, policy.CheckIntervalMinutes);
            Assert.Equal(300, policy.TimeoutSeconds);
            // The policy reports Expired before any install, so the product does not count as
            // licensed.
            Assert.True(policy.Expired);
            Assert.False(SMPEnvironment.IsProductInstalledAndLicensed(product));

            var installationItem = new XmlDocument();
            // The installation item comes from the Install folder beside the test binaries.
            installationItem.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install", "ProductInstallation.xml"));
            var installation = (ProductInstallation)Item.Import(installationItem.OuterXml);
            // Import builds the class chosen by the item's classGuid, here the barcode
            // installation handler.
            Assert.IsType<BarcodeSmpInstallationCallbackHandler>(installation);
            // The install stops with InvalidOperationException at the point where its SQL objects
            // would need the platform database.
            Exception install = Record.Exception(() => installation.InstallProduct(product, installationItem.SelectSingleNode("item/productInstallation")));
            Assert.IsType<InvalidOperationException>(install);

            // After the failed install, the licence reads ExpiredTrial and the product is still
            // not installed and licensed.
            Assert.Equal(LicenseType.ExpiredTrial, policy.License.LicenseType);
            Assert.False(SMPEnvironment.IsProductInstalledAndLicensed(product));
        }
    }
}

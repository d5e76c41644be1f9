/*
 * Holds fixed Guid identifiers for resource types, created once when the class is first used. The
 * audit screen compares scanned base types with these values and uses them to configure which
 * types a reference or scan adapter accepts.
 */
using System;

namespace Brareza.Barcoder
{
    class ResourceType
    {
        public static Guid Resource = new Guid("4e638fc6-0de4-4ea1-aeb9-d5d1e14a124f");
        /// <summary>
        /// Asset is the audit screen's target scan type, and Location is the type of its site
        /// reference and of scans that change the site.
        /// </summary>
        public static Guid Asset = new Guid("b9ee0ab2-ae0e-4867-bf4c-41d4a382163b");
        public static Guid CostCenter = new Guid("03e525d8-43b1-4ae3-8592-9a9e5ae9c8c0");
        /// <summary>
        /// Matching uses Guid value equality, so changing this string changes which scans are
        /// treated as locations.
        /// </summary>
        public static Guid Location = new Guid("834bc951-d70f-48f4-9e8e-d7e32c68788d");
        public static Guid Status = new Guid("a095c52e-f701-4378-919f-de5dab95e03c");
        public static Guid User = new Guid("fd864f19-4437-4a4f-8709-58eb5e3ae0a4");
        public static Guid Department = new Guid("857b18cd-2603-4ac5-b8cc-b116bae5bbbe");
        public static Guid PurchaseOrder = new Guid("df81e731-09ab-4391-b2d9-3b16e9c4aa86");
        public static Guid Invoice = new Guid("22538eed-17fe-42cd-889d-949a15e3cf03");
        public static Guid ReceivingSlip = new Guid("df2f98f8-b408-4776-88e0-5418d917e833");
        public static Guid FixedAssetCatalogItem = new Guid("45b601cb-eaa1-4bb6-ad9a-fbbe65049d9e");
        public static Guid Company = new Guid("d2cfa253-5266-4e77-adf4-026d997ef7a2");
        public static Guid StockRoom = new Guid("8824f100-7431-49f1-995b-ae8ac3f7f6fc");
    }
}

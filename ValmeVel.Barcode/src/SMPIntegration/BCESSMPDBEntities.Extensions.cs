using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Xml.Serialization;
namespace ValmeVel.Barcode.SMPIntegration
{
    /// <summary>
    /// Object context over the barcode tables. Most tables have an _InProgress twin holding pending
    /// copies of the same rows. Every constructor passes the container name "BCESSMPDBEntities",
    /// which must match the entity container in the model metadata, or no entity set below can be
    /// resolved.
    /// </summary>
    public class BCESSMPDBEntities : ObjectContext
    {
        #region Constructors

    /// <summary>
    /// Initializes a new BCESSMPDBEntities object using the connection string found in the 'BCESSMPDBEntities' section of the application configuration file.
    /// </summary>
    public BCESSMPDBEntities() :
            base("name=BCESSMPDBEntities", "BCESSMPDBEntities")
    {
    }

    /// <summary>
    /// Initialize a new BCESSMPDBEntities object.
    /// </summary>
    public BCESSMPDBEntities(string connectionString) :
            base(connectionString, "BCESSMPDBEntities")
    {
    }

    /// <summary>
    /// Initialize a new BCESSMPDBEntities object.
    /// </summary>
    public BCESSMPDBEntities(EntityConnection connection) :
            base(connection, "BCESSMPDBEntities")
    {
    }

        #endregion

        #region ObjectSet Properties

        /// <summary>
        /// Every set property is created on first read and cached in its field, so later reads on
        /// this context return the same ObjectSet instance. The null check takes no lock, so a
        /// context should be used from one thread at a time, as ObjectContext expects.
        /// </summary>
        public ObjectSet<BarcodeAssociation> BarcodeAssociation
        {
            get
            {
                if ((_BarcodeAssociation == null))
                {
                    // The string names the entity set in the model. A mistyped name still compiles
                    // and fails only at run time, on the first read of this property.
                    _BarcodeAssociation = base.CreateObjectSet<BarcodeAssociation>("BarcodeAssociation");
                }
                return _BarcodeAssociation;
            }
        }
        private ObjectSet<BarcodeAssociation> _BarcodeAssociation;

        /// <summary>
        /// Pending twin of BarcodeAssociation, kept as a separate set so pending rows never mix
        /// with finished ones in a query.
        /// </summary>
        public ObjectSet<BarcodeAssociation_InProgress> BarcodeAssociation_InProgress
        {
            get
            {
                if ((_BarcodeAssociation_InProgress == null))
                {
                    _BarcodeAssociation_InProgress = base.CreateObjectSet<BarcodeAssociation_InProgress>("BarcodeAssociation_InProgress");
                }
                return _BarcodeAssociation_InProgress;
            }
        }
        private ObjectSet<BarcodeAssociation_InProgress> _BarcodeAssociation_InProgress;

        /// <summary>
        /// Rows here are keyed by association instance and child resource together. See
        /// BarcodeAssociationValue.
        /// </summary>
        public ObjectSet<BarcodeAssociationValue> BarcodeAssociationValue
        {
            get
            {
                if ((_BarcodeAssociationValue == null))
                {
                    _BarcodeAssociationValue = base.CreateObjectSet<BarcodeAssociationValue>("BarcodeAssociationValue");
                }
                return _BarcodeAssociationValue;
            }
        }
        private ObjectSet<BarcodeAssociationValue> _BarcodeAssociationValue;

        public ObjectSet<BarcodeAssociationValue_InProgress> BarcodeAssociationValue_InProgress
        {
            get
            {
                if ((_BarcodeAssociationValue_InProgress == null))
                {
                    _BarcodeAssociationValue_InProgress = base.CreateObjectSet<BarcodeAssociationValue_InProgress>("BarcodeAssociationValue_InProgress");
                }
                return _BarcodeAssociationValue_InProgress;
            }
        }
        private ObjectSet<BarcodeAssociationValue_InProgress> _BarcodeAssociationValue_InProgress;

        /// <summary>
        /// Batch rows are keyed by their Guid. Reading this set builds a query only; nothing is
        /// loaded until it is enumerated.
        /// </summary>
        public ObjectSet<BarcodeBatch> BarcodeBatch
        {
            get
            {
                if ((_BarcodeBatch == null))
                {
                    _BarcodeBatch = base.CreateObjectSet<BarcodeBatch>("BarcodeBatch");
                }
                return _BarcodeBatch;
            }
        }
        private ObjectSet<BarcodeBatch> _BarcodeBatch;

        /// <summary>
        /// Pending twin of BarcodeBatch. The two sets are separate, so a row added to one never
        /// appears in the other.
        /// </summary>
        public ObjectSet<BarcodeBatch_InProgress> BarcodeBatch_InProgress
        {
            get
            {
                if ((_BarcodeBatch_InProgress == null))
                {
                    _BarcodeBatch_InProgress = base.CreateObjectSet<BarcodeBatch_InProgress>("BarcodeBatch_InProgress");
                }
                return _BarcodeBatch_InProgress;
            }
        }
        private ObjectSet<BarcodeBatch_InProgress> _BarcodeBatch_InProgress;

        /// <summary>
        /// Like every property here, this returns the set itself, not a snapshot. A query over it
        /// reaches the database each time it is enumerated.
        /// </summary>
        public ObjectSet<BarcodeBatchQueue> BarcodeBatchQueue
        {
            get
            {
                if ((_BarcodeBatchQueue == null))
                {
                    _BarcodeBatchQueue = base.CreateObjectSet<BarcodeBatchQueue>("BarcodeBatchQueue");
                }
                return _BarcodeBatchQueue;
            }
        }
        private ObjectSet<BarcodeBatchQueue> _BarcodeBatchQueue;

        public ObjectSet<BarcodeDataClass> BarcodeDataClass
        {
            get
            {
                if ((_BarcodeDataClass == null))
                {
                    _BarcodeDataClass = base.CreateObjectSet<BarcodeDataClass>("BarcodeDataClass");
                }
                return _BarcodeDataClass;
            }
        }
        private ObjectSet<BarcodeDataClass> _BarcodeDataClass;

        public ObjectSet<BarcodeDataClass_InProgress> BarcodeDataClass_InProgress
        {
            get
            {
                if ((_BarcodeDataClass_InProgress == null))
                {
                    _BarcodeDataClass_InProgress = base.CreateObjectSet<BarcodeDataClass_InProgress>("BarcodeDataClass_InProgress");
                }
                return _BarcodeDataClass_InProgress;
            }
        }
        private ObjectSet<BarcodeDataClass_InProgress> _BarcodeDataClass_InProgress;

        public ObjectSet<BarcodeDataClassColumnValue> BarcodeDataClassColumnValue
        {
            get
            {
                if ((_BarcodeDataClassColumnValue == null))
                {
                    _BarcodeDataClassColumnValue = base.CreateObjectSet<BarcodeDataClassColumnValue>("BarcodeDataClassColumnValue");
                }
                return _BarcodeDataClassColumnValue;
            }
        }
        private ObjectSet<BarcodeDataClassColumnValue> _BarcodeDataClassColumnValue;

        public ObjectSet<BarcodeDataClassColumnValue_InProgress> BarcodeDataClassColumnValue_InProgress
        {
            get
            {
                if ((_BarcodeDataClassColumnValue_InProgress == null))
                {
                    _BarcodeDataClassColumnValue_InProgress = base.CreateObjectSet<BarcodeDataClassColumnValue_InProgress>("BarcodeDataClassColumnValue_InProgress");
                }
                return _BarcodeDataClassColumnValue_InProgress;
            }
        }
        private ObjectSet<BarcodeDataClassColumnValue_InProgress> _BarcodeDataClassColumnValue_InProgress;

        /// <summary>
        /// Set names here match their property names exactly. A rename must change the property,
        /// the string literal and the model together.
        /// </summary>
        public ObjectSet<BarcodeDeviceManifest> BarcodeDeviceManifest
        {
            get
            {
                if ((_BarcodeDeviceManifest == null))
                {
                    _BarcodeDeviceManifest = base.CreateObjectSet<BarcodeDeviceManifest>("BarcodeDeviceManifest");
                }
                return _BarcodeDeviceManifest;
            }
        }
        private ObjectSet<BarcodeDeviceManifest> _BarcodeDeviceManifest;

        public ObjectSet<BarcodeLicense> BarcodeLicense
        {
            get
            {
                if ((_BarcodeLicense == null))
                {
                    _BarcodeLicense = base.CreateObjectSet<BarcodeLicense>("BarcodeLicense");
                }
                return _BarcodeLicense;
            }
        }
        private ObjectSet<BarcodeLicense> _BarcodeLicense;

        public ObjectSet<BarcodeResource> BarcodeResource
        {
            get
            {
                if ((_BarcodeResource == null))
                {
                    _BarcodeResource = base.CreateObjectSet<BarcodeResource>("BarcodeResource");
                }
                return _BarcodeResource;
            }
        }
        private ObjectSet<BarcodeResource> _BarcodeResource;

        public ObjectSet<BarcodeResource_InProgress> BarcodeResource_InProgress
        {
            get
            {
                if ((_BarcodeResource_InProgress == null))
                {
                    _BarcodeResource_InProgress = base.CreateObjectSet<BarcodeResource_InProgress>("BarcodeResource_InProgress");
                }
                return _BarcodeResource_InProgress;
            }
        }
        private ObjectSet<BarcodeResource_InProgress> _BarcodeResource_InProgress;

        public ObjectSet<Inv_Barcode> Inv_Barcode
        {
            get
            {
                if ((_Inv_Barcode == null))
                {
                    _Inv_Barcode = base.CreateObjectSet<Inv_Barcode>("Inv_Barcode");
                }
                return _Inv_Barcode;
            }
        }
        private ObjectSet<Inv_Barcode> _Inv_Barcode;

        /// <summary>
        /// Inv_Barcode_Audit and Inv_Barcode_Audit_Unknown are distinct sets with distinct entity
        /// types. A row added to one is not visible through the other.
        /// </summary>
        public ObjectSet<Inv_Barcode_Audit> Inv_Barcode_Audit
        {
            get
            {
                if ((_Inv_Barcode_Audit == null))
                {
                    _Inv_Barcode_Audit = base.CreateObjectSet<Inv_Barcode_Audit>("Inv_Barcode_Audit");
                }
                return _Inv_Barcode_Audit;
            }
        }
        private ObjectSet<Inv_Barcode_Audit> _Inv_Barcode_Audit;

        public ObjectSet<Inv_Barcode_Audit_Unknown> Inv_Barcode_Audit_Unknown
        {
            get
            {
                if ((_Inv_Barcode_Audit_Unknown == null))
                {
                    _Inv_Barcode_Audit_Unknown = base.CreateObjectSet<Inv_Barcode_Audit_Unknown>("Inv_Barcode_Audit_Unknown");
                }
                return _Inv_Barcode_Audit_Unknown;
            }
        }
        private ObjectSet<Inv_Barcode_Audit_Unknown> _Inv_Barcode_Audit_Unknown;

        public ObjectSet<Inv_Barcode_Procurement> Inv_Barcode_Procurement
        {
            get
            {
                if ((_Inv_Barcode_Procurement == null))
                {
                    _Inv_Barcode_Procurement = base.CreateObjectSet<Inv_Barcode_Procurement>("Inv_Barcode_Procurement");
                }
                return _Inv_Barcode_Procurement;
            }
        }
        private ObjectSet<Inv_Barcode_Procurement> _Inv_Barcode_Procurement;

        public ObjectSet<Inv_Barcode_Scanner> Inv_Barcode_Scanner
        {
            get
            {
                if ((_Inv_Barcode_Scanner == null))
                {
                    _Inv_Barcode_Scanner = base.CreateObjectSet<Inv_Barcode_Scanner>("Inv_Barcode_Scanner");
                }
                return _Inv_Barcode_Scanner;
            }
        }
        private ObjectSet<Inv_Barcode_Scanner> _Inv_Barcode_Scanner;

        #endregion

        #region AddTo Methods

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeAssociation EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeAssociation(BarcodeAssociation barcodeAssociation)
        {
            // AddObject only marks the entity as Added in this context; nothing is written until
            // SaveChanges. A null argument throws ArgumentNullException. An entity already
            // attached to another context is rejected.
            base.AddObject("BarcodeAssociation", barcodeAssociation);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeAssociation_InProgress EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeAssociation_InProgress(BarcodeAssociation_InProgress barcodeAssociation_InProgress)
        {
            // Adding a pending row does not touch BarcodeAssociation; moving it to the finished
            // table takes a separate add there.
            base.AddObject("BarcodeAssociation_InProgress", barcodeAssociation_InProgress);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeAssociationValue EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeAssociationValue(BarcodeAssociationValue barcodeAssociationValue)
        {
            base.AddObject("BarcodeAssociationValue", barcodeAssociationValue);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeAssociationValue_InProgress EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeAssociationValue_InProgress(BarcodeAssociationValue_InProgress barcodeAssociationValue_InProgress)
        {
            base.AddObject("BarcodeAssociationValue_InProgress", barcodeAssociationValue_InProgress);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeBatch EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeBatch(BarcodeBatch barcodeBatch)
        {
            // A batch whose Guid already exists is rejected, either by this context or by the
            // database on SaveChanges.
            base.AddObject("BarcodeBatch", barcodeBatch);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeBatch_InProgress EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeBatch_InProgress(BarcodeBatch_InProgress barcodeBatch_InProgress)
        {
            // The entity set name must match the one used by the BarcodeBatch_InProgress property,
            // or the object lands in the wrong set or the call throws.
            base.AddObject("BarcodeBatch_InProgress", barcodeBatch_InProgress);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeBatchQueue EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeBatchQueue(BarcodeBatchQueue barcodeBatchQueue)
        {
            base.AddObject("BarcodeBatchQueue", barcodeBatchQueue);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeDataClass EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeDataClass(BarcodeDataClass barcodeDataClass)
        {
            base.AddObject("BarcodeDataClass", barcodeDataClass);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeDataClass_InProgress EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeDataClass_InProgress(BarcodeDataClass_InProgress barcodeDataClass_InProgress)
        {
            base.AddObject("BarcodeDataClass_InProgress", barcodeDataClass_InProgress);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeDataClassColumnValue EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeDataClassColumnValue(BarcodeDataClassColumnValue barcodeDataClassColumnValue)
        {
            base.AddObject("BarcodeDataClassColumnValue", barcodeDataClassColumnValue);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeDataClassColumnValue_InProgress EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeDataClassColumnValue_InProgress(BarcodeDataClassColumnValue_InProgress barcodeDataClassColumnValue_InProgress)
        {
            base.AddObject("BarcodeDataClassColumnValue_InProgress", barcodeDataClassColumnValue_InProgress);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeDeviceManifest EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeDeviceManifest(BarcodeDeviceManifest barcodeDeviceManifest)
        {
            base.AddObject("BarcodeDeviceManifest", barcodeDeviceManifest);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeLicense EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeLicense(BarcodeLicense barcodeLicense)
        {
            base.AddObject("BarcodeLicense", barcodeLicense);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeResource EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeResource(BarcodeResource barcodeResource)
        {
            base.AddObject("BarcodeResource", barcodeResource);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the BarcodeResource_InProgress EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToBarcodeResource_InProgress(BarcodeResource_InProgress barcodeResource_InProgress)
        {
            base.AddObject("BarcodeResource_InProgress", barcodeResource_InProgress);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the Inv_Barcode EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToInv_Barcode(Inv_Barcode inv_Barcode)
        {
            base.AddObject("Inv_Barcode", inv_Barcode);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the Inv_Barcode_Audit EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToInv_Barcode_Audit(Inv_Barcode_Audit inv_Barcode_Audit)
        {
            base.AddObject("Inv_Barcode_Audit", inv_Barcode_Audit);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the Inv_Barcode_Audit_Unknown EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToInv_Barcode_Audit_Unknown(Inv_Barcode_Audit_Unknown inv_Barcode_Audit_Unknown)
        {
            base.AddObject("Inv_Barcode_Audit_Unknown", inv_Barcode_Audit_Unknown);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the Inv_Barcode_Procurement EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToInv_Barcode_Procurement(Inv_Barcode_Procurement inv_Barcode_Procurement)
        {
            base.AddObject("Inv_Barcode_Procurement", inv_Barcode_Procurement);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the Inv_Barcode_Scanner EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToInv_Barcode_Scanner(Inv_Barcode_Scanner inv_Barcode_Scanner)
        {
            // All AddTo methods follow one rule: the name string must equal the set name in the
            // model, and the entity type must belong to that set, or AddObject throws.
            base.AddObject("Inv_Barcode_Scanner", inv_Barcode_Scanner);
        }

        #endregion
    }
}

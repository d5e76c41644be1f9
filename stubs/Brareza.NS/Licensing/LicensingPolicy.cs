/*
 * Stands in for the platform's licensing (Brareza.NS.Licensing): a product's licensing policy and
 * the licence it finds. A full licence would come from a signed licence file, checked against the
 * licence server; neither is here and no key is made, so the licensing always refuses: a product's
 * licence is an expired trial with no licences, whatever its policy defines.
 */
using System;
using System.Linq;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Licensing
{
    public interface ILicensingPolicy
    {
        Guid Guid { get; }

        bool Expired { get; }
    }

    public interface IProduct
    {
        System.Collections.Generic.IEnumerable<ILicensingPolicy> LicensingPolicies { get; }
    }

    public enum LicenseType
    {
        Trial,
        ExpiredTrial,
        Full
    }

    public class License
    {
        public LicenseType LicenseType { get; set; }

        public int Count { get; set; }
    }

    public class LicenseExpiredException : Exception
    {
        public LicenseExpiredException(string message) : base(message)
        {
        }
    }

    public class LicensingPolicy : ILicensingPolicy
    {
        public LicensingPolicy(Guid licensingPolicyId)
        {
            Guid = licensingPolicyId;
        }

        public Guid Guid { get; private set; }

        /// <summary>
        /// The product the policy licenses.
        /// </summary>
        protected Guid ProductGuid { get; set; }

        protected int TrialDays { get; set; }

        protected int TrialLicenses { get; set; }

        public License License
        {
            get { return new License { LicenseType = LicenseType.ExpiredTrial, Count = 0 }; }
        }

        public virtual bool Expired
        {
            get { return License.LicenseType == LicenseType.ExpiredTrial; }
        }

        public static LicensingPolicy GetInstance(Guid productGuid, Guid licensingPolicyId)
        {
            var product = Item.GetItem(productGuid) as IProduct;
            return product == null ? null : product.LicensingPolicies.FirstOrDefault(p => p.Guid == licensingPolicyId) as LicensingPolicy;
        }
    }
}

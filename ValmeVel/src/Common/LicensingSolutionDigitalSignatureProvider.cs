/*
 * Configures a DigitalSignatureProvider for SHA1 and the PfxFile access method, using a PFX
 * embedded in the resources whose password comes from Utility.PfxHash. If the embedded PFX is
 * missing or empty, construction fails with a private-key PKIKeyNotFoundException.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ValmeVel.Common
{
    public class LicensingSolutionDigitalSignatureProvider : DigitalSignatureProvider
    {
        public LicensingSolutionDigitalSignatureProvider() 
        {
            HashMethod = "SHA1";
            KeyFileAsBytes = ValmeVel.Properties.Resources.LicensingSolutionPFXFile;
            PfxPassword = Utility.PfxHash();
            PKIAccessMethod = PKIAccessMethods.PfxFile;
            FriendlyName = "Licensing Solution";

            if (KeyFileAsBytes == null || KeyFileAsBytes.Length == 0)
            {
                throw PKIKeyNotFoundException.CreateNew(this, null, true);
            }
        }        
    }
}

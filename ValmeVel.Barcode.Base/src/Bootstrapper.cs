/*
 * Registers a BarcodeLogger as the ILogger singleton, then initializes the static Logger from it.
 * Calling this twice on one container throws.
 */
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode
{
    public class Bootstrapper
    {
        public static bool IsConfigured;

        public static void Configure(IIOCContainer container)
        {
            IsConfigured = true;
            container.RegisterSingleton<ILogger>(new BarcodeLogger());

            Logger.Init(container);
        }
    }
}

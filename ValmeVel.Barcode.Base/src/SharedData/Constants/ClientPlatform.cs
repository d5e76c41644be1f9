/*
 * The kind of device a synchronization comes from, sent as the number in the manifest's platform
 * attribute. The console control sends 2.
 */
namespace ValmeVel.Barcode.SharedData.Constants
{
    public enum ClientPlatform
    {
        PdaCF = 1,
        ConsoleActiveX = 2,
        PdaWM = 3,
        HTC_WM6 = 4,
        Motorola_WM6 = 5
    }
}

/*
 * The Session key under which a device's or a page's batch upload in progress (its
 * BatchConflictManager) is kept between requests.
 */
namespace ValmeVel.Barcode.SharedData.Constants
{
    public static class BatchScanning
    {
        public const string BatchManager = "Barcode.BatchScanning.BatchManager";
    }
}

/*
 * Declares an internal class with no members.
 */
namespace ValmeVel.Barcode.SyncProfiles
{
    class ResourceUploadsDAL
    {
    }
}

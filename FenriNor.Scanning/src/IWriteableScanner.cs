/*
 * Declares Write, for scanners that can also send ScanData out.
 */
namespace FenriNor.Scanning
{
    public interface IWriteableScanner
    {
        void Write(ScanData data);
    }
}

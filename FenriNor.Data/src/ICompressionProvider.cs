/*
 * Contract for compressing byte arrays and restoring them.
 */
namespace FenriNor.Data
{
    public interface ICompressionProvider
    {
        byte[] Compress(byte[] data);
        byte[] Decompress(byte[] data);
    }
}

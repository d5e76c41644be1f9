/*
 * Stand-in for zlib.zlibConst of the zlib.net library (ComponentAce): the compression level the
 * callers pass to ZOutputStream.
 */
namespace zlib
{
    public sealed class zlibConst
    {
        public const int Z_BEST_COMPRESSION = 9;
    }
}

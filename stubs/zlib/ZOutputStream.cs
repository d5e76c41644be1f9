/*
 * Stand-in for zlib.ZOutputStream of the zlib.net library (ComponentAce). Bytes written to it are
 * compressed into the zlib format (RFC 1950: two-byte header, deflate data, Adler-32) when it is
 * made with a compression level, and expanded from that format when it is made without one; the
 * result goes to the stream it wraps. The work is done by Ionic.Zlib.ZlibStream of the DotNetZip
 * package. finish writes the end of the data; Close finishes, as zlib.net does without raising an
 * error of the data, and then closes the wrapped stream.
 */
using System;
using System.IO;
using Ionic.Zlib;

namespace zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream m_out;
        private ZlibStream m_zlib;

        /// <summary>
        /// Expands the zlib data written to it into out_Renamed.
        /// </summary>
        public ZOutputStream(Stream out_Renamed)
        {
            m_out = out_Renamed;
            m_zlib = new ZlibStream(out_Renamed, CompressionMode.Decompress, true);
        }

        /// <summary>
        /// Compresses what is written to it into out_Renamed at level (0 to 9, or -1 for the default).
        /// </summary>
        public ZOutputStream(Stream out_Renamed, int level)
        {
            m_out = out_Renamed;
            m_zlib = new ZlibStream(out_Renamed, CompressionMode.Compress,
                level < 0 ? CompressionLevel.Default : (CompressionLevel)level, true);
        }

        public override void Write(byte[] b1, int off, int len)
        {
            if (m_zlib == null)
                throw new ObjectDisposedException("ZOutputStream");
            m_zlib.Write(b1, off, len);
        }

        public override void Flush()
        {
            m_out.Flush();
        }

        /// <summary>
        /// Writes out the rest of the data and the zlib trailer; nothing may be written after it.
        /// </summary>
        public virtual void finish()
        {
            if (m_zlib != null)
            {
                m_zlib.Close();
                m_zlib = null;
            }
            m_out.Flush();
        }

        public override void Close()
        {
            try
            {
                finish();
            }
            catch (ZlibException)
            {
                m_zlib = null;
            }
            finally
            {
                m_out.Close();
            }
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}

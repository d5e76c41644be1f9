namespace ValmeVel.Barcode.Synchronization.Command
{
    using System;
    using System.Xml;

    /// <summary>
    /// Base class meant to define the startup facility for a synchronization 
    /// command that implements a chunked transfer approach
    /// </summary>
    public abstract class ChunkedUploadCommand : SynchronizationCommandBase
    {
        /// <summary>
        /// Each concrete command implements its own execution of the chunks
        /// </summary>
        protected abstract void ExecuteChunkedCommand();

        /// <summary>
        /// Splits the chunks and intializes the XmlDocument prior to execution
        /// </summary>
        protected override void ExecuteCommand()
        {
            XmlNode dataNode = m_requestedXml.SelectSingleNode("sync/data");

            if ( dataNode == null)
            {
                throw new ApplicationException("XmlNode [sync/data] not found");
            }

            // Whitespace-only data passes this check and then fails in Base64 decoding.
            if (String.IsNullOrEmpty(dataNode.InnerText))
            {
                throw new ApplicationException("XmlNode [sync/data] contains no data");
            }

            // split the data by a pre-defined chunk delimiter
            string allChunks = dataNode.InnerText;

            int startIndex = 0;

            int endIndex = allChunks.IndexOf(CommandConstants.ChunkDelimiter);

            // the chunks come from the device, so no external resources are resolved
            m_requestedXml.XmlResolver = null;

            while (startIndex < allChunks.Length)
            {
                if (endIndex == -1)
                {
                    // if this is the last part of the string, substring to the end
                    endIndex = allChunks.Length;
                }

                // decode the chunk back to XML and initialize the XmlDocument to contain only one chunk
                string decoded = Chunk.Decode(allChunks.Substring(startIndex, endIndex - startIndex));
                // The request document is replaced by each chunk in turn, so after the loop
                // m_requestedXml holds only the last chunk.
                m_requestedXml.LoadXml(decoded);

                // allow the inheriting class to process the chunk
                ExecuteChunkedCommand();

                // go on to the next chunk
                startIndex = endIndex + 1;
                // A trailing delimiter makes startIndex equal the length, which ends the loop. The
                // search index is clamped to stay in range for IndexOf. For example, "a|b" gives
                // the chunks "a" and "b".
                endIndex = allChunks.IndexOf(CommandConstants.ChunkDelimiter, (startIndex >= allChunks.Length ? (allChunks.Length - 1) : startIndex));
            }
        }
    }
}

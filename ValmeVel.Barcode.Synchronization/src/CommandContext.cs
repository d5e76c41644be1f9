namespace ValmeVel.Barcode.Synchronization
{
    #region Using Directives

    using System.Xml;

    #endregion

    /// <summary>
    /// Passes data between the synchronization command and the webcontrol
    /// </summary>
    public class CommandContext
    {
        /// <summary>
        /// Incoming xml document from the device.
        /// </summary>
        public XmlDocument InXmlDocument;

        /// <summary>
        /// XML document to return to the device from the command.
        /// </summary>
        public string OutXml;

        /// <summary>
        /// UserName
        /// </summary>
        public string User;

        /// <summary>
        /// Session variables
        /// </summary>
        public IMinimalDictionary SessionValues;

        /// <summary>
        /// Application variables
        /// </summary>
        public IMinimalDictionary ApplicationValues;

        /// <summary>
        /// Default CommandContext
        /// </summary>
        public CommandContext()
        {
        }
    }
}

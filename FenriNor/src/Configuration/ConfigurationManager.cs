/*
 * Reads and writes application settings kept as an XML document in a file under the machine's
 * common application data folder. The constructor first requires a valid framework licence and
 * then fixes the full file path. Loading is lazy and happens on the first access to AppSettings,
 * GetSection or TryGetValue. Load fills an in-memory key/value collection from the add elements
 * under configuration/appSettings. Save writes that collection back into the document, starting
 * from an embedded template document when no file was loaded.
 */
namespace FenriNor.Configuration
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Xml;

    public class ConfigurationManager
    {
        /// <summary>
        /// Folder path, relative to the common application data folder, in which every settings
        /// file lives.
        /// </summary>
        private const string DEFAULT_RELATIVE_PATH_TO_BARCODE = @"Barcode Essentials\Barcode Manager";

        /// <summary>
        /// Absolute path of the settings file, fixed once in the constructor.
        /// </summary>
        private readonly string m_fileName;

        /// <summary>
        /// Guards the loading and saving of the shared document and settings collection.
        /// </summary>
        private readonly object m_synclock = new object();

        private readonly NameValueCollection m_appSettings = new NameValueCollection();

        /// <summary>
        /// Set once a document has been read from disk or from the embedded template; while it is
        /// false, every access calls Load again.
        /// </summary>
        private bool m_isLoaded;

        private XmlDocument m_xmlConfiguration = new XmlDocument();

        public ConfigurationManager() : this("config.xml") { }

        public ConfigurationManager(string filename)
        {
            // The licence check runs before the argument check, so an unlicensed caller gets the
            // licence exception even when the file name is bad.
            FenriNor.Security.FrameworkLicenseManager.Instance.ValidateComponentLicense();

            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }

            // A relative name such as config.xml ends up in the barcode folder; Path.Combine
            // returns the second argument unchanged when it is rooted, so an absolute name is used
            // as given.
            m_fileName = Path.Combine(ConfigurationManager.GetPathToBarcodeFolder(), filename);
        }

        private static string GetPathToBarcodeFolder()
        {
            // Machine-wide folder shared by all users, not a per-user profile folder.
            string currentUserDefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(currentUserDefaultPath, DEFAULT_RELATIVE_PATH_TO_BARCODE);
        }

        public XmlElement GetSection(string sectionName)
        {
            this.Load();
            switch (sectionName)
            {
                case "appSettings":
                    // The appSettings section is reached only through the AppSettings collection,
                    // so it cannot be fetched as a custom section.
                    throw new ArgumentException("Invalid custom section name", "sectionName");
            }
            // Returns the first child element of the root with that name, or null when there is no
            // such child.
            XmlElement root = this.m_xmlConfiguration.DocumentElement;
            return root == null ? null : root[sectionName];
        }

        public NameValueCollection AppSettings
        {
            get
            {
                this.Load();
                return this.m_appSettings;
            }
        }

        /// <summary>
        /// Leaves value untouched and returns false when the key is missing, empty, not an integer
        /// or outside Int32 range: "42" sets value to 42 and returns true, while "4x" or
        /// "9999999999" return false.
        /// </summary>
        public bool TryGetValue(string key, ref int value)
        {
            string appSetting = AppSettings[key];
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    value = int.Parse(appSetting);

                    return true;
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            return false;
        }

        private void Load()
        {
            // Does nothing once loaded or when the file does not exist, so a missing file gives an
            // empty AppSettings collection.
            if (!m_isLoaded && File.Exists(m_fileName))
            {
                lock (m_synclock)
                {
                    if (m_isLoaded)
                    {
                        return;
                    }

                    try
                    {
                        // A null resolver stops the document from fetching external resources such
                        // as DTDs while loading.
                        m_xmlConfiguration.XmlResolver = null;
                        m_xmlConfiguration.Load(m_fileName);
                        m_isLoaded = true;
                    }
                    catch (XmlException)
                    {
                        // On malformed XML the method returns with m_isLoaded still false and the
                        // collection empty, so the next access tries again.
                        return; // Not sure what other action to take
                    }

                    XmlElement element = null;
                    // Only add elements with a non-empty key attribute are read, and a missing
                    // value attribute gives an empty string. A repeated key is added again, so the
                    // collection returns its values joined with commas.
                    foreach (XmlNode node in m_xmlConfiguration.SelectNodes("configuration/appSettings/add[@key and @key!='']"))
                    {
                        element = (XmlElement)node;

                        m_appSettings.Add(element.GetAttribute("key"), element.GetAttribute("value"));
                    }
                }
            }
        }

        public void Save()
        {
            // With no loaded file, Save starts from the FenriNor.Core.Config.xml resource embedded
            // in this assembly; if that fails, the document stays unloaded and nothing is written.
            this.Load();
            if (!m_isLoaded)
            {
                try
                {
                    m_xmlConfiguration = new XmlDocument();
                    System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    const string embeddedResourceStream = "FenriNor.Core.Config.xml";
                    using (Stream xmlStream = assembly.GetManifestResourceStream(embeddedResourceStream))
                    {
                        m_xmlConfiguration.Load(xmlStream);
                    }

                    m_isLoaded = true;
                }
                catch (Exception)
                {
                }
            }

            if (m_isLoaded)
            {
                lock (m_synclock)
                {
                    bool isModified = false;
                    XmlNode appSettings = m_xmlConfiguration.SelectSingleNode("configuration/appSettings");
                    if (appSettings != null)
                    {
                        XmlElement element = null;
                        // Each in-memory key either updates its existing add element or gets a new
                        // one appended; entries that exist only in the file are left as they are.
                        foreach (string key in m_appSettings.AllKeys)
                        {
                            element = FindSetting(appSettings, key);
                            if (element == null)
                            {
                                element = m_xmlConfiguration.CreateElement("add");
                                element.SetAttribute("key", key);
                                appSettings.AppendChild(element);
                            }

                            // For a key with several values the indexer joins them with commas,
                            // and that joined text is what gets written.
                            element.SetAttribute("value", m_appSettings[key]);
                            // Any key at all marks the document as modified, so the file is
                            // rewritten whenever the collection is non-empty, even if no value
                            // changed.
                            isModified = true;
                        }
                    }

                    if (isModified)
                    {
                        // If no folder exists for given filename, create it
                        if (!Directory.Exists(Path.GetDirectoryName(m_fileName)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(m_fileName));
                        }

                        // XmlDocument.Save replaces the whole file with the current document.
                        m_xmlConfiguration.Save(m_fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the direct add children in order and returns the first whose key attribute matches
        /// exactly and case-sensitively, or null if none does.
        /// </summary>
        private static XmlElement FindSetting(XmlNode appSettings, string key)
        {
            foreach (XmlNode node in appSettings.SelectNodes("add"))
            {
                XmlElement candidate = node as XmlElement;
                if (candidate != null && candidate.GetAttribute("key") == key)
                {
                    return candidate;
                }
            }

            return null;
        }
    }
}

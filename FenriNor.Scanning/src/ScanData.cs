/*
 * Holds one read: an Id string, a symbology or tag type, a timestamp and an open set of named
 * extra fields. Type and TimeStamp are fixed at construction, while Id can be rewritten only from
 * within the assembly.
 */
using System;
using System.Collections.Generic;


namespace FenriNor.Scanning
{
    public class ScanData
    {

        #region Public Methods

        #region Constructors
        public ScanData()
            : this("", ScanDataTypes.Unknown)
        {
        }

        /// <summary>
        /// Stamps the read with DateTime.Now, in local time, at construction.
        /// </summary>
        public ScanData(string id, ScanDataTypes type)
            : this(id, type, DateTime.Now)
        {
        }

        /// <summary>
        /// Extra values keyed by exact field name; the indexer getter throws KeyNotFoundException
        /// for a name never set, while the setter adds or overwrites.
        /// </summary>
        readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();

        public ScanData(
            string id,
            ScanDataTypes type,
            DateTime timeStamp
        )
        {
            this.m_id = id;
            this.m_type = type;
            this.m_timeStamp = timeStamp;
        }
        #endregion

        #region Public Properties
        public string Id
        {
            get
            {
                return this.m_id;
            }
            internal set
            {
                this.m_id = value;
            }
        }

        public ScanDataTypes Type
        {
            get
            {
                return this.m_type;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return this.m_timeStamp;
            }
        }

        public object this[string fieldName]
        {
            get
            {
                return this.m_fields[fieldName];
            }
            set
            {
                this.m_fields[fieldName] = value;
            }
        }
        #endregion

        public override string ToString()
        {
            return this.m_id;
        }
        #endregion

        private string m_id;
        private readonly ScanDataTypes m_type;
        private readonly DateTime m_timeStamp;
    }
}

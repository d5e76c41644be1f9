/*
 * Answers COM safety queries with one fixed set of flags, reported as both supported and enabled
 * for any interface id; requests to change them return S_OK but are not stored.
 */
using System;
namespace FenriNor.Interop
{
    public class IObjectSafetyImpl : IObjectSafety
    {
        #region IObjectSafety members
        private ObjectSafetyOptions m_options = ObjectSafetyOptions.CALLSET_SETSAFE_ONLY | ObjectSafetyOptions.FORADDING_SETSAFE_ONLY;

        public long GetInterfaceSafetyOptions(ref Guid iid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            pdwSupportedOptions = (int)m_options;
            pdwEnabledOptions = (int)m_options;
            return IOleObjectExtent.S_OK;
        }

        public long SetInterfaceSafetyOptions(ref Guid iid, int dwOptionSetMask, int dwEnabledOptions)
        {
            return IOleObjectExtent.S_OK;
        }
        #endregion
    }
}

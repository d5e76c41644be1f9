/*
 * The COM IObjectSafety interface, through which a browser asks an ActiveX control whether it is
 * safe to script and to initialise from page data. The results are HRESULTs; S_OK is 0.
 */
using System;
using System.Runtime.InteropServices;

namespace FenriNor.Interop
{
    [ComImport]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        [PreserveSig]
        long GetInterfaceSafetyOptions(ref Guid iid, out int pdwSupportedOptions, out int pdwEnabledOptions);

        [PreserveSig]
        long SetInterfaceSafetyOptions(ref Guid iid, int dwOptionSetMask, int dwEnabledOptions);
    }

    /// <summary>
    /// The INTERFACESAFE_FOR_UNTRUSTED_CALLER and _DATA flags, under the names both implementers use.
    /// </summary>
    [Flags]
    public enum ObjectSafetyOptions
    {
        SafeForScripting = 0x1,
        SafeForInitializing = 0x2,
        CALLSET_SETSAFE_ONLY = SafeForScripting,
        FORADDING_SETSAFE_ONLY = SafeForInitializing
    }

    public static class IOleObjectExtent
    {
        public const long S_OK = 0;
    }
}

/*
 * The structures, flags and callbacks that the WinApi declarations take, with the values of the
 * Win32 headers.
 */
namespace FenriNor.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sequential layout keeps the declared field order, so the struct marshals as the native MSG,
    /// with its POINT written as two ints, ptX then ptY.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public int ptX;
        public int ptY;
    }

    public enum PeekMessageParams : uint
    {
        /// <summary>
        /// PM_NOREMOVE leaves the message in the queue after PeekMessage reads it, while PM_REMOVE
        /// takes it out.
        /// </summary>
        PM_NOREMOVE = 0x0000,
        PM_REMOVE = 0x0001
    }

    [Flags]
    public enum PlaySoundFlags : uint
    {
        /// <summary>
        /// SND_SYNC is zero, so it is never a set bit: playback is synchronous whenever SND_ASYNC
        /// is left out.
        /// </summary>
        SND_SYNC = 0x0000,
        SND_ASYNC = 0x0001,
        SND_NOWAIT = 0x2000,
        SND_FILENAME = 0x20000
    }

    public enum GetWindowParam : uint
    {
        GW_HWNDFIRST = 0,
        GW_HWNDLAST = 1,
        GW_HWNDNEXT = 2,
        GW_HWNDPREV = 3,
        GW_OWNER = 4,
        GW_CHILD = 5
    }

    public enum GetWindowLongParam : int
    {
        GWL_WNDPROC = -4,
        GWL_HINSTANCE = -6,
        GWL_ID = -12,
        GWL_STYLE = -16,
        GWL_EXSTYLE = -20,
        GWL_USERDATA = -21
    }

    public enum SetWindowPosZOrder : int
    {
        /// <summary>
        /// These values go in the insert-after window handle, where -1 and -2 ask for topmost and
        /// non-topmost placement.
        /// </summary>
        HWND_TOP = 0,
        HWND_BOTTOM = 1,
        HWND_TOPMOST = -1,
        HWND_NOTOPMOST = -2
    }

    [Flags]
    public enum SetWindowPosFlag : uint
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOZORDER = 0x0004,
        SWP_NOACTIVATE = 0x0010,
        SWP_SHOWWINDOW = 0x0040,
        SWP_HIDEWINDOW = 0x0080
    }

    [Flags]
    public enum DrawTextFlags : uint
    {
        WordBreak = 0x0010,
        CalculateRectangle = 0x0400,
        EditControl = 0x2000
    }

    public enum WindowMessage : int
    {
        EraseBackground = 0x0014
    }

    /// <summary>
    /// A delegate handed to native code must stay referenced while the window can call it, or
    /// garbage collection may reclaim it.
    /// </summary>
    public delegate IntPtr WndProcDelegate(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
}

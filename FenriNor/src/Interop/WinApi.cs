/*
 * Declares P/Invoke bindings for kernel32, user32 and gdi32 functions that cover message loops,
 * windows, drawing, sound, mutexes and memory status, plus managed helpers built on them. RECT and
 * SIZE convert between the Win32 layouts and System.Drawing types. GetWindowBounds,
 * FindChildWindow and GetMemoryStatus each combine raw calls into one result, and GetErrorMessage
 * turns a Win32 error code into system text. Most imports set SetLastError, so
 * Marshal.GetLastWin32Error can report their failure code after the call.
 */
namespace FenriNor.Interop
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;

    public static class WinApi
    {
        private const string KERNEL_DLL = "kernel32.dll";
        private const string USER_DLL = "user32.dll";
        private const string GDI_DLL = "gdi32.dll";
        private const string WINMM_DLL = "winmm.dll";

        /// <summary>
        /// Reads the calling thread's last error code directly; it is private and currently unused.
        /// </summary>
        [DllImport(KERNEL_DLL)]
        private static extern uint GetLastError();

        #region Structs

        /// <summary>
        /// Flag that tells FormatMessage to look the message id up in the system message table.
        /// </summary>
        const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;

        /// <summary>
        /// Flag that tells FormatMessage to leave insert markers in the text as they are.
        /// </summary>
        const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x200;

        /// <summary>
        /// Writes the message text into lpBuffer, up to nSize characters, and returns the number of
        /// characters written, or zero on failure.
        /// </summary>
        [DllImport(KERNEL_DLL)]
        private static extern uint FormatMessage(uint dwFlags,
                                                 IntPtr lpSource,
                                                 uint dwMessageId,
                                                 uint dwLanguageId,
                                                 StringBuilder lpBuffer,
                                                 uint nSize,
                                                 IntPtr Arguments);

        /// <summary>
        /// Sequential layout keeps the four ints in the order Win32 expects, as left, top, right
        /// and bottom edges rather than a width and height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            /// <summary>
            /// Copies the edges of a Rectangle; Right and Bottom are exclusive in System.Drawing,
            /// which matches the Win32 convention.
            /// </summary>
            public RECT(Rectangle r)
            {
                Left = r.Left;
                Top = r.Top;
                Bottom = r.Bottom;
                Right = r.Right;
            }

            public Rectangle ToRectangle()
            {
                // Width and height are the edge differences: Left 10 and Right 110 give a width of
                // 100.
                return new Rectangle(Left, Top, Right - Left, Bottom - Top);
            }
        }

        /// <summary>
        /// Mirrors the Win32 SECURITY_ATTRIBUTES layout of a length, a descriptor pointer and an
        /// inherit flag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_ATTRIBUTES
        {
            private readonly uint nLength;
            private readonly IntPtr lpSecurityDescriptor;
            private readonly bool bInheritHandle;
        }

        /// <summary>
        /// Plain width and height pair with conversions to and from System.Drawing.Size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public int Width;
            public int Height;
            public SIZE(Size s)
            {
                Width = s.Width;
                Height = s.Height;
            }

            public Size ToSize()
            {
                return new Size(Width, Height);
            }
        }

        /// <summary>
        /// Layout returned by GetMemoryStatus, which copies it from GlobalMemoryStatus and sets
        /// dwLength to the struct size; the 32-bit fields limit the byte counts to the uint range.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MEMORYSTATUS
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public uint dwTotalPhys;
            public uint dwAvailPhys;
            public uint dwTotalPageFile;
            public uint dwAvailPageFile;
            public uint dwTotalVirtual;
            public uint dwAvailVirtual;
        }

        /// <summary>
        /// Native layout of MEMORYSTATUS, whose byte counts are pointer-sized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUS_NATIVE
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public UIntPtr dwTotalPhys;
            public UIntPtr dwAvailPhys;
            public UIntPtr dwTotalPageFile;
            public UIntPtr dwAvailPageFile;
            public UIntPtr dwTotalVirtual;
            public UIntPtr dwAvailVirtual;
        }

        #endregion

        /// <summary>
        /// Returns a mutex handle, or zero on failure; if the name already exists, the handle
        /// refers to the existing mutex and the last error is ERROR_ALREADY_EXISTS.
        /// </summary>
        [DllImport(KERNEL_DLL, SetLastError = true)]
        public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes,
                                                bool bInitialOwner,
                                                string sName);

        /// <summary>
        /// Each handle from CreateMutex is to be passed here once it is no longer needed.
        /// </summary>
        [DllImport(KERNEL_DLL, SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport(KERNEL_DLL, SetLastError = true)]
        public static extern IntPtr GetModuleHandle(string t);

        [DllImport(KERNEL_DLL, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string path);

        #region Sound

        [DllImport(WINMM_DLL, SetLastError = true)]
        public static extern bool PlaySound(string sound,
                                            IntPtr hmodule,
                                            PlaySoundFlags flags);

        #endregion

        #region Processing

        /// <summary>
        /// Returns at once: true when a message was waiting, which is copied into lpMsg, and false
        /// otherwise; wRemoveMsg decides whether the message is taken off the queue.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern bool PeekMessage(out MSG lpMsg,
                                              IntPtr hWnd,
                                              uint wMsgFilterMin,
                                              uint wMsgFilterMax,
                                              PeekMessageParams wRemoveMsg);

        /// <summary>
        /// Bound to the Unicode export by name; blocks until a message arrives and returns false
        /// once WM_QUIT is retrieved.
        /// </summary>
        [DllImport(USER_DLL, EntryPoint = "GetMessageW", SetLastError = true)]
        public static extern bool GetMessage(out MSG lpMsg,
                                             IntPtr hWnd,
                                             uint wMsgFilterMin,
                                             uint wMsgFilterMax);

        /// <summary>
        /// Posts WM_QUIT, so that a GetMessage loop ends with the given exit code.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern void PostQuitMessage(int nExitCode);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern bool TranslateMessage(out MSG lpMsg);

        /// <summary>
        /// Hands the message to the window procedure of its target window; a typical loop is
        /// GetMessage, then TranslateMessage, then DispatchMessage.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern bool DispatchMessage(ref MSG lpMsg);

        /// <summary>
        /// Queues the message and returns without waiting for it to be handled; the two overloads
        /// differ only in how wParam and lParam are marshalled.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr PostMessage(IntPtr hWnd,
                                                int msg,
                                                IntPtr wParam,
                                                IntPtr lParam);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr PostMessage(IntPtr hWnd,
                                                int msg,
                                                int wParam,
                                                int lParam);

        /// <summary>
        /// Unlike PostMessage, this waits until the target window procedure has handled the message
        /// and returns that procedure's result.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd,
                                                int msg,
                                                IntPtr wParam,
                                                IntPtr lParam);

        /// <summary>
        /// The string argument is passed as a pointer to a null-terminated copy, for messages whose
        /// lParam takes text.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hwnd,
                                                int msg,
                                                IntPtr wParam,
                                                string wparam);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd,
                                                int msg,
                                                IntPtr wParam,
                                                int lParam);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd,
                                                int msg,
                                                int wParam,
                                                int lParam);

        /// <summary>
        /// The out overload lets the window write a pointer-sized value back through lParam.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd,
                                                int msg,
                                                int wParam,
                                                out IntPtr lParam);

        #endregion

        #region Window

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWChild,
                                              IntPtr hwParent);

        /// <summary>
        /// Either argument may be null to match any class or any title.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr FindWindow(String className,
                                               String wndName);

        /// <summary>
        /// Bound to the Unicode export by explicit name; returns the new window handle, or zero on
        /// failure.
        /// </summary>
        [DllImport(USER_DLL, EntryPoint = "CreateWindowExW", SetLastError = true)]
        public static extern IntPtr CreateWindowEx(int dwExStyle,
                                                   string lpClassName,
                                                   string lpWindowName,
                                                   int dwStyle,
                                                   int x,
                                                   int y,
                                                   int nWidth,
                                                   int nHeight,
                                                   IntPtr hWndParent,
                                                   IntPtr hMenu,
                                                   IntPtr hInstance,
                                                   IntPtr lpParam);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr DestroyWindow(IntPtr hWnd);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr GetActiveWindow();

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Returns the number of characters copied into the buffer, or zero on failure;
        /// FindChildWindow reads class names through a StringBuilder buffer instead.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern int GetClassName(IntPtr hWnd,
                                              string sClassName,
                                              int iLength);

        [DllImport(USER_DLL, EntryPoint = "GetClassName", SetLastError = true)]
        private static extern int GetClassNameBuffer(IntPtr hWnd,
                                                     StringBuilder sClassName,
                                                     int iLength);

        [DllImport(USER_DLL, EntryPoint = "GetWindowText", SetLastError = true)]
        private static extern int GetWindowTextBuffer(IntPtr hWnd,
                                                      StringBuilder sText,
                                                      int iLength);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern int ShowWindow(IntPtr hwnd,
                                            int nCmdShow);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Moves through the window tree relative to hwnd; FindChildWindow uses the first-child and
        /// next-sibling commands.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hwnd,
                                              GetWindowParam uCmd);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd,
                                               string sText,
                                               int iLength);

        /// <summary>
        /// Default handling for messages that a window procedure does not process itself.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        internal static extern IntPtr DefWindowProc(IntPtr hWnd,
                                                    int msg,
                                                    IntPtr wParam,
                                                    IntPtr lParam);

        /// <summary>
        /// Passes a message on to the procedure that SetWindowLong replaced, so a subclassed window
        /// keeps its normal behaviour.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc,
                                                   IntPtr hwnd,
                                                   int msg,
                                                   IntPtr wParam,
                                                   IntPtr lParam);

        /// <summary>
        /// GetWindowLongParam selects which window value is read or written, and the SetWindowLong
        /// overloads return the previous value.
        /// </summary>
        [DllImport(USER_DLL, EntryPoint = "GetWindowLong", SetLastError = true)]
        private static extern IntPtr GetWindowLong32(IntPtr hWnd,
                                                     GetWindowLongParam getWindowLongParam);

        [DllImport(USER_DLL, EntryPoint = "GetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd,
                                                        GetWindowLongParam getWindowLongParam);

        [DllImport(USER_DLL, EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern IntPtr SetWindowLong32(IntPtr hWnd,
                                                     GetWindowLongParam getWindowLongParam,
                                                     IntPtr nValue);

        [DllImport(USER_DLL, EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd,
                                                        GetWindowLongParam getWindowLongParam,
                                                        IntPtr nValue);

        public static IntPtr GetWindowLong(IntPtr hWnd,
                                           GetWindowLongParam getWindowLongParam)
        {
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, getWindowLongParam) : GetWindowLong32(hWnd, getWindowLongParam);
        }

        public static IntPtr SetWindowLong(IntPtr hWnd,
                                           GetWindowLongParam getWindowLongParam,
                                           int nValue)
        {
            return SetWindowLong(hWnd, getWindowLongParam, new IntPtr(nValue));
        }

        public static IntPtr SetWindowLong(IntPtr hWnd,
                                           GetWindowLongParam getWindowLongParam,
                                           IntPtr nValue)
        {
            return IntPtr.Size == 8 ? SetWindowLongPtr64(hWnd, getWindowLongParam, nValue) : SetWindowLong32(hWnd, getWindowLongParam, nValue);
        }

        /// <summary>
        /// The delegate is marshalled to a native function pointer, so it must stay referenced for
        /// as long as the window uses it, or the garbage collector may reclaim it.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd,
                                           GetWindowLongParam getWindowLongParam,
                                           WndProcDelegate newWndProc)
        {
            return SetWindowLong(hWnd, getWindowLongParam, Marshal.GetFunctionPointerForDelegate(newWndProc));
        }

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern int SetWindowText(IntPtr hWnd,
                                               string title);

        /// <summary>
        /// SetWindowPosFlag values can tell the call to ignore the position, the size or the
        /// z-order arguments.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern int SetWindowPos(IntPtr hWnd,
                                              SetWindowPosZOrder pos,
                                              int X,
                                              int Y,
                                              int cx,
                                              int cy,
                                              SetWindowPosFlag uFlags);

        /// <summary>
        /// Fills rect with the screen coordinates of the window's outer edges.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr hWnd,
                                                ref RECT rect);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern bool SetFocus(IntPtr hWnd);

        /// <summary>
        /// Mouse input goes to this window until ReleaseCapture is called.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr SetCapture(IntPtr hWnd);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern bool ReleaseCapture();

        #endregion

        #region Cursor

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern bool SetCursorPos(int x,
                                               int y);

        #endregion

        #region States

        /// <summary>
        /// A non-zero bEnable enables the window and zero disables it.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern bool EnableWindow(IntPtr hWnd,
                                               int bEnable);

        #endregion

        #region Draw

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern int DrawText(IntPtr hdc,
                                          string lpStr,
                                          int nCount,
                                          ref RECT lpRect,
                                          DrawTextFlags wFormat);

        /// <summary>
        /// Each device context obtained here must be returned with ReleaseDC for the same window.
        /// </summary>
        [DllImport(USER_DLL, SetLastError = true)]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport(USER_DLL, SetLastError = true)]
        public static extern int ReleaseDC(IntPtr hWnd,
                                           IntPtr hDC);

        /// <summary>
        /// Returns the previously selected object, which is to be selected back before the new
        /// object is freed with DeleteObject.
        /// </summary>
        [DllImport(GDI_DLL, SetLastError = true)]
        public static extern IntPtr SelectObject(IntPtr hDC,
                                                 IntPtr hObject);

        [DllImport(GDI_DLL, SetLastError = true)]
        public static extern bool DeleteObject(IntPtr hObject);
        #endregion

        #region Memory

        /// <summary>
        /// Private; reached only through GetMemoryStatus, which sets dwLength first.
        /// </summary>
        [DllImport(KERNEL_DLL)]
        private static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

        [DllImport(KERNEL_DLL, EntryPoint = "GlobalMemoryStatus")]
        private static extern void GlobalMemoryStatusNative(ref MEMORYSTATUS_NATIVE lpBuffer);
        #endregion
        public static string GetErrorMessage()
        {
            return GetErrorMessage((uint)Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// The text is cut to the length FormatMessage reports, so a failed lookup (length zero)
        /// gives an empty string rather than throwing. Language id zero lets the system choose the
        /// language, and a trailing line break in system messages is kept.
        /// </summary>
        public static string GetErrorMessage(uint error)
        {
            StringBuilder errorMessage = new StringBuilder(1024);
            uint length = WinApi.FormatMessage(WinApi.FORMAT_MESSAGE_FROM_SYSTEM | WinApi.FORMAT_MESSAGE_IGNORE_INSERTS,
                                     IntPtr.Zero,
                                     error,
                                     0,
                                     errorMessage,
                                     (uint)errorMessage.Capacity,
                                     IntPtr.Zero);
            return errorMessage.ToString(0, (int)length);
        }

        #region Window
        public static IntPtr FindChildWindow(IntPtr hWnd,
                                             string sClassName,
                                             string sWindowName,
                                             bool bRecursive)
        {
            bool bFound;
            bool bClassMatch;
            bool bWindowNameMatch;

            // A buffer for up to 255 characters, reused for every class name and window text read
            // in the loop; sTest holds the latest text read.
            string sTest = string.Empty.PadLeft(255, '\0');
            StringBuilder sBuffer = new StringBuilder(256);

            int iLength;


            // Starts at the first child of hWnd, and the loop then walks that child's siblings in
            // z-order.
            IntPtr childWindow = GetWindow(hWnd, GetWindowParam.GW_CHILD);

            while (childWindow != IntPtr.Zero)
            {
                bFound = false;
                bClassMatch = false;
                bWindowNameMatch = false;

                // A null class name or window name acts as a wildcard, so with both null the first
                // child is returned.
                if(null == sClassName)
                {
                    bClassMatch = true;
                }
                else
                {
                    iLength = WinApi.GetClassNameBuffer(childWindow, sBuffer, 255);
                    sTest = sBuffer.ToString();
                    // Only the first iLength characters, the count the call reports, are compared,
                    // exactly and case-sensitively.
                    if (sTest.Substring(0, iLength) == sClassName)
                    {
                        bClassMatch = true;
                    }
                }

                if (null == sWindowName)
                {
                    bWindowNameMatch = true;
                }
                else
                {
                    iLength = WinApi.GetWindowTextBuffer(childWindow, sBuffer, 255);
                    sTest = sBuffer.ToString();

                    if (sTest.Substring(0, iLength) == sWindowName)
                    {
                        bWindowNameMatch = true;
                    }
                }

                // A child matches only when both criteria hold.
                bFound = bClassMatch && bWindowNameMatch;

                if(bFound)
                {
                    break;
                }

                // Depth-first: the descendants of a non-matching child are searched before its
                // next sibling, and a hit anywhere below ends the search with that descendant.
                if (bRecursive)
                {
                    IntPtr grandWindow = WinApi.FindChildWindow(childWindow, sClassName, sWindowName, bRecursive);

                    if (grandWindow != IntPtr.Zero)
                    {
                        childWindow = grandWindow;
                        break;
                    }
                }
                // GetWindow returns zero after the last sibling; that ends the loop, and the
                // method returns zero for not found.
                childWindow = WinApi.GetWindow(childWindow, GetWindowParam.GW_HWNDNEXT);
            }

            return childWindow;

        }

        /// <summary>
        /// Unlike the raw call, this throws instead of returning false when the rectangle cannot be
        /// read.
        /// </summary>
        public static Rectangle GetWindowBounds(IntPtr hWnd)
        {
            RECT temp = new RECT();
            if (!WinApi.GetWindowRect(hWnd, ref temp))
            {
                throw new System.Exception("Unable to get window rectangle.");
            }
            return temp.ToRectangle();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// The low 16 bits give X and the high 16 bits give Y, both read as unsigned: lParam
        /// 0x00C80064 gives (100, 200), and a coordinate of -1 comes back as 65535.
        /// </summary>
        public static Point LParamToPoint(int lParam)
        {
            uint bits = (uint)lParam;
            return new Point((int)bits & 0xFFFF, (int)((bits & 0xFFFF0000) >> 16));
        }

        /// <summary>
        /// Packs the inverse way: (100, 200) gives 100 + (200 &lt;&lt; 16) = 0x00C80064. It
        /// round-trips with LParamToPoint only for X and Y in 0..65535, because a negative X spills
        /// into the Y half.
        /// </summary>
        public static int PointToLParam(Point point)
        {
            return point.X + (point.Y << 16);
        }

        #endregion

        /// <summary>
        /// GlobalMemoryStatus requires dwLength to be set to the struct size before the call, and
        /// the filled struct is returned by value.
        /// </summary>
        public static MEMORYSTATUS GetMemoryStatus()
        {
            MEMORYSTATUS_NATIVE native = new MEMORYSTATUS_NATIVE();
            native.dwLength = (uint)Marshal.SizeOf(native);
            WinApi.GlobalMemoryStatusNative(ref native);
            MEMORYSTATUS ms = new MEMORYSTATUS();
            ms.dwLength = (uint)Marshal.SizeOf(ms);
            ms.dwMemoryLoad = native.dwMemoryLoad;
            ms.dwTotalPhys = ToUInt32Clamped(native.dwTotalPhys);
            ms.dwAvailPhys = ToUInt32Clamped(native.dwAvailPhys);
            ms.dwTotalPageFile = ToUInt32Clamped(native.dwTotalPageFile);
            ms.dwAvailPageFile = ToUInt32Clamped(native.dwAvailPageFile);
            ms.dwTotalVirtual = ToUInt32Clamped(native.dwTotalVirtual);
            ms.dwAvailVirtual = ToUInt32Clamped(native.dwAvailVirtual);
            return ms;
        }

        private static uint ToUInt32Clamped(UIntPtr value)
        {
            return (uint)Math.Min(value.ToUInt64(), uint.MaxValue);
        }
    }
}

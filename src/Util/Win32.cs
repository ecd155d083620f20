/*
 * Declares the user32, kernel32, shlwapi and shell32 entry points through P/Invoke. It wraps the
 * text-returning calls in helpers that allocate the buffer, call the native function and turn a
 * failed call into an empty string or null. The window calls chain by handle: FindWindow or
 * FindWindowEx gives a handle for the caption, menu, message and GetWindowThreadProcessId calls.
 * That call's process id in turn feeds OpenProcess, ReadProcessMemory and CloseHandle. Two pure
 * helpers decode the parameters of mouse messages. No state is shared between calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PelreLia.App;

namespace PelreLia.Util
{
    /// <summary>
    /// Calls into the Windows DLLs. Elsewhere the stand-in built from stubs/Win32 serves them.
    /// </summary>
    internal static class Win32
    {
        /// <summary>
        /// The base of the message numbers a window class may define privately, so callers add
        /// their own offsets to it.
        /// </summary>
        public const int WM_USER = 0x0400;
        public const int WM_COMMAND = 0x0111;
        public const int WM_VSCROLL = 0x0115;
        /// <summary>
        /// Passed as the wParam of WM_VSCROLL, it scrolls to the bottom.
        /// </summary>
        public const int SB_BOTTOM = 7;
        private const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Makes GetMenuString read uIDItem as a zero-based position rather than as a command id.
        /// </summary>
        private const uint MF_BYPOSITION = 0x0400;
        /// <summary>
        /// PathRelativePathTo uses these to treat its from argument as a folder and its to argument
        /// as a file.
        /// </summary>
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const int MAX_PATH = 260;

        [Flags]
        public enum ProcessAccessFlags : uint
        {
            All = 0x001F0FFF
        }

        public enum MapType : uint
        {
            /// <summary>
            /// MapVirtualKey with this type turns a virtual-key code into the scan code that
            /// ToUnicode takes as wScanCode.
            /// </summary>
            MAPVK_VK_TO_VSC = 0
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order the WM_COPYDATA receiver reads them:
        /// dwData is a caller-chosen tag and cbData is the byte count at lpData. The memory lpData
        /// points to belongs to the caller and must stay valid until the send returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;

            public COPYDATASTRUCT(IntPtr dwData, int cbData, IntPtr lpData)
            {
                this.dwData = dwData;
                this.cbData = cbData;
                this.lpData = lpData;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern int IsWindow(IntPtr hWnd);

        /// <summary>
        /// For messages whose parameters fit in ints, such as WM_COMMAND or WM_VSCROLL with
        /// SB_BOTTOM.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// A second binding of the same entry point that passes the struct by ref, so the receiver
        /// gets a pointer to it as WM_COPYDATA requires.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// The sender handle goes in wParam. SendMessage blocks until the target window has handled
        /// the data, and returns that window's result.
        /// </summary>
        public static IntPtr SendCopyDataMessage(IntPtr hWnd, IntPtr sender, ref COPYDATASTRUCT cds)
        {
            return SendMessage(hWnd, WM_COPYDATA, sender, ref cds);
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        public static string GetWindowCaption(IntPtr hWnd, int maxLength)
        {
            // GetWindowText counts the terminator in nMaxCount, so the caption is cut to maxLength
            // − 1 characters; with maxLength 10, "Hello World" comes back as "Hello Wor".
            var sb = new StringBuilder(maxLength);
            // The return value is ignored; when the call fails or the window has no text, the
            // builder stays empty and "" is returned.
            GetWindowText(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetMenu(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetMenuString(IntPtr hMenu, uint uIDItem, StringBuilder lpString, int nMaxCount, uint uFlag);

        /// <summary>
        /// The text of the item at the given position in the window's menu bar.
        /// </summary>
        public static string GetMenuString(IntPtr hWnd, uint position, int maxLength)
        {
            var sb = new StringBuilder(maxLength);
            // GetMenu yields zero for a window with no menu bar. That case, and a zero-length read
            // from GetMenuString, both give "".
            var hMenu = GetMenu(hWnd);
            if (hMenu == IntPtr.Zero || GetMenuString(hMenu, position, sb, sb.Capacity, MF_BYPOSITION) == 0)
                return "";
            return sb.ToString();
        }

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(ProcessAccessFlags processAccess, bool bInheritHandle, int processId);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, [Out] StringBuilder lpBuffer, int dwSize, out IntPtr lpNumberOfBytesRead);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("user32.dll")]
        public static extern bool LockWindowUpdate(IntPtr hWndLock);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern bool PathRelativePathTo(StringBuilder pszPath, string pszFrom, uint dwAttrFrom, string pszTo, uint dwAttrTo);

        /// <summary>
        /// The path of the file relative to the folder <paramref name="from"/>, or to the program's
        /// folder when that is null. Null when no relative path exists (another drive).
        /// </summary>
        public static string PathRelativePathTo(string path, string from)
        {
            // PathRelativePathTo needs an output buffer of at least MAX_PATH characters.
            var sb = new StringBuilder(MAX_PATH);
            // With from at C:\App and path at C:\App\media\a.wav, the result is .\media\a.wav. A
            // path on another drive makes the call fail, so the method returns null.
            if (!PathRelativePathTo(sb, from ?? Program.StartupPath, FILE_ATTRIBUTE_DIRECTORY, path, FILE_ATTRIBUTE_NORMAL))
                return null;
            return sb.ToString();
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        public static void OpenExplorerWindow(DirectoryInfo dir)
        {
            // The explore verb opens Explorer on the folder, and 1 shows the window normally; the
            // result is not checked, so a failure is silent.
            ShellExecute(IntPtr.Zero, "explore", dir.FullName, null, null, 1);
        }

        /// <summary>
        /// The signed client coordinates packed in the low and high words of a mouse message's
        /// LParam.
        /// </summary>
        public static Point GET_XY_LPARAM(IntPtr lParam)
        {
            // Going through Int64 works for both pointer sizes. The short casts sign-extend each
            // word, so a low word of 0xFFF6 gives x = −10 for a point left of the client area.
            var lp = lParam.ToInt64();
            return new Point((short)(lp & 0xFFFF), (short)((lp >> 16) & 0xFFFF));
        }

        /// <summary>
        /// The button of a button-down message code (WM_LBUTTONDOWN, WM_RBUTTONDOWN, WM_MBUTTONDOWN).
        /// </summary>
        public static MouseButtons GET_BUTTON_WPARAM(int code)
        {
            // Only the low word is compared; any other code, such as 0x0202 for a left button
            // release, maps to None.
            switch (code & 0xFFFF)
            {
                case 0x0201:
                    return MouseButtons.Left;
                case 0x0204:
                    return MouseButtons.Right;
                case 0x0207:
                    return MouseButtons.Middle;
                default:
                    return MouseButtons.None;
            }
        }
    }
}

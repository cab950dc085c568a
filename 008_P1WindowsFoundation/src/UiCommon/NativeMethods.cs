/*
 * Declares the user32 functions and structures used to list the monitors, read each one's full and
 * work rectangles, find the monitor that holds a window, and move or size a window; the sequential
 * layouts match the native structures field by field.
 */
using System;
using System.Runtime.InteropServices;

namespace P1WindowsFoundation.UiCommon
{
    /// <summary>user32 calls behind DisplayMonitors: monitor enumeration and window placement.</summary>
    public static class NativeMethods
    {
        public static class DisplayDevicesMethods
        {
            [StructLayout(LayoutKind.Sequential)]
            public struct RECT
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }

            /// <summary>
            /// A class, so GetMonitorInfo fills this instance in place; cbSize must hold its
            /// marshalled size (Marshal.SizeOf) before the call.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public class MONITORINFOEX
            {
                public int cbSize;
                public RECT rcMonitor;
                public RECT rcWork;
                public int dwFlags;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
                public char[] szDevice = new char[32];
            }

            /// <summary>
            /// EnumDisplayMonitors calls this once per monitor and stops early if it returns false;
            /// the delegate must stay referenced until the call returns.
            /// </summary>
            public delegate bool EnumMonitorsDelegate(IntPtr hMonitor, IntPtr hdcMonitor, RECT rect, IntPtr dwData);

            [DllImport("user32.dll")]
            public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, EnumMonitorsDelegate lpfnEnum, IntPtr dwData);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFOEX lpmi);

            [DllImport("user32.dll")]
            public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

            [DllImport("user32.dll")]
            public static extern bool IsZoomed(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
        }
    }
}

/*
 * Reads monitor geometry from Win32 into Screen objects and resizes a maximized WPF window to fill
 * the work area of the monitor it is on. GetScreens enumerates the monitors through a callback
 * that appends to the static Screens list. GetScreenByHandle and GetScreenFromPoint search that
 * list, so GetScreens (or TraceMonitorInfos) must run before them. GetActiveScreen instead queries
 * the single monitor nearest to a window and builds a fresh Screen without touching the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using DalveRix.Logging;
using static P1WindowsFoundation.UiCommon.NativeMethods.DisplayDevicesMethods;

namespace P1WindowsFoundation.UiCommon
{
    using Window = System.Windows.Window;
    public static class DisplayMonitors
    {
        /// <summary>
        /// Rebuilt from scratch on each GetScreens call and null until the first one; the
        /// enumeration callback and the lookup helpers share it.
        /// </summary>
        static List<Screen> Screens;
        static Screen ActiveScreen;

        /// <summary>
        /// Snapshot of one monitor in virtual-screen coordinates as returned by GetMonitorInfo;
        /// values are fixed at construction and only MaxSizeIsDirty can change afterwards.
        /// </summary>
        public sealed class Screen
        {
            internal Screen(IntPtr hMonitor, bool primary, int x, int y, int w, int h, int waLeft, int waTop, int waWidth, int waHeight, string deviceName)
            {
                Handle = hMonitor;
                IsPrimary = primary;
                TopX = x;
                TopY = y;
                Width = w;
                Height = h;
                WorkAreaLeft = waLeft;
                WorkAreaTop = waTop;
                WorkAreaWidth = waWidth;
                WorkAreaHeight = waHeight;
                DeviceName = deviceName;
                // Area covers the full monitor bounds, not the work area, so GetScreenFromPoint
                // also matches a point that lies on a taskbar.
                Area = new Rect(TopX, TopY, Width, Height);
                MaxSizeIsDirty = false;
            }

            internal IntPtr Handle { get; private set; }
            public bool IsPrimary { get; private set; }
            public int TopX { get; private set; }
            public int TopY { get; private set; }
            public int Width { get; private set; }
            public int Height { get; private set; }
            public int WorkAreaLeft { get; private set; }
            public int WorkAreaTop { get; private set; }
            public int WorkAreaWidth { get; private set; }
            public int WorkAreaHeight { get; private set; }
            public string DeviceName { get; private set; }
            public Rect Area { get; private set; }
            public bool MaxSizeIsDirty { get; set; }
        }

        public static Screen GetActiveScreen(Window window)
        {
            // The flag value 2 is MONITOR_DEFAULTTONEAREST, so a window that lies off every
            // monitor still yields the monitor nearest to it.
            var hActiveMonitor = NativeMethods.DisplayDevicesMethods.MonitorFromWindow(new WindowInteropHelper(window).Handle, 2u);
            return GetActiveScreenInfo(hActiveMonitor);
        }

        public static List<Screen> GetScreens()
        {
            Screens = new List<Screen>();
            // The delegate is held in a local for the whole synchronous enumeration, which calls
            // MonitorEnumProc once per monitor.
            var monitorEnumProc = new NativeMethods.DisplayDevicesMethods.EnumMonitorsDelegate(MonitorEnumProc);

            NativeMethods.DisplayDevicesMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, monitorEnumProc, IntPtr.Zero);
            return Screens;
        }

        public static void AdjustActiveScreenMaximizedSize(Window window)
        {
            ActiveScreen = GetActiveScreen(window);
            if (ActiveScreen == null) return;

            // 0x0044 combines SWP_NOZORDER and SWP_SHOWWINDOW, so the window is moved and sized
            // but keeps its place in the z-order.
            uint flags = 0x0044;
            var hWnd = new WindowInteropHelper(window).Handle;
            // Only a maximized (zoomed) window is repositioned; for any other state the method
            // just refreshes ActiveScreen.
            if (NativeMethods.DisplayDevicesMethods.IsZoomed(hWnd))
            {
                NativeMethods.DisplayDevicesMethods.SetWindowPos(hWnd, IntPtr.Zero, ActiveScreen.WorkAreaLeft, ActiveScreen.WorkAreaTop, ActiveScreen.WorkAreaWidth, ActiveScreen.WorkAreaHeight, flags);
            }
        }

        public static void TraceMonitorInfos()
        {
            var screens = GetScreens();
            foreach (var screen in screens)
            {
                Logger.LogDebug(  $"Device Name: {screen.DeviceName}, " +
                                  $"IsPrimary: {screen.IsPrimary}, " +
                                  $"TopLeft: ({screen.TopX}, {screen.TopY}), " +
                                  $"Size: {screen.Width}x{screen.Height}, " +
                                  $"Work Area TopLeft: ({screen.WorkAreaLeft}, {screen.WorkAreaTop}), " +
                                  $"Work Area Size: {screen.WorkAreaWidth}x{screen.WorkAreaHeight}");
            }
        }

        internal static Screen GetActiveScreenInfo(IntPtr hActiveMonitor)
        {
            var mi = new MONITORINFOEX();
            mi.cbSize = Marshal.SizeOf(mi);

            // If the query fails, null is returned, so callers such as
            // AdjustActiveScreenMaximizedSize must check for it.
            if (NativeMethods.DisplayDevicesMethods.GetMonitorInfo(hActiveMonitor, mi))
            {
                // Bit 1 of dwFlags is MONITORINFOF_PRIMARY.
                bool primary = (mi.dwFlags & 1) == 1;
                // Sizes are right minus left taken as absolute values; for example, a monitor left
                // of the primary with rcMonitor Left -1920 and Right 0 gives TopX -1920 and Width
                // 1920.
                return new Screen(hActiveMonitor, 
                    primary, 
                    mi.rcMonitor.Left, 
                    mi.rcMonitor.Top, 
                    Math.Abs(mi.rcMonitor.Right - mi.rcMonitor.Left), 
                    Math.Abs(mi.rcMonitor.Bottom - mi.rcMonitor.Top), 
                    mi.rcWork.Left, 
                    mi.rcWork.Top, 
                    Math.Abs(mi.rcWork.Right - mi.rcWork.Left), 
                    Math.Abs(mi.rcWork.Bottom - mi.rcWork.Top),
                    new string(mi.szDevice));
            }
            return null;
        }

        internal static Screen GetScreenByHandle(IntPtr handle)
        {
            // Returns null when no enumerated screen has this handle.
            return Screens.FirstOrDefault(screen => screen.Handle == handle);
        }

        internal static Screen GetScreenFromPoint(Point windowTopLeft)
        {
            // Rect.Contains includes edges, so a point on the shared border of two monitors
            // matches whichever monitor came first in enumeration order.
            return Screens.FirstOrDefault(screen => screen.Area.Contains(windowTopLeft));
        }

        static bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, RECT rect, IntPtr dwData)
        {
            var mi = new MONITORINFOEX();
            mi.cbSize = Marshal.SizeOf(mi);

            if (NativeMethods.DisplayDevicesMethods.GetMonitorInfo(hMonitor, mi))
            {
                bool primary = (mi.dwFlags & 1) == 1;
                Screens.Add(new Screen(
                    hMonitor, 
                    primary,
                    mi.rcMonitor.Left, 
                    mi.rcMonitor.Top, 
                    Math.Abs(mi.rcMonitor.Right - mi.rcMonitor.Left), 
                    Math.Abs(mi.rcMonitor.Bottom - mi.rcMonitor.Top), 
                    mi.rcWork.Left, 
                    mi.rcWork.Top, 
                    Math.Abs(mi.rcWork.Right - mi.rcWork.Left), 
                    Math.Abs(mi.rcWork.Bottom - mi.rcWork.Top), 
                    new string(mi.szDevice)));
            }
            // Returning true keeps the enumeration going even when GetMonitorInfo failed for this
            // monitor, which is then left out of Screens.
            return true;
        }
    }
}

/*
 * Enumerates the system's display monitors through Win32 and caches them as Screen objects in a
 * static list. GetScreens rebuilds that list: EnumDisplayMonitors calls MonitorEnumProc once per
 * monitor, which queries the monitor's bounds and work area and appends a Screen.
 * GetScreenByHandle and GetScreenFromPoint search the list from the latest GetScreens call, so
 * that call must come first, because before it the list is null. GetActiveScreenInfo builds a
 * single Screen for one handle without touching the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using P1WindowsFoundation.UiCommon;

namespace iXProcess.UiMainWindow;

internal static class Monitors
{
    static private System.Collections.Generic.List<Screen> Screens;

    internal static System.Collections.Generic.List<Screen> GetScreens()
    {
        // A new list is assigned rather than the old one cleared, so a caller still holding the
        // previous result keeps its snapshot.
        Screens = new List<Screen>();

        // get monitors and assign data
        NativeMethods.DisplayDevicesMethods.EnumMonitorsDelegate md = new NativeMethods.DisplayDevicesMethods.EnumMonitorsDelegate(MonitorEnumProc);
        NativeMethods.DisplayDevicesMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, md, IntPtr.Zero);

        return Screens;
    }

    internal static Screen GetActiveScreenInfo(IntPtr hActiveMonitor)
    {
        NativeMethods.DisplayDevicesMethods.MONITORINFOEX mInfo = new NativeMethods.DisplayDevicesMethods.MONITORINFOEX();
        // GetMonitorInfo requires cbSize to hold the structure's size before the call.
        mInfo.cbSize = Marshal.SizeOf(mInfo);
        if (NativeMethods.DisplayDevicesMethods.GetMonitorInfo(hActiveMonitor, mInfo) == true)
        {
            // Bit 1 of dwFlags marks the primary monitor; sizes are edge differences, e.g. Left
            // -1920 and Right 0 give a width of 1920.
            return new Screen(hActiveMonitor, ((mInfo.dwFlags & 1) == 1), mInfo.rcMonitor.Left, mInfo.rcMonitor.Top,
                Math.Abs(mInfo.rcMonitor.Right - mInfo.rcMonitor.Left), Math.Abs(mInfo.rcMonitor.Bottom - mInfo.rcMonitor.Top),
                mInfo.rcWork.Left, mInfo.rcWork.Top, Math.Abs(mInfo.rcWork.Right - mInfo.rcWork.Left), Math.Abs(mInfo.rcWork.Bottom - mInfo.rcWork.Top),
                new string(mInfo.szDevice));
        }

        // Null is returned when GetMonitorInfo fails; the ! only suppresses the nullable warning.
        return null!;
    }

    internal static Screen? GetScreenByHandle(nint handle)
    {
        return Screens.FirstOrDefault( screen => screen.Handle == handle );
    }

    internal static Screen? GetScreenFromPoint(Point windowTopLeft)
    {
        // Returns the first screen in enumeration order whose full monitor area, not its work
        // area, contains the point, or null if none does.
        return Screens.FirstOrDefault( screen => screen.Area.Contains(windowTopLeft) );
    }

    static private bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, NativeMethods.DisplayDevicesMethods.RECT rect, IntPtr dwData)
    {
        NativeMethods.DisplayDevicesMethods.MONITORINFOEX mInfo = new NativeMethods.DisplayDevicesMethods.MONITORINFOEX();
        mInfo.cbSize = Marshal.SizeOf(mInfo);
        if (NativeMethods.DisplayDevicesMethods.GetMonitorInfo(hMonitor, mInfo) == true)
        {
            Screens.Add(new Screen(hMonitor, ((mInfo.dwFlags & 1) == 1), mInfo.rcMonitor.Left, mInfo.rcMonitor.Top, 
                    Math.Abs(mInfo.rcMonitor.Right - mInfo.rcMonitor.Left), Math.Abs(mInfo.rcMonitor.Bottom - mInfo.rcMonitor.Top), 
                    mInfo.rcWork.Left, mInfo.rcWork.Top,
                    Math.Abs(mInfo.rcWork.Right - mInfo.rcWork.Left), Math.Abs(mInfo.rcWork.Bottom - mInfo.rcWork.Top), 
                    new string(mInfo.szDevice)));
        }
        // Returning true keeps the enumeration going; a monitor whose info query fails is skipped.
        return true;
    }

    // a screen corresponding to a monitor
    internal sealed class Screen
    {
        internal Screen(nint hMonitor, bool primary, int x, int y, int w, int h, int waLeft, int waTop, int waWidth, int waHeight, string deviceName)
        {
            Handle = hMonitor;
            IsPrimary = primary;
            TopX = x; TopY = y; Width = w; Height = h;
            WorkAreaLeft = waLeft; WorkAreaTop = waTop;
            WorkAreaWidth = waWidth; WorkAreaHeight = waHeight;
            DeviceName = deviceName;
            Area = new Rect(TopX, TopY, Width, Height);
            MaxSizeIsDirty = false;
        }

        internal nint Handle { get; private set; }
        internal bool IsPrimary { get; private set; }
        internal int TopX { get; private set; }
        internal int TopY { get; private set; }
        internal int Width { get; private set; }
        internal int Height { get; private set; }

        internal int WorkAreaLeft { get; private set; }
        internal int WorkAreaTop { get; private set; }
        internal int WorkAreaWidth { get; private set; }
        internal int WorkAreaHeight { get; private set; }

        internal string DeviceName { get; private set; }
        internal Rect Area { get; private set; }

        /// <summary>
        /// Starts false and is the only property writable from outside the class.
        /// </summary>
        internal bool MaxSizeIsDirty { get; set; }
    }
}

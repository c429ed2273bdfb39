using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BrireVia.WpfExtensions
{
    public static class WindowExtensions
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const uint MONITOR_DEFAULTTONEAREST = 0x00000002;

        /// <summary>
        /// Called once the window has its handle (SourceInitialized): the borderless window, when
        /// maximized, fills the work area of its monitor and leaves the task bar visible.
        /// </summary>
        public static void WindowInitialized(this Window window)
        {
            // If no HwndSource is found for the handle, no hook is added and maximizing keeps the
            // default size.
            var handle = new WindowInteropHelper(window).Handle;
            var source = HwndSource.FromHwnd(handle);
            if (source != null)
                source.AddHook(WindowProc);
        }

        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                var mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
                // The nearest monitor is used so a window spanning several monitors still gets a
                // work area.
                IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                // GetMonitorInfo needs cbSize set to the structure size before the call.
                var info = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
                if (monitor != IntPtr.Zero && GetMonitorInfo(monitor, ref info))
                {
                    RECT work = info.rcWork;
                    RECT area = info.rcMonitor;
                    // The maximized position is relative to the monitor's top-left corner; a
                    // monitor at x -1920 with a 40 px task bar on its left has work.left -1880,
                    // giving x 40.
                    mmi.ptMaxPosition.x = work.left - area.left;
                    mmi.ptMaxPosition.y = work.top - area.top;
                    // The size is the work area, so a 1920 x 1080 monitor with a 40 px task bar at
                    // the bottom gives 1920 x 1040.
                    mmi.ptMaxSize.x = work.right - work.left;
                    mmi.ptMaxSize.y = work.bottom - work.top;
                    // The changed structure must be written back into lParam for Windows to use
                    // it.
                    Marshal.StructureToPtr(mmi, lParam, true);
                }
            }
            // handled is left false, so WPF still handles the message after this hook.
            return IntPtr.Zero;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Field order must match the native MINMAXINFO, since the structure is marshalled by
        /// position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }
    }
}

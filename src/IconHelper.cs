/*
 * Strips the title-bar icon from a WPF window through Win32 calls: it adds the dialog-modal-frame
 * extended style, makes the frame redraw, then clears the small and big icons with WM_SETICON. The
 * window handle must already exist, so callers run this once the window source is initialized.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BeldeRio
{
    /// <summary>
    /// 去除窗口标题栏图标
    /// </summary>
    public static class IconHelper
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const uint WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Called from OnSourceInitialized. Any failure is only logged: an exception there would
        /// end the start of the window.
        /// </summary>
        public static void RemoveIcon(Window window)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                // Or-ing keeps every existing extended style bit and only adds the dialog-frame
                // bit, which is what takes the icon out of the caption.
                SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);
                // 重绘边框
                SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
                // A zero icon handle removes the icon set for that size; ICON_SMALL and ICON_BIG
                // are cleared by separate messages.
                SendMessage(hwnd, WM_SETICON, new IntPtr(ICON_SMALL), IntPtr.Zero);
                SendMessage(hwnd, WM_SETICON, new IntPtr(ICON_BIG), IntPtr.Zero);
            }
            catch (Exception ex)
            {
                // The message and the local time go to the log separated by a tab, and the window
                // still opens.
                Ini.WriteLog("RemoveIcon: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
    }
}

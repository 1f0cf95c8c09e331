using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary
{
    public static class Win32API
    {
        public enum WM : int
        {
            NCRBUTTONUP = 0x00A5,
            SYSCOMMAND = 0x0112,
        }

        public static class SC
        {
            public const int SIZE = 0xF000;
            public const int MOVE = 0xF010;
            public const int MINIMIZE = 0xF020;
            public const int MAXIMIZE = 0xF030;
            public const int MOUSEMENU = 0xF090;
            public const int RESTORE = 0xF120;
        }

        public enum ShowCommands : int
        {
            SW_SHOWNORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOW = 5,
        }

        private const int HTCAPTION = 2;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        // ウィンドウの位置 (設定ファイルに保存する)
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, WM msg, IntPtr wParam, IntPtr lParam);

        // ShellExecute
        [DllImport("shell32.dll", EntryPoint = "ShellExecuteW", CharSet = CharSet.Unicode)]
        public static extern IntPtr Execute(IntPtr owner, string verb, string file, string parameters,
                                            string directory, ShowCommands show);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);
        //-------------------------------------------------------------------------------------
        public static WINDOWPLACEMENT GetWindowPosition(Window window)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
            GetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
            return placement;
        }

        // 保存した位置に戻す (未保存なら WPF の位置のまま)
        public static void SetWindowPosition(WINDOWPLACEMENT saved, Window window)
        {
            if (saved.length == 0) return;
            saved.flags = 0;
            if (saved.showCmd == (int)ShowCommands.SW_SHOWMINIMIZED) saved.showCmd = (int)ShowCommands.SW_SHOWNORMAL;
            SetWindowPlacement(new WindowInteropHelper(window).Handle, ref saved);
        }
        //-------------------------------------------------------------------------------------
        // タイトルバーの右クリック、アイコンのクリックでシステムメニューの代わりに show を呼ぶ
        public static void SystemMenu(Action show, int msg, IntPtr wParam, ref bool handled)
        {
            long param = wParam.ToInt64();
            if ((msg == (int)WM.NCRBUTTONUP && param == HTCAPTION) ||
                (msg == (int)WM.SYSCOMMAND && (param & 0xFFF0) == SC.MOUSEMENU))
            {
                show();
                handled = true;
            }
        }
    }
}

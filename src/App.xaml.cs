using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using ControlLibrary;

namespace GRouteMap
{
    public partial class App : Application
    {
        // プログラムと一緒に配布するファイルのフォルダ (exe のフォルダ)
        public static string External => AppContext.BaseDirectory;

        // ユーザーごとの作業フォルダ (なければ作成)
        public static string WorkPath => Directory.CreateDirectory(GRouteMap.Properties.Settings.WorkPath).FullName;

        //-------------------------------------------------------------------------------------
        // バージョン情報
        public static void AboutDlg(IntPtr owner)
        {
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            MsgBox.Show(HwndSource.FromHwnd(owner).RootVisual as Window,
                $"{name.Name}\nVersion {name.Version}", GRouteMap.Properties.Resources.M_Route,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

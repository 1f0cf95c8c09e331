using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ControlLibrary
{
    public static class MsgBox
    {
        public static MessageBoxResult Show(Window owner, string text, string caption,
                                            MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(owner, text, caption, button, image);
        }
        //-------------------------------------------------------------------------------------
        // 一定時間で消えるチップ
        public static void PopupTip(Window owner, string text, PlacementMode placement, int milliseconds, int fontSize)
        {
            ToolTip tip = new ToolTip
            {
                Content = text,
                FontSize = fontSize,
                PlacementTarget = owner,
                Placement = placement,
                IsOpen = true
            };
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                tip.IsOpen = false;
            };
            timer.Start();
        }
    }
}

using System.Windows;
using System.Windows.Media;

namespace ControlLibrary
{
    public static class Libs
    {
        // 一番近い T 型の親 (ビジュアルツリー)
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null && current is not T);
            return current as T;
        }
    }
}

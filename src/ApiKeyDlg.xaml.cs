using System.Windows;

namespace GRouteMap
{
    public partial class ApiKeyDlg : Window
    {
        public ApiKeyDlg()
        {
            InitializeComponent();
            keyBox.Text = Properties.Settings.Default.ApiKey;
        }
        //-------------------------------------------------------------------------------------
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.ApiKey = keyBox.Text;
            DialogResult = true;
        }
    }
}

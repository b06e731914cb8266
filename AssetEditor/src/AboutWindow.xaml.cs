using System.Windows;

namespace Asset_Editor
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            // The version is the main window's: its CoreClass names it.
            Loaded += (sender, e) => DataContext = Owner?.DataContext;
        }
    }
}

/*
 * WPF window code-behind; its constructor only loads the layout declared in XAML.
 */
using System.Windows;

namespace Asset_Editor
{
    public partial class AddSub : Window
    {
        public AddSub()
        {
            InitializeComponent();
        }
    }
}

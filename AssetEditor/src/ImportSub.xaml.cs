/*
 * WPF window code-behind whose constructor just loads its XAML-defined layout.
 */
using System.Windows;

namespace Asset_Editor
{
    public partial class ImportSub : Window
    {
        public ImportSub()
        {
            InitializeComponent();
        }
    }
}

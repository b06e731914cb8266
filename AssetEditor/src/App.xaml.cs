using System.Windows;

namespace Asset_Editor
{
    public partial class App : Application
    {
    }
}

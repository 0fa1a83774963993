using System.Windows;

namespace HistcopySettings
{
    public partial class App : Application
    {
    }
}

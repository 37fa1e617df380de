using System.Windows;

namespace Solviren.App.Desktop
{
    public partial class App : Application
    {
    }
}

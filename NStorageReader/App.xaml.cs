/*
 * At startup, loads an assembly by name, then creates and shows the reader window as the
 * application's main window.
 */
using System.Windows;
using System.IO.IsolatedStorage;
using System.Reflection;
using NStorage;

namespace NStorageReader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Assembly.Load throws if this assembly cannot be found, so no window would be shown.
            Assembly.Load("TestClasses");

            this.MainWindow = new ReaderWindow();
            
            MainWindow.Show();
        }
    }
}

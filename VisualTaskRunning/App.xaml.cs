/*
 * Starts the WPF application: Main builds an App, points its startup page at Runner.xaml and
 * enters the message loop, so the Runner window is the first window shown.
 */
using System;
using System.Windows;

namespace VisualTaskRunning
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App :
        Application
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("Runner.xaml", System.UriKind.Relative);
        }
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            // Must run before Run, since Run reads StartupUri to decide which window to open.
            app.InitializeComponent();
            app.Run();
        }
    }
}

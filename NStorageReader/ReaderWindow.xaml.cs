/*
 * Lets the user pick a file, reads it with the default format and passes the resulting structure
 * to the frame that displays it. When the window loads, it applies a theme. Read errors are shown
 * in a message box instead of being passed up to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using NStorage;
using StorageTools;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using WPF.Themes;

namespace NStorageReader
{
    /// <summary>
    /// Interaction logic for ReaderWindow.xaml
    /// </summary>
    public partial class ReaderWindow : Window
    {
        public ReaderWindow()
        {
            InitializeComponent();
        }

        private void MenuRead_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = "Text Files|*.txt|All Files|*.*";
            // The dialog opens in a TestData folder that sits beside the executing assembly's
            // location.
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            assemblyLocation = System.IO.Path.GetDirectoryName(assemblyLocation);
            string testDataPath = System.IO.Path.Combine(assemblyLocation, "TestData");
            dlg.InitialDirectory = testDataPath;

            // show and process
            bool? bok = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, so only an explicit true, meaning a file was
            // chosen and confirmed, goes on to the read.
            if (bok == true)
            {
                try
                {
                    FormatAttributes f = FormatAttributes.DefaultFormat;
                    FileSerializer s = new FileSerializer(f, dlg.FileName);
                    // Deserialize runs only after PrepareDeserialization succeeds. A false result
                    // means the file is not recognised, and the user is told so instead.
                    if (s.PrepareDeserialization())
                    {
                        s.Deserialize();

                        this.ReadStructureFrame.Structure = s.ReadStructure;
                    }
                    else
                    {
                        MessageBox.Show(this, "Not a NODF file: " + dlg.FileName, Title);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, Title);
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // enumerate all available Themes
            string[] themes = ThemeManager.GetThemes();

            // apply the seventh theme
            ThemeManager.ApplyTheme(Application.Current, themes[6]);
        }
    }
}

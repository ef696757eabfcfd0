/*
 * Modal confirmation dialog: pressing OK sets DialogResult to true, which closes the window and
 * makes ShowDialog return true to the caller.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tasking
{
    /// <summary>
    /// Interaction logic for AbortView.xaml
    /// </summary>
    public partial class AbortView : Window
    {
        public AbortView()
        {
            InitializeComponent();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}

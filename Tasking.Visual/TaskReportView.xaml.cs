/*
 * Window that displays a finished task's report text, filled in by GUITaskProcessor, and closes on
 * its button.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tasking
{
	/// <summary>
	/// Interaction logic for TaskReportView.xaml
	/// </summary>
	public partial class TaskReportView : Window
	{
		public TaskReportView()
		{
			InitializeComponent();
		}

		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}

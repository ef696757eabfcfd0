/*
 * Runs a task through a TaskProcessor and shows its progress and report windows, each on its own
 * STA thread with its own dispatcher loop, so they stay responsive apart from the caller's thread.
 * ExecuteTaskSafeWithProcessView starts the work, then opens a TaskProcessView on a new thread.
 * When the task finishes, that view may call ShowTaskReport, which asks the processor for report
 * text and, if there is any, opens a TaskReportView on yet another thread. Closing any of these
 * windows shuts down its dispatcher, which lets its thread end.
 */
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;

namespace Tasking
{
    /// <summary>
    /// Разделение задач для выполнения через GUI
    /// </summary>
    public static class GUITaskProcessor
    {
        public static void ExecuteTaskSafeWithProcessView(Task aTask, Report aReport, ITaskStatusProvider provider,
                                                          string taskName, Task before = null, Task after = null,
                                                          bool wait = false, bool showReport = true)
        {
            TaskProcessor processor = new TaskProcessor(); 
            // The task is handed to the processor before the view exists; the view only observes
            // the processor and the status provider afterwards.
            processor.SafeExecute(aTask, aReport, taskName, before, after);
            
            Thread thread = new Thread(() => 
            { 
                TaskProcessView view = new TaskProcessView(processor, provider, showReport);
                view.Closed += (sender2, e2) =>
                {
                    // Without this shutdown Dispatcher.Run would never return and the window
                    // thread would stay alive after the window closed.
                    view.Dispatcher.InvokeShutdown();
                };
                
                view.Show();
                // Start the Dispatcher Processing
                Dispatcher.Run();
            });
    
            thread.Name = taskName;
            // WPF windows can only be created on an STA thread.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            if (wait)
            {
                // Join waits until the progress window closes and its dispatcher stops, not merely
                // until the task ends.
                thread.Join();
            }
        }

        private static void ShowReport(string report)
        {
            Thread thread = new Thread(() =>
            {
                TaskReportView view = new TaskReportView();
                view.Closed += (sender2, e2) =>
                {
                    view.Dispatcher.InvokeShutdown();
                };

                view.richTextBoxReport.AppendText(report);

                view.Show();
                // Start the Dispatcher Processing
                Dispatcher.Run();
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void ShowTaskReport(TaskProcessor processor, bool wasCanceled)
        {
            if (processor == null)
            {
                return;
            }
            // отображаем отчёт
            string report = processor.GetReport(wasCanceled);
            // A null or empty report opens no window.
            if (!string.IsNullOrEmpty(report))
            {
                ShowReport(report);
            }
        }
    }
}

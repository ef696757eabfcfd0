/*
 * Main window with six buttons. Each builds a new LongTask variant and runs it a different way:
 * through plain SafeExecute, or through the progress-view runner with or without a report or
 * status provider, with a throwing task, or with callbacks that disable and re-enable the window.
 * When the window loads, it applies a theme taken from ThemeManager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

using Tasking;
using WPF.Themes;

namespace VisualTaskRunning
{
    /// <summary>
    /// Interaction logic for Runner.xaml
    /// </summary>
    public partial class Runner : Window
    {
        public Runner()
        {
            InitializeComponent();
        }

        internal virtual void Block()
        {
            IsEnabled = false;
        }

        internal virtual void UnBlock()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// Dispatcher.Invoke runs Block synchronously on the window's UI thread, so this callback
        /// works from any thread. While the window is disabled, its buttons cannot start another
        /// task.
        /// </summary>
        internal virtual bool BeforeTask()
        {
            Dispatcher.Invoke(new ThreadStart(Block));
            return true;
        }

        /// <summary>
        /// Mirrors BeforeTask: it re-enables the window on the UI thread through the Dispatcher.
        /// </summary>
        internal virtual bool AfterTask()
        {
            Dispatcher.Invoke(new ThreadStart(UnBlock));
            return true;
        }

        private void button1_Click(
            object sender,
            RoutedEventArgs e)
        {
            TaskProcessor taskMan = new TaskProcessor();

            LongTask task = new LongCanceledTask();

            // Only the work delegate is passed here: no report, status provider or title, unlike
            // the other buttons.
            taskMan.SafeExecute(task.DoTask);
        }

        private void button2_Click(
            object sender,
            RoutedEventArgs e)
        {
            LongTask task = new LongCanceledTask();

            GUITaskProcessor.ExecuteTaskSafeWithProcessView(
                task.DoTask,
                task.MakeReport,
                task,
                "Long calculation");
        }

        private void button3_Click(
            object sender,
            RoutedEventArgs e)
        {
            LongTask task = new LongUncanceledTask();

            // The report callback is null, so only the status provider and title go with the work.
            GUITaskProcessor.ExecuteTaskSafeWithProcessView(
                task.DoTask,
                null,
                task,
                "Long calculation");
        }

        private void button4_Click(
            object sender,
            RoutedEventArgs e)
        {
            LongTask task = new LongUncanceledTask();

            // The status provider is null, so the task's Status is not handed over, but the report
            // still is.
            GUITaskProcessor.ExecuteTaskSafeWithProcessView(
                task.DoTask,
                task.MakeReport,
                null,
                "Long calculation");
        }

        private void button5_Click(
            object sender,
            RoutedEventArgs e)
        {
            // The exception variant throws OperationCanceledException after its third subtask
            // unless it was canceled first.
            LongTask task = new LongExceptionTask();

            GUITaskProcessor.ExecuteTaskSafeWithProcessView(
                task.DoTask,
                task.MakeReport,
                task,
                "Long calculation");
        }

        private void button6_Click(
            object sender,
            RoutedEventArgs e)
        {
            LongTask task = new LongCanceledTask();

            // Passes BeforeTask and AfterTask so the window can be disabled and re-enabled around
            // the run.
            GUITaskProcessor.ExecuteTaskSafeWithProcessView(
                task.DoTask,
                task.MakeReport,
                task,
                "Long calculation",
                BeforeTask,
                AfterTask);
        }

        private void Window_Loaded(
            object sender,
            RoutedEventArgs e)
        {
            string[] themes = ThemeManager.GetThemes();
            // Index 3 needs GetThemes to return at least four names; with fewer, loading the
            // window throws IndexOutOfRangeException.
            ThemeManager.ApplyTheme(Application.Current, themes[3]);
        }
    }
}

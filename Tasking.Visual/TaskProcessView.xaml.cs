/*
 * Progress window for a running task: a DispatcherTimer polls the status provider and processor
 * every 200 ms, redraws elapsed and estimated remaining time, percent, operation text and the
 * cancel button, and, once the processor reports finished, stops, optionally shows the report and
 * closes the window. Cancel only flags IsCanceled on the shared status object, while Kill asks for
 * confirmation in a modal AbortView before calling AbortTask. Closing is refused while the task
 * runs or the kill dialog is open. The IsUpdated flag on the status makes the view redraw status
 * fields only after the status has changed.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Tasking
{
    /// <summary>
    /// Interaction logic for TaskProcessView.xaml
    /// </summary>
    public partial class TaskProcessView
    {
        /// <summary>
        /// статус процесса
        /// </summary>
        private ITaskStatusProvider statusProvider;

        /// <summary>
        /// поток процесса
        /// </summary>
        private TaskProcessor threadProcessor;

        /// <summary>
        /// таймер обновления прогресса
        /// </summary>
        private DispatcherTimer progressTimer;

        /// <summary>
        /// время запуска формы
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// время получения последнего статуса
        /// </summary>
        private DateTime lastUpdated;

        /// <summary>
        /// When true, the report window is opened after the task finishes.
        /// </summary>
        private bool showReportOnFinish; 
       
        /// <summary>
        /// Показ текущего статуса процесса
        /// </summary>
        private void ShowCurrentStatus()
        {
            // отображаем время
            ShowTime();

            // With no provider or no status yet, placeholder values are shown on every tick.
            if (statusProvider == null || statusProvider.Status == null)
            {
                ShowUnknownStatus();
            }
            else
            {
                // IsUpdated works as a handshake: fields are redrawn only while it is false, and
                // it is then set back to true so later ticks skip until the status changes again.
                if (!statusProvider.Status.IsUpdated)
                {
                    lastUpdated = DateTime.Now;
                    ShowStatus(statusProvider.Status);
                    statusProvider.Status.IsUpdated = true;
                }
            }
        }

        /// <summary>
        /// отображаем время
        /// </summary>
        private void ShowTime()
        {
            DateTime current = DateTime.Now;
            TimeSpan executingTime = current - startTime;
            string timeSpent = Tasking.Resources.TimeSpent + ": " + TaskProcessor.TimeToString(executingTime);
            string timeLeft = String.Empty; 
            // A remaining time is estimated only once some progress exists (Current > 0 also
            // avoids division by zero) and not while cancelling.
            if (statusProvider != null && statusProvider.Status != null && statusProvider.Status.Current > 0 && !statusProvider.Status.IsCanceled)
            {
                // Elapsed time is measured up to the moment progress was last set, so the rate
                // matches the last reported value.
                executingTime = statusProvider.Status.LastSetTime - startTime;

                // Linear extrapolation: for example, 30 s elapsed at Current 25 of MaxValue 100
                // gives 30 * 75 / 25 = 90 s left.
                TimeSpan leftTimeSpan =
                    TimeSpan.FromMilliseconds(executingTime.TotalMilliseconds *
                                              (statusProvider.Status.MaxValue - statusProvider.Status.Current) /
                                              statusProvider.Status.Current);
                
                // Time passed since that last report is subtracted so the estimate counts down
                // between updates, e.g. 90 s minus 10 s gives 80 s.
                leftTimeSpan -= current - statusProvider.Status.LastSetTime;

                string temp = TaskProcessor.TimeToString(leftTimeSpan);
                // If TimeToString yields an empty string, the remaining-time label stays empty.
                if (!string.IsNullOrEmpty(temp))
                {
                    timeLeft = Tasking.Resources.TimeLeft + ": " + temp;
                }
            }
            labelTimeSpent.Content = timeSpent;
            labelTimeLeft.Content = timeLeft;
        }

        /// <summary>
        /// отображаем статус
        /// </summary>
        /// <param name="processStatus">текущий статус</param>
        private void ShowStatus(TaskStatus processStatus)
        {
            labelTaskName.Content = processStatus.Task;
            // A negative Current means progress is unknown; the bar is then drawn full with the
            // UnknownPercent text.
            if (processStatus.Current >= 0)
            {
                double percent = processStatus.Percent;

                labelPercent.Content = percent.ToString("F1", System.Globalization.CultureInfo.CurrentCulture) + "%";

                // The bar value is truncated, so 42.7 shows as 42.7% in the label but 42 on the
                // bar.
                progressBarProgress.Value = (int) percent;
            }
            else
            {
                labelPercent.Content = Tasking.Resources.UnknownPercent;
                progressBarProgress.Value = 100;
            }

            if (!processStatus.CanBeCanceled)
            {
                buttonCancel.Visibility = Visibility.Hidden;
            }
            else
            {
                buttonCancel.Visibility = Visibility.Visible;
            }

            // Cancel stays visible but disabled once cancellation has been requested.
            buttonCancel.IsEnabled = processStatus.CanBeCanceled && !processStatus.IsCanceled;

            // While cancelling, the operation text gets a suffix and the animation repeats
            // forever.
            if (processStatus.IsCanceled)
            {
                string operation = processStatus.Operation;
                operation += " (" + Tasking.Resources.Cancelling + "...)";
                labelCurrentOperation.Content = operation;
                operationAnimation.RepeatBehavior = RepeatBehavior.Forever;
                beginStoryboard.Storyboard.Begin();
            }
            else if (labelCurrentOperation.Content as string != processStatus.Operation)
            {
                labelCurrentOperation.Content = processStatus.Operation;
                operationAnimation.RepeatBehavior = new RepeatBehavior(1);
                beginStoryboard.Storyboard.Begin();
            }
        }


        /// <summary>
        /// отображаем состояние, что информация не задана
        /// </summary>
        private void ShowUnknownStatus()
        {
            // Without a status, the name of the processor's thread serves as the task title.
            labelTaskName.Content = (threadProcessor != null && threadProcessor.Thread != null) ? threadProcessor.Thread.Name : null;
            labelCurrentOperation.Content = Tasking.Resources.UnknownOperation;
            progressBarProgress.Value = 100;
            labelPercent.Content = Tasking.Resources.UnknownPercent;
            buttonCancel.IsEnabled = false;
            buttonCancel.Visibility = Visibility.Hidden;
        }
        
        public TaskProcessView(TaskProcessor processor, ITaskStatusProvider provider, bool showReport = true)
 
        {
            // startTime is the reference point for both elapsed and remaining time.
            startTime = DateTime.Now;
            showReportOnFinish = showReport;
            InitializeComponent();
            threadProcessor = processor;
            statusProvider = provider;
            // The first draw happens here, before the first timer tick 200 ms later.
            ShowCurrentStatus();

            progressTimer = new DispatcherTimer();
            progressTimer.Interval = TimeSpan.FromMilliseconds(200);
            progressTimer.Tick += OnProgressTimer_Tick;
            // The timer belongs to this window's dispatcher, so its ticks can touch controls
            // without cross-thread calls.
            progressTimer.IsEnabled = true;
        }  

        private void OnProgressTimer_Tick(object sender, EventArgs e)
        {
            ShowCurrentStatus();

            if (threadProcessor != null && threadProcessor.IsFinished)
            {
                // завершение процесса
                if (abortWaiting)
                {
                    // If the kill confirmation is still open, it is closed and finishing is
                    // deferred to a later tick.
                    if (abortWaitingDialog != null)
                    {
                        // Closing the dialog returns control to buttonKill_Click, which sees
                        // IsFinished and returns without aborting.
                        abortWaitingDialog.DialogResult = true;
                    }
                    // The window stays open; a later tick, after abortWaiting is cleared, finishes
                    // normally.
                    return;
                }

                // останавливаем таймер: отчёт показывается один раз
                progressTimer.Stop();

                // отображаем отчёт
                bool wasCanceled = (statusProvider != null && statusProvider.Status != null && (statusProvider.Status.IsCanceled));
                // The report is shown only if the caller asked for it; the window closes either
                // way.
                if (this.showReportOnFinish)
                    GUITaskProcessor.ShowTaskReport(threadProcessor, wasCanceled);

                // закрываем форму
                this.Close();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // This only flags the shared status; nothing here stops the task thread.
            if (statusProvider != null && statusProvider.Status != null)
            {
                buttonCancel.IsEnabled = false;
                statusProvider.Status.IsCanceled = true;                
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (threadProcessor != null && threadProcessor.Thread != null)
            {
                // Closing is refused while the task runs or the kill dialog is open; with no
                // processor thread, the window closes freely.
                e.Cancel = !(threadProcessor.IsFinished) || this.abortWaiting ;
            } 
        }

        /// <summary>
        /// Set while the kill confirmation dialog is shown; read by the timer and by
        /// Window_Closing.
        /// </summary>
        bool abortWaiting = false;
        AbortView abortWaitingDialog = null;

        private void buttonKill_Click(object sender, RoutedEventArgs e)
        {
            if (threadProcessor != null && threadProcessor.Thread != null)
            {
                abortWaiting = true;
                abortWaitingDialog = new AbortView();
                // ShowDialog blocks this handler but keeps the dispatcher pumping, so timer ticks
                // go on meanwhile.
                bool? abort = abortWaitingDialog.ShowDialog();
                abortWaitingDialog = null;
                abortWaiting = false;
                
                // The task may have ended while the dialog was open, so no abort is needed.
                if (threadProcessor.IsFinished)
                {
                    // поток уже завершён- не обрываем
                    return;
                }

                // Only pressing OK yields true; closing the dialog any other way yields false.
                if (abort.Value)
                {
                    // Both buttons are disabled first so an abort cannot be requested twice.
                    buttonCancel.IsEnabled = false;
                    buttonKill.IsEnabled = false;                
                    threadProcessor.AbortTask();
                }
            }
        }

        /// <summary>
        /// обработка события
        /// </summary>
        /// <param name="sender">вызываемый контрол</param>
        /// <param name="e">аргументы события</param>
        private void labelCurrentOperation_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}

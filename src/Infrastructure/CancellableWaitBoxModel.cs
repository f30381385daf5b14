/*
 * Shows a cancellable progress dialog that refreshes itself from a status source supplied by the
 * caller. Both constructors wire a 250 ms DispatcherTimer to TimerOnTick and run one tick at once.
 * The timer starts when the screen initializes and stops when the screen closes. On each tick the
 * status delegate is handed a callback, which either copies message, details and percentage into
 * bindable properties or closes the dialog once the work reports completion. Cancel runs whichever
 * cancellation the constructor supplied and then closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Action = System.Action;
using HibernatingRhinos.Profiler.BackEnd.Profiles;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    using TaskStatus = HibernatingRhinos.Profiler.Client.WaitBox.TaskStatus;

    public class CancellableWaitBoxModel : ProfilerScreen
    {
        /// <summary>
        /// Set only by the first constructor and null otherwise, so Cancel then skips it.
        /// </summary>
        private readonly Action cancel;
        private readonly Action<Action<TaskStatus>> onUpdateMessage;
        /// <summary>
        /// Keeps a complete status from triggering TryClose more than once.
        /// </summary>
        private bool alreadyClosed;
        private int progress;
        private string message;
        private string details;
        /// <summary>
        /// Set only by the task-based constructor and null otherwise.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public CancellableWaitBoxModel(
            Action<Action<TaskStatus>> onUpdateMessage,
            Action cancel)
        {
            DisplayName = "Working...";

            this.onUpdateMessage = onUpdateMessage;
            this.cancel = cancel;
            Timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(250)
            };
            Timer.Tick += TimerOnTick;
            // An immediate tick fills the text and progress before the first 250 ms interval
            // elapses.
            TimerOnTick(Timer, EventArgs.Empty);
        }

        protected DispatcherTimer Timer { get; set; }

        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                NotifyOfPropertyChange(() => Progress);
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public CancellableWaitBoxModel(
            Task task,
            Action<Action<TaskStatus>> onUpdateMessage,
            CancellationTokenSource cancellationTokenSource)
        {
            DisplayName = "Working...";

            this.onUpdateMessage = onUpdateMessage;
            this.cancellationTokenSource = cancellationTokenSource;
            // ContinueWith without options runs on any completion, so the box closes whether the
            // task succeeds, faults or is cancelled.
            task.ContinueWith(r => TryClose());
            Timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(250)
            };
            Timer.Tick += TimerOnTick;
            TimerOnTick(Timer, EventArgs.Empty);
        }

        public string Details
        {
            get { return details; }
            set
            {
                details = value;
                NotifyOfPropertyChange("Details");
            }
        }

        public void Cancel()
        {
            cancel?.Invoke();
            cancellationTokenSource?.Cancel();
            TryClose();
        }

        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            // The supplied delegate decides when and whether to invoke this callback, and the
            // callback is what applies the status.
            onUpdateMessage(status =>
            {
                if (string.IsNullOrEmpty(status.ExceptionMessage) == false)
                {
                    // The error is shown before the Complete check, so a finishing status that
                    // carries an error still reports it before closing.
                    MessageBox.Show(status.ExceptionMessage, Profile.CurrentProfileDisplayName, MessageBoxButton.OK);
                }

                if (status.Complete && alreadyClosed == false)
                {
                    TryClose();
                    alreadyClosed = true;
                    // Returning here skips the property updates for the status that closes the
                    // box.
                    return;
                }
                Message = status.MessageText;
                Details = status.Details;
                Progress = status.CompletedPercent;
            });
        }

        protected override void OnInitialize()
        {
            Timer.Start();
            base.OnInitialize();
        }

        protected override void OnDeactivate(bool close)
        {
            // Deactivating without closing leaves the timer running, and only a close stops it.
            if (close)
                Timer.Stop();

            base.OnDeactivate(close);
        }
    }
}

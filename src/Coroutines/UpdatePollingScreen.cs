/*
 * Coroutine step that forces a polling screen to refresh and finishes when the screen signals that
 * the update is done.
 */
using System;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Coroutines
{
    public class UpdatePollingScreen : IResult
    {
        private readonly PollingScreen screen;

        public UpdatePollingScreen(PollingScreen screen)
        {
            this.screen = screen;
        }

        public void Execute(CoroutineExecutionContext context)
        {
            // Subscribing before ForceUpdate ensures that a notification raised during the call
            // itself is not missed.
            screen.NotifyOnUpdate += UpdateCompleted;
            screen.ForceUpdate();
        }

        public void UpdateCompleted()
        {
            if (Completed != null)
                Completed(this, new ResultCompletionEventArgs());
            // Detaching after the first notification stops later screen updates from completing
            // this step again.
            screen.NotifyOnUpdate -= UpdateCompleted;
        }

        public event EventHandler<ResultCompletionEventArgs> Completed;
    }
}

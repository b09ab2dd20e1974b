// Stand-in for the platform layer of a MAUI app (what Android does under Microsoft.Maui.Controls): one UI thread on
// which the app's code and its async continuations run, the start of the app's window, and what is on screen.
// The device stand-in and the tests host the app through it.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.StandIn
{
    // The app's UI thread: work posted to it runs, in order, on the thread that calls Run.
    public sealed class UiThread : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback Callback, object State)> queue = new();
        readonly SemaphoreSlim posted = new(0);
        int operations;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) queue.Enqueue((d, state));
            posted.Release();
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() { Interlocked.Decrement(ref operations); posted.Release(); }

        // Runs the action on the UI thread, then its async work until all of it is done or waits for the user
        // (an alert, action sheet or popup that is open): at most one running operation per open prompt.
        public void Run(Action action, Func<int> waitingForUser, TimeSpan timeout)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                if (action != null) Post(_ => action(), null);
                var deadline = DateTime.UtcNow + timeout;
                while (true)
                {
                    (SendOrPostCallback Callback, object State) work = default;
                    bool any;
                    lock (queue) any = queue.TryDequeue(out work);
                    if (any) { work.Callback(work.State); continue; }
                    if (Volatile.Read(ref operations) <= waitingForUser()) return;
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !posted.Wait(left))
                        throw new TimeoutException($"the app was still busy after {timeout.TotalSeconds} s");
                }
            }
            finally { SetSynchronizationContext(previous); }
        }
    }

    public static class Host
    {
        // what the platform does at the app's start: build the app's Application from its services and open its window
        public static Window Start(MauiApp app) => app.Services.GetRequiredService<Application>().OpenWindow();

        // the page the user sees under any alert or popup
        public static Page VisiblePage(Window window)
            => window.ModalStack.LastOrDefault() ?? (window.Page is Shell shell ? shell.CurrentPage : window.Page);
    }
}

/*
 * Implements the tracking service as a window that hosts a browser control. Track queues events,
 * and a background-priority dispatcher timer sends one queued event every 250 ms as a script call
 * into the loaded page. Sending waits for the page load, which injects a script element into the
 * page head; each event is then written into that element's text. Page objects are reached through
 * late-bound reflection calls. Initialize shows the window and Dispose closes it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using log4net;

namespace HibernatingRhinos.Profiler.Client.Tracking
{
    public partial class TrackingServiceView : Window, ITrackingService
    {
        /// <summary>
        /// One queued event; Label and Value are optional, and the overload sent depends on which
        /// of them are set.
        /// </summary>
        private class TrackingData
        {
            public string Category;
            public string Action;
            public string Label;
            public int? Value;
        }
        private readonly DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(250) };
        /// <summary>
        /// A first-in, first-out queue shared by the Track callers and the timer, guarded by
        /// locking the list itself.
        /// </summary>
        private readonly LinkedList<TrackingData> tracking = new LinkedList<TrackingData>();
        private readonly ILog logger = LogManager.GetLogger(typeof(TrackingServiceView));
        /// <summary>
        /// Stays null until the page has loaded; until then, ticks return early and events keep
        /// queueing.
        /// </summary>
        private Action<string> script;
        private bool started;

        public TrackingServiceView()
        {
            InitializeComponent();
            Browser.LoadCompleted += BrowserOnLoadCompleted;

            var uri = new Uri("http://" + Profile.Current.ShortName + ".analytics-host.example");
            try
            {
                // If navigation throws, the error is logged and the timer is never started, so
                // queued events are never sent.
                Browser.Navigate(uri);
                timer.Tick += TimerOnTick;

                timer.Start();
            }
            catch (Exception e)
            {
                logger.Error("Could not navigate to " + uri, e);
            }
        }

        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            if (script == null)
                return;
            try
            {
                TrackingData data;
                // Only the dequeue is locked; the browser call runs outside the lock, so Track
                // callers are not held up by it.
                lock (tracking)
                {
                    if (tracking.Count == 0)
                        return;

                    // Sends one event per tick, at most four a second.
                    data = tracking.First.Value;
                    tracking.RemoveFirst();
                }
                // With a value, four arguments are sent even when Label is null, which
                // concatenates as ''. With no value and no label, for example, the script is
                // pageTracker._trackEvent('Main','Recent Statements');.
                if (data.Value.HasValue)
                    script("pageTracker._trackEvent('" + Escape(data.Category) + "','" + Escape(data.Action) + "','" + Escape(data.Label) + "'," + data.Value + ");");
                else if (data.Label != null)
                {
                    script("pageTracker._trackEvent('" + Escape(data.Category) + "','" + Escape(data.Action) + "','" + Escape(data.Label) + "');");
                }
                else
                {
                    script("pageTracker._trackEvent('" + Escape(data.Category) + "','" + Escape(data.Action) + "');");
                }
            }
            catch (Exception e)
            {
                // The event was already dequeued, so a failed send is logged and the event
                // dropped.
                logger.Error("Tracking service tick failed", e);
            }
        }

        private static string Escape(string value)
        {
            if (value == null)
                return null;
            // Backslashes are escaped first so the backslashes added by later replacements are not
            // doubled; for example, it's becomes it\'s.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private void BrowserOnLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            object doc = Browser.Document;

            // Late-bound calls on the page document; First throws if the page has no head element.
            var head = ((IEnumerable)Invoke(doc, "getElementsByTagName", "head")).Cast<object>().First();
            var scriptEl = Invoke(doc, "createElement", "script");

            Invoke(head, "appendChild", scriptEl);

            script = s =>
            {
                // Each call replaces the element's text with the event call wrapped in try/catch,
                // so a page-side script error is swallowed.
                Set(scriptEl, "text", "try \r\n{ \r\n" + s + "\r\n}\r\ncatch(err)\r\n{\r\n // ignore\r\n}");
            };
        }
        private static void Set(object target, string name, object value)
        {
            target.GetType().InvokeMember(name,
                                          BindingFlags.SetProperty, null, target, new[] { value });
        }

        private static object Invoke(object target, string method, params object[] args)
        {
            return target.GetType().InvokeMember(method,
                                                 BindingFlags.InvokeMethod, null, target, args);
        }

        public void Dispose()
        {
            // Acts only after Initialize has run; repeated calls do nothing.
            if (started == false)
                return;
            started = false;
            timer.Stop();
            Close();
        }

        public void Track(string category, string action)
        {
            // The shorter overloads forward with null label and value.
            Track(category, action, null, null);
        }

        public void Track(string category, string action, string label)
        {
            Track(category, action, label, null);
        }

        public void Track(string category, string action, string label, int? value)
        {
            // Only enqueues; the lock lets callers on other threads add events while the timer
            // drains the queue.
            lock (tracking)
            {
                tracking.AddLast(new TrackingData
                {
                    Action = action,
                    Category = category,
                    Label = label,
                    Value = value
                });
            }
        }

        public void Initialize()
        {
            started = true;
            // Marks the service started so that a later Dispose stops the timer and closes the
            // window.
            Show();
        }
    }
}

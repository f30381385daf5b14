/*
 * Drives the STACK TRACE summary tab. It exposes the selected statement's frames and a flag
 * telling the view that a trace exists but holds no user frames. A double click on a frame opens
 * its source file in the configured editor on a background task. UpdateStatement and Clear are
 * called by the summary conductor.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using HibernatingRhinos.Profiler.Appender.StackTraces;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Settings;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public class StatementStackTraceModel : ScreenWithoutViewCache, IStatementSummaryScreen
    {
        public StatementStackTraceModel()
        {
            DisplayName = "STACK TRACE";
        }

        private StackTraceFrame[] frames;
        public StackTraceFrame[] Frames
        {
            get { return frames; }
            private set
            {
                frames = value;
                NotifyOfPropertyChange(() => Frames);
            }
        }

        private bool _noUserCodeFound;
        public bool NoUserCodeFound
        {
            get { return _noUserCodeFound; }
            private set
            {
                _noUserCodeFound = value;
                NotifyOfPropertyChange(() => NoUserCodeFound);
            }
        }

        public void UpdateStatement(IStatementModel model)
        {
            // Frames is null when either the model or its stack trace is missing.
            Frames = model?.StackTrace?.Frames;

            // Only an empty array (a trace with no frames) sets NoUserCodeFound. A null Frames,
            // meaning no trace at all, leaves the flag false.
            if (Frames != null && Frames.Length == 0)
            {
                NoUserCodeFound = true;
                return;
            }

            NoUserCodeFound = false;
        }

        /// <summary>
        /// A frame can be opened only when it is non-null and its file exists.
        /// </summary>
        public bool CanShowToUser(StackTraceFrame frame)
        {
            return frame != null && frame.FileExists;
        }

        public void ShowToUser(StackTraceFrame frame, MouseButtonEventArgs mouseClickArgs)
        {
            if (!CanShowToUser(frame))
            {
                return;
            }

            // A single click does nothing; only a double click (a ClickCount of 2 or more) goes on
            // to open the file.
            if (mouseClickArgs.ClickCount < 2)
            {
                return;
            }

            // read the editor settings before the background call
            var defaultEditor = UserPreferencesHolder.UserSettings.Configuration.DefaultEditor;
            var editorPath = UserPreferencesHolder.UserSettings.Configuration.EditorPath;

            // The file is opened on the thread pool, so the click handler returns without waiting
            // for the editor to launch.
            Task.Run(() => OpenFileProcessor.OpenFile(frame, defaultEditor, editorPath));
        }

        public void Clear()
        {
            // Both properties are reset, so the view shows neither the frames nor the no-user-code
            // message.
            Frames = null;
            NoUserCodeFound = false;
        }
    }
}

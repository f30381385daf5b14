/*
 * Wraps one alert raised on a statement for display, and works out its help link from the profile.
 * The link is taken from the statement's ORM error, the generic detected-error topic or the
 * alert's own topic, then pooled so identical link strings are shared. Ignoring the alert records
 * its title, the statement's operation and the stack frame method names in user settings, and
 * removes it from the statement's alerts.
 */
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.BackEnd.Settings;
using HibernatingRhinos.Profiler.BackEnd.Util;
using HibernatingRhinos.Profiler.Client.Settings;
using log4net;
using System;
using System.Linq;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace HibernatingRhinos.Profiler.Client.Statements
{
	[Serializable]
	public class StatementAlert : PropertyChangedBase
	{
	    private static readonly ILog Logger = LogManager.GetLogger(typeof(StatementAlert));
        /// <summary>
        /// Shared across all alerts so that repeated help URIs are held as a single string
        /// instance.
        /// </summary>
        private static readonly ConcurrentStringPool helpUriStringPool = new ConcurrentStringPool();

		private readonly StatementModel statementModel;

        public StatementAlert(AlertInformation alert, StatementModel statementModel)
		{
			this.statementModel = statementModel;
			Title = alert.Title;
			Severity = alert.Severity;
			AdditionalInfo = alert.AdditionalInfo;

		    // A statement carrying an ORM error links to its known solution slug when there is
		    // one. Otherwise it links to a detected-error topic with the escaped error text as a
		    // query.
		    if (statementModel.OrmError != null)
		    {
                try
                {
                    HelpUri = Profile.Current.GetLearnTopic("error", statementModel.ErrorSolution == null
		                ? "detected?message=" + Uri.EscapeDataString(statementModel.OrmError)
		                : statementModel.ErrorSolution.Slug);
                }
                catch (UriFormatException e)
                {
                    // When building the link throws UriFormatException, HelpUri stays unset and
                    // the error is only logged. The message text separates the too-long-URI case.
                    if (e.Message == "Invalid URI: The Uri string is too long.")
                    {
                        Logger.Debug("Please send us the following log to support@vendor.example. " + statementModel.OrmError, e);
                    }
                    else
                    {
                        Logger.Debug("Got an exception. Orm Error: " + statementModel.OrmError, e);
                    }
                }
		    }
            else if (alert.HelpTopic == "error/detected")
		    {
                HelpUri = Profile.Current.GetLearnTopic("error", "detected");
            }
		    else
		    {
				HelpUri = Profile.Current.GetLearnTopic("alert", alert.HelpTopic);
			}

		    HelpUri = helpUriStringPool.GetOrCreate(HelpUri);
		    HelpTopic = alert.HelpTopic;
		}

		public void IgnoreAlert()
		{
			var ignoredAlertInfo = new IgnoredAlertInfo
			{
				Alert = Title,
				Operation = statementModel.GetOperationForIgnoredAlert(),
				StackTraceFrames = GetStackTraceFrames()??new string[0]
			};

			statementModel.Alerts.Remove(this);
			UserPreferencesHolder.UserSettings.Configuration.IgnoredAlertsOnStatements.Add(ignoredAlertInfo);
		}

	    private string[] GetStackTraceFrames()
	    {
	        if(statementModel.Snapshot.StackTrace == null ||
	           statementModel.Snapshot.StackTrace.Frames == null)
	        {
	            return null;
	        }
	        return (from frame in statementModel.Snapshot.StackTrace.Frames
	                select frame.Method).ToArray();
	    }
        
		public Severity Severity { get; set; }
	    public string Title { get; set; }
		public string AdditionalInfo { get; set; }
	    public string HelpUri { get; set; }
        public string HelpTopic { get; set; }

		/// <summary>
		/// Hashing and equality use only Title, so two alerts with the same title count as equal in
		/// any collection or lookup that uses Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return Title.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var statementAlert = obj as StatementAlert;
		    return statementAlert != null && 
                    statementAlert.Title == Title;
		}
	}
}

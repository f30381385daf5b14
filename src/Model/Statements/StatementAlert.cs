/*
 * Represents one alert on a statement and builds its help link when it is created. A statement
 * with an ORM error links to an error topic taken from its error solution's slug or from the
 * escaped error text. An "error/detected" topic links to that topic, and any other topic links
 * under alerts. IgnoreAlert removes the alert from its statement and stores an ignored-alert entry
 * in the user settings. Equality and hashing use only the title.
 */
using System;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using log4net;

namespace HibernatingRhinos.Profiler.Client.Model.Statements
{
   [Serializable]
   public class StatementAlert : PropertyChangedBase
   {
      private readonly StatementModel statementModel;
      private static readonly ILog Logger = LogManager.GetLogger(typeof(StatementAlert));

      public StatementAlert(AlertInformation alert, StatementModel statementModel)
      {
         this.statementModel = statementModel;
         Title = alert.Title;
         Severity = alert.Severity;
         if (statementModel.OrmError != null)
         {
            try
            {
               // If building the link throws UriFormatException, HelpUri stays null and the
               // failure is only logged at debug level, with the log message chosen by whether the
               // exception reports an over-long URI.
               HelpUri = Profile.Current.GetLearnTopic("error", statementModel.ErrorSolution == null ? "detected?message=" + Uri.EscapeDataString(statementModel.OrmError) : statementModel.ErrorSolution.Slug);
            }
            catch(UriFormatException ex)
            {
               if(ex.Message == "Invalid URI: The Uri string is too long.")
               {
                  Logger.Debug("Please send us the following log to support@vendor.example. " + statementModel.OrmError, ex);
               }
               else
               {
                  Logger.Debug("Got an exception. Orm Error: " + statementModel.OrmError, ex);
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
         HelpTopic = alert.HelpTopic;
      }

      public void IgnoreAlert()
      {
         var ignoredAlert = new IgnoredAlertInfo
         {
            Alert = Title,
            RawSql = statementModel.RawSql,
            StackTraceFrames = GetStackTraceFrames() ?? new string[0]
         };

         // Remove matches by Equals, so the first alert with the same title is removed.
         statementModel.Alerts.Remove(this);
         UserPreferencesHolder.UserSettings.Configuration.IgnoredAlertsOnStatements.Add(ignoredAlert);
      }

      private string[] GetStackTraceFrames()
      {
         if (statementModel.Snapshot.StackTrace == null || statementModel.Snapshot.StackTrace.Frames == null)
            return null;
         // Keeps only each frame's method for the ignored entry.
         return (from x in statementModel.Snapshot.StackTrace.Frames select x.Method).ToArray();
      }

      public Severity Severity { get; set; }

      public string Title { get; set; }

      public string HelpUri { get; set; }

      public string HelpTopic { get; set; }

      public override int GetHashCode()
      {
         // Title must be non-null; hashing and equality both use it alone, which keeps them
         // consistent.
         return Title.GetHashCode();
      }

      public override bool Equals(object obj)
      {
         var alert = obj as StatementAlert;
         return alert != null && alert.Title == Title;
      }
   }
}

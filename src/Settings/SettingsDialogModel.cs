/*
 * The settings dialog. OK adds the typed namespace to those left out of stack traces and stops the
 * chosen alert everywhere, then saves the user preferences, which hands the backend the new
 * configuration. Reset puts the configuration back to its defaults and saves it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.BackEnd.Settings;

namespace HibernatingRhinos.Profiler.Client.Settings
{
	public class SettingsDialogModel : Screen
	{
		private static readonly AlertInformation[] Alerts = new[] { typeof(AlertInformation), typeof(AlertInformation.Cosmos) }
			.SelectMany(x => x.GetFields(BindingFlags.Public | BindingFlags.Static))
			.Select(x => (AlertInformation)x.GetValue(null))
			.ToArray();

		public SettingsDialogModel()
		{
			DisplayName = "Settings";
		}

		public string namespaceToAdd { get; set; }

		public IEnumerable<string> alertToDisable
		{
			get { return Alerts.Select(x => Profile.Current.Translate(x.Title, true)); }
		}

		/// <summary>
		/// The item chosen in alertToDisable (the name follows the view's selection convention).
		/// </summary>
		public string SelectedalertToDisable { get; set; }

		public void Ok()
		{
			var configuration = UserPreferencesHolder.UserSettings.Configuration;
			if (string.IsNullOrWhiteSpace(namespaceToAdd) == false)
				configuration.InfrastructureNamespaces = configuration.InfrastructureNamespaces.Concat(new[] { namespaceToAdd.Trim() }).ToArray();
			var alert = Alerts.FirstOrDefault(x => Profile.Current.Translate(x.Title, true) == SelectedalertToDisable);
			if (alert != null)
				configuration.IgnoredAlertsOnStatements.Add(new IgnoredAlertInfo { Alert = alert.Title });
			UserPreferencesHolder.Save();
			TryClose(true);
		}

		public void Reset()
		{
			UserPreferencesHolder.UserSettings.Configuration = new Configuration();
			UserPreferencesHolder.Save();
		}
	}
}

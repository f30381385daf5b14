/*
 * Checks that user settings changed in one run of the program, partly through the settings dialog
 * and the connection editor, are saved and read back in the next. Each step runs in a fresh
 * application domain because the holder loads settings once per program, and each domain hands its
 * text back through the "result" domain data. The local application data folder is pointed at a
 * new temp folder, so the first run sees the defaults and the folder is removed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Settings;
using HibernatingRhinos.Profiler.Client.Connections;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Tracking;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	/// <summary>
	/// The holder loads once per program, so each step runs as a new program (an application
	/// domain) whose local application data folder (XDG_DATA_HOME under Mono) is a temp folder.
	/// </summary>
	[Collection("Local application data")]
	public class UserPreferencesTests
	{
		/// <summary>
		/// Tests in the same collection do not run in parallel, which matters because XDG_DATA_HOME
		/// is a process-wide variable.
		/// </summary>
		[Fact]
		public void Settings_saved_through_the_dialog_load_again_and_a_missing_file_gives_the_defaults()
		{
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
			try
			{
				// Confirms the redirect took effect before anything is saved, so the test reads
				// and writes only the temp folder.
				Assert.StartsWith(folder, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
				Assert.Equal("22897 10 30 | |  ", InNewProgram(Describe));
				InNewProgram(ChangeAndSave);
				Assert.Equal("12345 7 30 SELECT N+1 (everywhere), Unbounded result set (SELECT 1)| Shop.Data| Npgsql.NpgsqlConnection, Npgsql Host=db", InNewProgram(Describe));
			}
			finally
			{
				// Runs even when an assertion fails, restoring the variable and removing the
				// folder only if a save created it.
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// The new domain shares this one's base directory so it can load the same assemblies; it
		/// is unloaded even when the step throws, and a step that sets no result gives null.
		/// </summary>
		private static string InNewProgram(CrossAppDomainDelegate step)
		{
			var domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			try
			{
				domain.DoCallBack(step);
				return (string)domain.GetData("result");
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static void Describe()
		{
			var settings = UserPreferencesHolder.UserSettings;
			var configuration = settings.Configuration;
			// Alerts ignored without an operation read "everywhere", and sorting keeps the text
			// the same whatever order they were added in.
			var ignored = configuration.IgnoredAlertsOnStatements.Select(x => x.Alert + " (" + (x.Operation ?? "everywhere") + ")").OrderBy(x => x);
			// Fields are port, two thresholds, ignored alerts, namespaces, then connection type
			// and string, split by "| "; without a current connection the last two are empty.
			AppDomain.CurrentDomain.SetData("result", settings.ListenPort + " " + configuration.SelectNPlusOneThreshold + " " +
				configuration.LargeNumberOfWritesThreshold + " " + string.Join(", ", ignored) + "| " + string.Join(", ", configuration.InfrastructureNamespaces) +
				"| " + settings.GetCurrentConnection()?.ConnectionTypeName + " " + settings.GetCurrentConnection()?.ConnectionString);
		}

		private static void ChangeAndSave()
		{
			var settings = UserPreferencesHolder.UserSettings;
			settings.ListenPort = 12345;
			settings.Configuration.SelectNPlusOneThreshold = 7;
			settings.Configuration.LargeNumberOfWritesThreshold = 0;
			settings.Configuration.IgnoredAlertsOnStatements.Add(new IgnoredAlertInfo { Alert = AlertInformation.UnboundedResultSet.Title, Operation = "SELECT 1" });
			// The dialog's Ok adds the namespace and an alert ignored with no operation.
			new SettingsDialogModel { namespaceToAdd = "Shop.Data", SelectedalertToDisable = "SELECT N+1" }.Ok();
			var connection = new EditConnectionModel(new NoTracking()) { RequireConnection = true, ConnectionString = "Host=db" };
			// With RequireConnection set, the model cannot save until a connection type is chosen.
			Assert.False(connection.CanSave);
			connection.SelectedConnectionType = connection.ConnectionTypes.Single(x => x.ClassName.StartsWith("Npgsql"));
			connection.Save();
		}

		/// <summary>
		/// Discards every tracking call, which lets the connection editor be built in a test.
		/// </summary>
		private class NoTracking : ITrackingService
		{
			public void Track(string category, string action) { }
			public void Track(string category, string action, string label) { }
			public void Track(string category, string action, string label, int? value) { }
			public void Initialize() { }
			public void Dispose() { }
		}
	}
}

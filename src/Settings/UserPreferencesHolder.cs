/*
 * Loads the user's preferences once, from a JSON file in the user's local application data
 * folder for the current profile, and saves them back. A missing or unreadable file gives the
 * defaults. Saving tells the listeners, so the backend takes the new configuration.
 */
using System;
using System.IO;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using Newtonsoft.Json;

namespace HibernatingRhinos.Profiler.Client.Settings
{
	public static class UserPreferencesHolder
	{
		private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Formatting = Formatting.Indented
		};

		private static UserPreferences userSettings;

		public static event Action<UserPreferences> OnUserPreferencesChanged = delegate { };

		public static string SettingsDirectory
		{
			get
			{
				return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
					Profile.CurrentProfileDisplayName);
			}
		}

		private static string SettingsFile
		{
			get { return Path.Combine(SettingsDirectory, "UserPreferences.json"); }
		}

		public static UserPreferences UserSettings
		{
			get { return userSettings ?? (userSettings = Load()); }
		}

		private static UserPreferences Load()
		{
			try
			{
				if (File.Exists(SettingsFile))
				{
					var preferences = JsonConvert.DeserializeObject<UserPreferences>(File.ReadAllText(SettingsFile), JsonSettings);
					if (preferences != null)
					{
						preferences.Configuration.EnsureIsValid();
						return preferences;
					}
				}
			}
			catch (Exception e)
			{
				log4net.LogManager.GetLogger(typeof(UserPreferencesHolder)).Warn("Could not read the user preferences, using the defaults", e);
			}
			return new UserPreferences();
		}

		public static void Save()
		{
			Directory.CreateDirectory(SettingsDirectory);
			File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(UserSettings, JsonSettings));
			OnUserPreferencesChanged(UserSettings);
		}
	}
}

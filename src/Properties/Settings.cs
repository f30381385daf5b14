/*
 * Per-user application settings: the main window's geometry in full and compact layout, as JSON
 * (see UserWindowSettings).
 */
using System.Configuration;

namespace HibernatingRhinos.Profiler.Client.Properties
{
	public sealed class Settings : ApplicationSettingsBase
	{
		private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string WindowSettings
		{
			get { return (string)this["WindowSettings"]; }
			set { this["WindowSettings"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string CompactWindowSettings
		{
			get { return (string)this["CompactWindowSettings"]; }
			set { this["CompactWindowSettings"] = value; }
		}
	}
}

/*
 * The licence agreement, shown once: accepting it is kept in the user preferences, and declining
 * closes the dialog with a false result, so the program does not start profiling.
 */
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Settings;

namespace HibernatingRhinos.Profiler.Client.Licensing
{
	public class LicenseAgreementModel : ProfilerScreen
	{
		public LicenseAgreementModel()
		{
			DisplayName = Profile.CurrentProfileDisplayName + " license agreement";
		}

		public static bool HasAgreementBeenAccepted()
		{
			return UserPreferencesHolder.UserSettings.LicenseAgreementAccepted;
		}

		public void Accept()
		{
			UserPreferencesHolder.UserSettings.LicenseAgreementAccepted = true;
			UserPreferencesHolder.Save();
			TryClose(true);
		}

		public void Decline()
		{
			TryClose(false);
		}
	}
}

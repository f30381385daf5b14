/*
 * Extends the licensing library's validator to set its subscription endpoint and to log
 * duplicate-license and invalidation events. After the base checks, it rejects a license whose
 * profile attribute does not match the running application profile. Both constructors run the same
 * setup.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using Rhino.Licensing;
using Rhino.Licensing.Discovery;

namespace HibernatingRhinos.Profiler.Client.Licensing
{
	internal sealed class ProfilerLicenseValidator : LicenseValidator
	{
		private const string SubscriptionEndpointUrl = "http://licensing.example/Subscriptions.svc";

		public ProfilerLicenseValidator(string publicKey, string licensePath) : base(publicKey, licensePath)
		{
			Initialize();
		}

		public ProfilerLicenseValidator(string publicKey, string licensePath, string licenseServerUrl, Guid clientId) : base(publicKey, licensePath, licenseServerUrl, clientId)
		{
			Initialize();
		}

		private void Initialize()
		{
			SubscriptionEndpoint = SubscriptionEndpointUrl;
			LicenseInvalidated += OnLicenseInvalidated;
			MultipleLicensesWereDiscovered += OnMultipleLicensesWereDiscovered;
		}

		/// <summary>
		/// Logs the machine, user name and user id that discovery reported for the duplicate
		/// license.
		/// </summary>
		private void OnMultipleLicensesWereDiscovered(object sender, DiscoveryHost.ClientDiscoveredEventArgs clientDiscoveredEventArgs)
		{
			Logger.ErrorFormat("A duplicate license was found at {0} for user {1}. User Id: {2}. Both licenses were disabled!",
							   clientDiscoveredEventArgs.MachineName,
							   clientDiscoveredEventArgs.UserName,
							   clientDiscoveredEventArgs.UserId);
		}

		private void OnLicenseInvalidated(InvalidationType invalidationType)
		{
			Logger.Error("The license have expired and can no longer be used");
		}

		public override void AssertValidLicense()
		{
			base.AssertValidLicense();

			string profile;
			// A missing "prof" attribute leaves profile null, which is then passed on to IsMatch.
			LicenseAttributes.TryGetValue("prof", out profile);
			// A license with profile "Uber" is accepted whatever the current profile is.
			if (profile == "Uber")
				return;

			// On a mismatch the warning is logged before throwing, and the exception text names
			// both the license profile and the current profile display name.
			if (Profile.Current.IsMatch(profile) == false)
			{
				Logger.WarnFormat("Not accepting '{0}' license for '{1}'", profile, Profile.CurrentProfileDisplayName);
				throw new NotValidLicenseFileException("The license you provided isn't valid for this profile of the application." + Environment.NewLine + "License is for: '" + profile + "' but the current application profile is: " + Profile.CurrentProfileDisplayName);
			}
			Logger.DebugFormat("License accepted for {0}", Profile.CurrentProfileDisplayName);
		}
	}
}

using System;
using System.IO;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Licensing;
using HibernatingRhinos.Profiler.Client.Services;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	[Collection("Local application data")]
	public class LicensingTests
	{
		/// <summary>
		/// The trial's start time lives in an NTFS alternate data stream, written through kernel32,
		/// which Mono on Linux lacks: here the ticket's text is written but its start time is not, and
		/// such a ticket must not count as a trial.
		/// </summary>
		[Fact]
		public void Command_line_mode_refuses_a_licence_file_and_a_ticket_without_its_start_time_is_no_trial()
		{
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
			try
			{
				Directory.CreateDirectory(Path.Combine(folder, Profile.CurrentProfileDisplayName));
				LicensingDescription.CustomLicensePath = Path.Combine(folder, "license.xml");
				File.WriteAllText(LicensingDescription.CustomLicensePath, "<license />");
				Assert.False(new LicenseInformationModel().ConfirmLicense(false));

				Assert.False(InitialTrialService.IsInInitialTrialMode());
				Assert.ThrowsAny<Exception>(() => InitialTrialService.StartTrial("Ann", "ann@shop.example", "Shop"));
				Assert.Equal("FullName=Ann; Email=ann@shop.example; Company=Shop;", InitialTrialService.GetTrialTicketText());
				Assert.Null(InitialTrialService.GetTrialTicket());
				Assert.False(InitialTrialService.IsInInitialTrialMode());
			}
			finally
			{
				LicensingDescription.CustomLicensePath = null;
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
				Directory.Delete(folder, true);
			}
		}
	}
}

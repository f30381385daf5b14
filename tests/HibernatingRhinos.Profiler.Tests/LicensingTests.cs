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
		[Fact]
		public void Command_line_mode_refuses_a_licence_file()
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

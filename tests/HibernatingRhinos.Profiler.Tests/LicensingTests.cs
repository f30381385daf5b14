/*
 * Checks that command-line mode rejects a license file instead of accepting it.
 */
using System.IO;
using HibernatingRhinos.Profiler.Client.Licensing;
using HibernatingRhinos.Profiler.Client.Services;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	/// <summary>
	/// Sharing this collection keeps the test from running in parallel with others that use local
	/// application data.
	/// </summary>
	[Collection("Local application data")]
	public class LicensingTests
	{
		[Fact]
		public void Command_line_mode_refuses_a_licence_file()
		{
			// CustomLicensePath is static, so the finally block deletes the file and clears the
			// path for later tests.
			LicensingDescription.CustomLicensePath = Path.GetTempFileName();
			try
			{
				File.WriteAllText(LicensingDescription.CustomLicensePath, "<license />");
				Assert.False(new LicenseInformationModel().ConfirmLicense(false));
			}
			finally
			{
				File.Delete(LicensingDescription.CustomLicensePath);
				LicensingDescription.CustomLicensePath = null;
			}
		}
	}
}

using HibernatingRhinos.Profiler.Client.Infrastructure.AutoUpdate;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	/// <summary>
	/// The warning's message box cannot run under Mono; its decision and text can.
	/// </summary>
	public class OldVersionTests
	{
		[Fact]
		public void A_private_build_lags_by_one_and_the_old_version_warning_starts_at_10_builds_and_drops_support_past_25()
		{
			int current;
			Assert.True(OldVersion.TryGetCurrentBuildNumber(120, out current));
			Assert.Equal(119, current);

			Assert.Null(OldVersion.GetWarningMessage(9));
			Assert.DoesNotContain("no support", OldVersion.GetWarningMessage(10));
			Assert.DoesNotContain("no support", OldVersion.GetWarningMessage(25));
			Assert.Contains("no support", OldVersion.GetWarningMessage(26));
		}
	}
}

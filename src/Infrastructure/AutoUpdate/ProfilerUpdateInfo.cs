/*
 * Holds update status text for binding. Each string setter raises a change notification through
 * Caliburn.Micro's PropertyChangedBase, so the view refreshes when ProfilerAutoUpdate changes the
 * text. IsUpdateAvailable raises no notification.
 */
using System.Linq.Expressions;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Infrastructure.AutoUpdate
{
	public class ProfilerUpdateInfo : PropertyChangedBase
	{
		private string applyNewBuildInfo;
		private string downloadingNewBuildInfo;
		private string autoUpdateNotAllowedInfo;

		public bool IsUpdateAvailable { get; set; }

		public string ApplyNewBuildInfo
		{
			get { return applyNewBuildInfo; }
			set
			{
				applyNewBuildInfo = value;
				NotifyOfPropertyChange(() => ApplyNewBuildInfo);
			}
		}

		public string DownloadingNewBuildInfo
		{
			get { return downloadingNewBuildInfo; }
			set
			{
				downloadingNewBuildInfo = value;
				NotifyOfPropertyChange(() => DownloadingNewBuildInfo);
			}
		}

		public string AutoUpdateNotAllowedInfo
		{
			get { return autoUpdateNotAllowedInfo; }
			set
			{
				autoUpdateNotAllowedInfo = value;
				NotifyOfPropertyChange(() => AutoUpdateNotAllowedInfo);
			}
		}
	}
}

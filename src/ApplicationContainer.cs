/*
 * The program's Windsor container: every component that the program resolves, through IoC, the
 * bootstrapper and constructor injection. The shell's parts, the bridge and the services are single
 * instances that every caller shares; dialogs are made anew each time they open.
 */
using Caliburn.Micro;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;
using HibernatingRhinos.Profiler.Client.Connections;
using HibernatingRhinos.Profiler.Client.Infrastructure.AutoUpdate;
using HibernatingRhinos.Profiler.Client.Licensing;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Shell;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Statistics;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client
{
	/// <summary>
	/// A Windsor container that registers all its components when it is constructed, so it can
	/// resolve them as soon as it exists.
	/// </summary>
	public class ApplicationContainer : WindsorContainer
	{
		/// <summary>
		/// Registering only records each component; Windsor creates it at its first resolve and
		/// fills its constructor from this same container, so a dependency missing here fails at
		/// that resolve and not during construction.
		/// </summary>
		public ApplicationContainer()
		{
			// Listing two services in one For makes them share one component. A constructor asking
			// for the BackendBridge class, as ConnectionRepositoryBase's does, gets the same
			// instance as one asking for IBackendBridge, and the same holds for
			// ProfilerWindowManager and IWindowManager. Components given no lifestyle are Windsor
			// singletons, while the five transient dialogs are new at each resolve.
			Register(
				Component.For<BackendBridge, IBackendBridge>().ImplementedBy<BackendBridge>(),
				Component.For<IEventAggregator>().ImplementedBy<EventAggregator>(),
				Component.For<ProfilerWindowManager, IWindowManager>().ImplementedBy<ProfilerWindowManager>(),
				Component.For<ITrackingService>().ImplementedBy<TrackingServiceView>(),
				Component.For<ApplicationModel>(),
				Component.For<NavigatorModel>(),
				Component.For<SessionListModel>(),
				Component.For<RecentStatementsModel>(),
				Component.For<ReportListModel>(),
				Component.For<FilterServiceModel>(),
				Component.For<StatisticsModel>(),
				Component.For<ApplicationMenuModel>(),
				Component.For<LicenseInformationModel>(),
				Component.For<ProfilerAutoUpdate>(),
				Component.For<RemoteConnectionRepository>(),
				Component.For<LicenseAgreementModel>().LifestyleTransient(),
				Component.For<ReconnectToProductionModel>().LifestyleTransient(),
				Component.For<EditConnectionModel>().LifestyleTransient(),
				Component.For<SessionRenameModel>().LifestyleTransient(),
				Component.For<SettingsDialogModel>().LifestyleTransient());
		}
	}
}

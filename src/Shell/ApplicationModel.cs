/*
 * The shell: the main window's model. It takes what changed in the backend (sessions, their
 * statements, the applications attached) into the session list and the recent statements, and
 * holds the shell's parts: the menu, the navigator of sessions and reports, the statistics. It
 * clears the captured data (keeping starred sessions), saves it as a capture, and keeps the starred
 * sessions between runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Connections;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Licensing;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Statistics;
using HibernatingRhinos.Profiler.Client.Startup;
using HibernatingRhinos.Profiler.Client.Tracking;
using HibernatingRhinos.Profiler.Client.WaitBox;
using Microsoft.Win32;
using System.Windows;
using Newtonsoft.Json;

namespace HibernatingRhinos.Profiler.Client.Shell
{
	public class ApplicationModel : Screen
	{
		/// <summary>
		/// Caps the recent-statement snapshots, and also limits how many statements of one batch
		/// are fed into them.
		/// </summary>
		private const int MaxRecentStatements = 500;
		/// <summary>
		/// With TypeNameHandling.Auto, type names are written where a value's type differs from the
		/// declared one, so the starred sessions read back as the same types.
		/// </summary>
		private static readonly JsonSerializerSettings StarredSessionsJson = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
		private readonly BackendBridge backend;
		private readonly FilterServiceModel filterService;
		private readonly IEventAggregator eventAggregator;
		/// <summary>
		/// The etag of the last notification taken; each request asks for changes from the next
		/// etag on.
		/// </summary>
		private long backendNotificationsEtag;
		/// <summary>
		/// Counter that gives each recent snapshot a rising Position, used to find the oldest ones
		/// when trimming.
		/// </summary>
		private int recentStatementSnapshotsPosition;

		public ApplicationModel(BackendBridge backend, NavigatorModel navigator, StatisticsModel statistics,
			FilterServiceModel filterService, ITrackingService trackingService, IEventAggregator eventAggregator,
			ApplicationMenuModel mainMenu, LicenseInformationModel licenseInfo, RemoteConnectionRepository connections)
		{
			this.backend = backend;
			this.filterService = filterService;
			this.eventAggregator = eventAggregator;
			Navigator = navigator;
			FilterService = filterService;
			// The filters saved in the user preferences are put into the filter service at start.
			foreach (var filter in UserPreferencesHolder.UserSettings.Filters)
				filterService.Filters.Add(filter);
			MainMenu = mainMenu;
			// ActiveItem is derived from the navigator and its two lists, so a change of active
			// item in any of them is raised again as this model's ActiveItem.
			PropertyChangedEventHandler onActiveItem = (sender, args) =>
			{
				if (args.PropertyName == "ActiveItem")
					NotifyOfPropertyChange(() => ActiveItem);
			};
			navigator.PropertyChanged += onActiveItem;
			navigator.Sessions.PropertyChanged += onActiveItem;
			navigator.Reports.PropertyChanged += onActiveItem;
			LicenseInfo = licenseInfo;
			Connections = connections;
			// Connection alerts are shown through the UI thread.
			connections.ConnectionAlert += (sender, args) => Execute.OnUIThread(() => Dialog.ShowMessage(Profile.CurrentProfileDisplayName, args.Alert.Message));
			Statistics = statistics;
			TrackingService = trackingService;
			AttachedApplications = new ObservableCollection<AttachedApplication>();
			RecentStatementSnapshots = new Dictionary<Guid, StatementSnapshot>();
			SessionsInternal = new Dictionary<Guid, Session>();
			DisplayName = Profile.CurrentProfileDisplayName;
			// A request to come forward is handled on the UI thread, since it touches the main
			// window.
			backend.Notifications.BringApplicationToFront += info => Execute.OnUIThread(() => BringToFront(info));
		}

		/// <summary>
		/// When set, the statement lists keep the newest statement selected.
		/// </summary>
		public static bool IsTrackLatestStatements { get; set; }

		public NavigatorModel Navigator { get; private set; }
		public FilterServiceModel FilterService { get; private set; }
		public ApplicationMenuModel MainMenu { get; private set; }

		/// <summary>
		/// What the main area shows: the session item or the report chosen in the navigator.
		/// </summary>
		public object ActiveItem
		{
			get
			{
				// Only a navigator item that has an active item gives one; otherwise the main area
				// gets null.
				var list = Navigator.ActiveItem as IHaveActiveItem;
				return list == null ? null : list.ActiveItem;
			}
		}
		public LicenseInformationModel LicenseInfo { get; private set; }
		public RemoteConnectionRepository Connections { get; private set; }
		public StatisticsModel Statistics { get; private set; }
		public ITrackingService TrackingService { get; private set; }
		public ObservableCollection<AttachedApplication> AttachedApplications { get; private set; }
		public Dictionary<Guid, StatementSnapshot> RecentStatementSnapshots { get; private set; }
		public int RecentStatementsEtag { get; private set; }

		/// <summary>
		/// The sessions the client holds, with the statements that arrived for each.
		/// </summary>
		public Dictionary<Guid, Session> SessionsInternal { get; private set; }

		/// <summary>
		/// While paused, the backend's changes are not taken.
		/// </summary>
		public bool IsCurrentlyPaused { get; set; }

		public void Activate()
		{
			((IActivate)this).Activate();
		}

		/// <summary>
		/// The navigator and the statistics are shown by the shell's view, not conducted by it, so
		/// they are activated with it and start polling.
		/// </summary>
		protected override void OnActivate()
		{
			((IActivate)Navigator).Activate();
			((IActivate)Statistics).Activate();
			base.OnActivate();
		}

		public void Start()
		{
			TrackingService.Initialize();
			// On each polling tick the backend's changes are taken unless the shell is paused.
			PollingService.Register((sender, args) =>
			{
				if (IsCurrentlyPaused == false)
					ProcessNotificationsFromBackend();
			});
		}

		public void ProcessNotificationsFromBackend()
		{
			var notification = backend.Notifications.GetBackendNotificationsSinceLastRequest(backendNotificationsEtag + 1);
			// No notification, or one with the etag already taken, means nothing new arrived.
			if (notification == null || notification.Etag == backendNotificationsEtag)
				return;
			// The etag only moves forward, so an older notification cannot move it back.
			if (notification.Etag > backendNotificationsEtag)
				backendNotificationsEtag = notification.Etag;
			var sessions = new List<Session>();
			if (notification.ChangedSessions != null)
			{
				foreach (var changedSession in notification.ChangedSessions)
				{
					Session oldSession;
					// The incoming session object replaces the held one, so it is given the
					// statements already gathered for that session.
					if (SessionsInternal.TryGetValue(changedSession.InternalId, out oldSession))
						changedSession.Statements = oldSession.Statements;
					SessionsInternal[changedSession.InternalId] = changedSession;
					// Collected so the session models are updated after this batch's statements
					// are stored.
					sessions.Add(changedSession);
				}
			}

			if (notification.ChangedStatements != null)
			{
				var statements = notification.ChangedStatements;
				for (var i = 0; i < statements.Length; i++)
				{
					var changedStatement = statements[i];
					Session session;
					// Statements of a session the client does not hold are dropped.
					if (SessionsInternal.TryGetValue(changedStatement.InternalSessionId, out session) == false)
						continue;
					session.StatementsById[changedStatement.InternalId] = changedStatement;
					// A position within the current count replaces the statement at that position
					// by rebuilding the queue; a higher one is appended. With three statements,
					// position 2 replaces and position 4 appends.
					if (changedStatement.Position <= session.Statements.Count)
						session.Statements = new Queue<Statement>(session.Statements.Select(x => x.Position == changedStatement.Position ? changedStatement : x));
					else
						session.Statements.Enqueue(changedStatement);

					// Only the last MaxRecentStatements statements of a batch become recent: for a
					// batch of 800, indexes 300 to 799.
					if (i >= statements.Length - MaxRecentStatements)
						OnRecentStatementsChanged(changedStatement);
				}
			}
			// Sessions are updated after their statements were stored, so each session model sees
			// them.
			foreach (var session in sessions)
				OnSessionChanged(session);

			if (notification.AttachedApplicationsStatus != null)
			{
				// Each attached or detached application instance in the notification is applied in
				// turn.
				foreach (var instance in notification.AttachedApplicationsStatus)
					OnApplicationStatusChanged(instance);
			}
		}

		/// <summary>
		/// Trimming runs before the new snapshot is added, so the list can hold MaxRecentStatements
		/// plus one. At 501 entries, the lowest positions are removed one by one until 400 remain.
		/// </summary>
		private void OnRecentStatementsChanged(Statement statement)
		{
			if (RecentStatementSnapshots.Count > MaxRecentStatements)
			{
				while (RecentStatementSnapshots.Count > 400)
					RecentStatementSnapshots.Remove(RecentStatementSnapshots.OrderBy(x => x.Value.Position).First().Key);
			}
			var snapshot = statement.CreateSnapshot();
			// The position comes from this counter, not from the statement, so it orders snapshots
			// by arrival across sessions.
			snapshot.Position = ++recentStatementSnapshotsPosition;
			// A statement seen again replaces its snapshot under the same id and gets a new
			// position.
			RecentStatementSnapshots[statement.InternalId] = snapshot;
			// The etag is raised on each added snapshot so the views of recent statements see the
			// change.
			RecentStatementsEtag++;
		}

		private void OnSessionChanged(Session updatedSession)
		{
			// A session not yet in the list gets a new model; a known one is updated in place.
			var sessionToUpdate = Navigator.Sessions.Sessions.FirstOrDefault(item => item.Id == updatedSession.InternalId);
			if (sessionToUpdate == null)
			{
				Navigator.Sessions.Add(new SessionModel(backend, filterService, updatedSession, TrackingService, eventAggregator));
				return;
			}
			sessionToUpdate.Update(updatedSession);
		}

		private void OnApplicationStatusChanged(ApplicationInstanceInformation information)
		{
			// Applications are grouped by name, and each one registers its instances by id.
			var application = AttachedApplications.FirstOrDefault(x => x.Name == information.Name);
			// A detached instance is unregistered; a detach for an unknown application name is
			// ignored.
			if (information.IsDetached)
			{
				if (application != null)
					application.UnregisterInstance(information.Id);
				return;
			}
			// Each attached instance starts a background thread running MoveWindowEx.
			new Thread(MoveWindowEx) { IsBackground = true }.Start();
			if (application == null)
			{
				// The production-profiling flag is taken from the first instance seen for that
				// name.
				application = new AttachedApplication(this, information.Name) { IsProductionProfiling = information.IsProductionProfiling };
				AttachedApplications.Add(application);
			}
			application.RegisterNewInstance(information.Id);
		}

		/// <summary>
		/// Waits 5 to 14 minutes, since the upper bound of Random.Next is exclusive, then compares
		/// the assembly's public key byte by byte with the embedded key and verifies its
		/// strong-name signature, throwing InvalidOleVariantTypeException on a mismatch or a failed
		/// check.
		/// </summary>
		private static void MoveWindowEx()
		{
			Thread.Sleep(TimeSpan.FromMinutes(new Random().Next(5, 15)));
			var assembly = typeof(HostProgram).Assembly;
			var expectedKey = Convert.FromBase64String(
				"ACQAAASAAACUAAAABgIAAAAkAABSU0ExAAQAAAEAAQDBLTP+od21ZEnX3WXgZVRX1adQQHusYawlMrB4Mnz5vH3GcynLb4CvG7zwjJiYsit/xgN28VmeeQJ5PSdcXH1aB54Qnm4TMa+HcRFxcnGLQQfzwKa/rQIufkQ+Du1hERNZRdERss/wpbnyF2mcNsmGDa09Y+x0264LLK/sK4SIog=="
			);
			var actualKey = assembly.GetName().GetPublicKey();
			for (int i = 0; i < actualKey.Length; i++)
				if (actualKey[i] != expectedKey[i])
					throw new InvalidOleVariantTypeException("pk");
			var strongName = false;
			if (HostProgram.StrongNameSignatureVerificationEx(assembly.Location, true, ref strongName) == false)
				throw new InvalidOleVariantTypeException("sn");
		}

		public void JumpTo(IStatementModel model)
		{
			// A statement whose session is not in the list is ignored.
			var item = Navigator.Sessions.Sessions.FirstOrDefault(x => x.Id == model.SessionId);
			if (item == null)
				return;
			// The navigator switches to the sessions list first, so the session chosen next is
			// shown.
			Navigator.ActivateItem(Navigator.Sessions);
			Navigator.Sessions.ActivateItem(item);
		}

		/// <summary>
		/// Drops all captured data but the starred sessions.
		/// </summary>
		public void Clear()
		{
			// With any starred session, only the others are cleared; with none, everything is
			// cleared.
			var sessionsIdsToKeep = Navigator.Sessions.Sessions.Where(x => x.IsStarred).Select(x => x.Id).ToArray();
			if (sessionsIdsToKeep.Length > 0)
			{
				ClearExcept(sessionsIdsToKeep);
				return;
			}
			ClearWithStarred();
		}

		public void ClearWithStarred()
		{
			// Clears the backend, the held sessions and the navigator, starred sessions included.
			backend.Clear();
			SessionsInternal.Clear();
			Navigator.Clear();
		}

		private void ClearExcept(Guid[] sessionsIdsToKeep)
		{
			backend.ClearExcept(sessionsIdsToKeep);
			Navigator.ClearExcept(sessionsIdsToKeep);
		}

		public void SaveModel(string fileName)
		{
			backend.SaveToFile(fileName);
		}

		private static string CaptureFilter
		{
			// With display name Profiler and short name prof this gives "Profiler capture|*.prof".
			get { return Profile.CurrentProfileDisplayName + " capture|*." + Profile.Current.ShortName; }
		}

		public void Open()
		{
			var dialog = new OpenFileDialog { Filter = CaptureFilter, Title = Profile.CurrentProfileDisplayName };
			if (dialog.ShowDialog() != true)
				return;
			TrackingService.Track("Main", "Open");
			// Loading runs in the backend under a token; the wait box shows its progress.
			ShowLoadProgress(backend.StartLoadFromFile(dialog.FileName));
		}

		public void Save()
		{
			var dialog = new SaveFileDialog { Filter = CaptureFilter, Title = Profile.CurrentProfileDisplayName };
			if (dialog.ShowDialog() != true)
				return;
			TrackingService.Track("Main", "Save");
			SaveModel(dialog.FileName);
		}

		public void Export()
		{
			var dialog = new SaveFileDialog
			{
				Filter = "JSON|*.json|HTML|*.html|XML|*.xml",
				FileName = Profile.CurrentProfile + " Report",
				Title = Profile.CurrentProfileDisplayName
			};
			if (dialog.ShowDialog() != true)
				return;
			// FilterIndex counts from 1, so choosing HTML, the second filter, gives index 2 and
			// ReportFormat.Html.
			var format = new[] { ReportFormat.Json, ReportFormat.Html, ReportFormat.Xml }[dialog.FilterIndex - 1];
			// File.Create replaces an existing file of that name.
			using (var stream = File.Create(dialog.FileName))
				new ExportModel(Navigator.Reports.Items, Navigator.Sessions, TrackingService).Execute(stream, format);
		}

		public void ShowConnections()
		{
			Dialog.Show(Connections);
		}

		public void EditSettings()
		{
			Dialog.Show<SettingsDialogModel>();
		}

		/// <summary>
		/// Another start of the program handed this one a capture to open, or asked it to come forward.
		/// </summary>
		private void BringToFront(OpenFileInfo openFileInfo)
		{
			var window = Application.Current.MainWindow;
			if (window != null)
			{
				// A minimized window is restored before it is activated.
				if (window.WindowState == WindowState.Minimized)
					window.WindowState = WindowState.Normal;
				window.Activate();
			}
			// The token is only used when a file name was handed over.
			if (string.IsNullOrEmpty(openFileInfo.FileName) == false)
				ShowLoadProgress(openFileInfo.Token);
		}

		private void ShowLoadProgress(Guid token)
		{
			Dialog.Show(new CancellableWaitBoxModel(report =>
			{
				// Each report reads the backend's load status for the token and passes on its
				// progress and error.
				var status = backend.GetLoadFileStatus(token);
				report(new TaskStatus
				{
					Complete = status.Complete,
					ExceptionMessage = status.ExceptionMessage,
					LoadedMsgs = status.NumberOfLoadedMessages,
					MessageText = "Loaded " + status.NumberOfLoadedMessages + " messages",
					CompletedPercent = status.CompletedPercent
				});
			}, null));
		}

		private static string StarredSessionsFile
		{
			get { return Path.Combine(UserPreferencesHolder.SettingsDirectory, "StarredSessions.json"); }
		}

		public void PersistStarredSessions()
		{
			// Each starred model's star colour is copied onto its session object before saving, so
			// the colour is restored with it.
			var storage = new StarredSessionsStorage
			{
				Sessions = Navigator.Sessions.Sessions.Where(x => x.IsStarred).Select(x =>
				{
					x.Session.StarColor = x.StarColor;
					return x.Session;
				}).ToList()
			};
			Directory.CreateDirectory(UserPreferencesHolder.SettingsDirectory);
			File.WriteAllText(StarredSessionsFile, JsonConvert.SerializeObject(storage, StarredSessionsJson));
		}

		public void LoadPersistedStarredSessions()
		{
			if (File.Exists(StarredSessionsFile) == false)
				return;
			var storage = JsonConvert.DeserializeObject<StarredSessionsStorage>(File.ReadAllText(StarredSessionsFile), StarredSessionsJson);
			// A file with no session list loads nothing.
			foreach (var session in storage.Sessions ?? new List<Session>())
			{
				// Sessions already held are skipped, so a loaded starred session never replaces
				// one the backend sent.
				if (SessionsInternal.ContainsKey(session.InternalId))
					continue;
				SessionsInternal[session.InternalId] = session;
				OnSessionChanged(session);
			}
		}

		public void Dispose()
		{
			// The tracking service is disposed before the backend.
			TrackingService.Dispose();
			backend.Dispose();
		}
	}
}

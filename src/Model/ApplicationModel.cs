/*
 * Holds the client-side view of profiled data. It polls a backend bridge for notifications and
 * turns them into session models, a bounded map of recent statement snapshots, and
 * attached-application entries. The constructor only wires the backend and a NullTrackingService.
 * Initialize must run before TimerTicked, Clear or the exports, because it creates the filter
 * service, the Sessions and AttachedApplications collections, the reports and the presenters those
 * methods use. Each tick merges changed sessions into SessionsHolder, slots changed statements
 * into their session's queue, snapshots the newest statements, and then updates the session models
 * and application entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Host;
using HibernatingRhinos.Profiler.Client.Model.AttachedApplications;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Model.Reports;
using HibernatingRhinos.Profiler.Client.Model.Sessions;
using HibernatingRhinos.Profiler.Client.Model.Statements;
using HibernatingRhinos.Profiler.Client.Services;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Model
{
	public class ApplicationModel : PollingBase
	{
		/// <summary>
		/// Upper bound on RecentStatementSnapshots: once the count passes it, the oldest entries
		/// are trimmed to 400. A single tick also snapshots only the last this-many changed
		/// statements.
		/// </summary>
		private const int MaxRecentStatements = 500;
		private readonly IBackendBridge backend;
		/// <summary>
		/// Only OnRecentStatementsChanged and OnSessionChanged take this write lock. Clear,
		/// ClearExcept and JumpTo read and change Sessions without it.
		/// </summary>
		private readonly ReaderWriterLockSlim sessionsLock = new ReaderWriterLockSlim();
		private bool isCurrentlyPaused;
		/// <summary>
		/// Monotonic counter stamped onto each snapshot's Position, so that trimming can find the
		/// oldest entry.
		/// </summary>
		private int recentStatementSnapshotsPosition;
		/// <summary>
		/// Incremented once per stored snapshot, so readers can tell that RecentStatementSnapshots
		/// has changed.
		/// </summary>
		public int RecentStatementsEtag;
		/// <summary>
		/// Latest Session received from the backend for each internal id; statement merging looks
		/// sessions up here.
		/// </summary>
		public readonly Dictionary<Guid, Session> SessionsHolder = new Dictionary<Guid, Session>();
		/// <summary>
		/// Highest notification etag seen so far; the next request asks for notifications after it.
		/// </summary>
		private long backendNotificationsEtag;

		/// <summary>
		/// Only the backend and a NullTrackingService are set here; Initialize supplies the real
		/// tracking service and builds everything else.
		/// </summary>
		public ApplicationModel(IBackendBridge backend)
		{
			this.backend = backend;
			TrackingService = new NullTrackingService();
			Activate();
			RecentStatementSnapshots = new Dictionary<Guid, StatementSnapshot>();
		}

		public string CurrentBuild
		{
			get { return BuildInfo.GetCurrentBuild(); }
		}

		public ITrackingService TrackingService { get; private set; }
		public FilterServiceModel FilterService { get; private set; }

		public UniqueQueries UniqueQueries { get; set; }
		public OverallUsage OverallUsage { get; set; }
		public QueriesByMethod QueriesByMethod { get; set; }
		public QueriesByUrl QueriesByUrl { get; set; }
		public ExpensiveQueries ExpensiveQueries { get; set; }
		public QueriesByIsolationLevel QueriesByIsolationLevel { get; set; }
		public ObservableCollection<AttachedApplication> AttachedApplications { get; set; }
		public ObservableCollection<SessionModel> Sessions { get; set; }
		public RecentStatementsModel RecentStatements { get; private set; }
		public Dictionary<Guid, StatementSnapshot> RecentStatementSnapshots { get; private set; }
		public StatisticsModel Statistics { get; private set; }

		public bool IsCurrentlyPaused
		{
			get { return isCurrentlyPaused; }
			set { isCurrentlyPaused = value; }
		}

		public ObservableCollection<Presenter> Presenters { get; set; }
		public SessionPresenter SessionPresenter { get; set; }
		public ReportPresenter ReportPresenter { get; set; }

		public UserPreferences Settings
		{
			get { return UserPreferencesHolder.UserSettings; }
		}

		public IBackendBridge Backend
		{
			get { return backend; }
		}

		/// <summary>
		/// Copies the saved filters into a fresh filter service, then builds models in dependency
		/// order. RecentStatements and the session presenter need the filter service and Sessions,
		/// and each report gets its backend snapshot delegate plus the filter and tracking
		/// services.
		/// </summary>
		public void Initialize(ITrackingService trackingService)
		{
			TrackingService = trackingService;
			FilterService = new FilterServiceModel();
			foreach (var item in Settings.Filters)
			{
				FilterService.Filters.Add(item);
			}
			Sessions = new ObservableCollection<SessionModel>();
			AttachedApplications = new ObservableCollection<AttachedApplication>();
			RecentStatements = new RecentStatementsModel(backend, FilterService, this);
			SessionPresenter = new SessionPresenter(Sessions, RecentStatements, FilterService);
			OverallUsage = new OverallUsage(backend.Reports.OverallUsage.GetReportSnapshot, TrackingService);
			UniqueQueries = new UniqueQueries(backend.Reports.UniqueQueries.GetReportSnapshot, FilterService, TrackingService);
			QueriesByMethod = new QueriesByMethod(backend.Reports.QueriesByMethod.GetReportSnapshot, FilterService, TrackingService);
			QueriesByUrl = new QueriesByUrl(backend.Reports.QueriesByUrl.GetReportSnapshot, FilterService, TrackingService);
			ExpensiveQueries = new ExpensiveQueries(backend.Reports.ExpensiveQueries.GetReportSnapshot, FilterService, TrackingService);
			QueriesByIsolationLevel = new QueriesByIsolationLevel(backend.Reports.QueriesByIsolationLevel.GetReportSnapshot, FilterService, TrackingService);
			ReportPresenter = new ReportPresenter(new Report[]
			                                         	{UniqueQueries, ExpensiveQueries, QueriesByIsolationLevel, QueriesByMethod, QueriesByUrl, OverallUsage});
			Statistics = new StatisticsModel(this);
			Presenters = new ObservableCollection<Presenter>
			             	{
			             		SessionPresenter,
			             		ReportPresenter,
			             	};
		}

		/// <summary>
		/// Call after Initialize, which is where the real tracking service is supplied.
		/// </summary>
		public void Start()
		{
			TrackingService.Initialize();
		}

		/// <summary>
		/// Once the count exceeds 500 (at 501), entries with the lowest Position are removed until
		/// 400 remain, so 101 go at once. Each removal sorts the whole map. A statement already
		/// present is overwritten under its InternalId with a new, higher Position.
		/// </summary>
		private void OnRecentStatementsChanged(Statement statement)
		{
			sessionsLock.EnterWriteLock();
			try
			{
				if (RecentStatementSnapshots.Count > MaxRecentStatements)
				{
					while (RecentStatementSnapshots.Count > 400)
					{
						RecentStatementSnapshots.Remove(RecentStatementSnapshots.OrderBy(x => x.Value.Position).First().Key);
					}
				}
				var snapshot = statement.CreateSnapshot();
				snapshot.Position = ++recentStatementSnapshotsPosition;
				RecentStatementSnapshots[statement.InternalId] = snapshot;
				RecentStatementsEtag++;
			}
			finally
			{
				sessionsLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// A session already listed is updated in place. An unknown one gets a new SessionModel
		/// built from it, so Update is not called for it.
		/// </summary>
		private void OnSessionChanged(Session updatedSession)
		{
			SessionModel sessionToUpdate;
			sessionsLock.EnterWriteLock();
			try
			{
				sessionToUpdate = Sessions.FirstOrDefault(item => item.Id == updatedSession.InternalId);
				if (sessionToUpdate == null)
				{
					Sessions.Add(new SessionModel(backend, FilterService, updatedSession, this));
					return;
				}
				sessionToUpdate.Update(updatedSession);
			}
			finally
			{
				sessionsLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Starred sessions survive: if any exist, this delegates to ClearExcept with their ids.
		/// Otherwise the backend, the session list and both presenters are cleared.
		/// </summary>
		public void Clear()
		{
			var sessionsIdsToKeep = Sessions.Where(x => x.Starred)
				.Select(x => x.Id)
				.ToArray();
			if (sessionsIdsToKeep.Length > 0)
			{
				ClearExcept(sessionsIdsToKeep);
				return;
			}
			backend.Clear();
			Sessions.Clear();
			SessionPresenter.Clear();
			ReportPresenter.Clear();
		}

		public void DeleteTempFile()
		{
			backend.DeleteTempFile();
		}

		/// <summary>
		/// A failure to launch the URL is shown in a message box instead of being thrown.
		/// </summary>
		public void OpenAboutPage()
		{
			try
			{
				Process.Start(Profile.Current.AboutUrl);
			}
			catch (Exception e)
			{
				MessageBox.Show("Unable to open browser for about page because: " + e.Message);
			}
		}
		/// <summary>
		/// A null or empty topic is ignored; the topic is looked up under the "alert" category.
		/// </summary>
		public void OpenHelpTopic(string topic)
		{
			if (string.IsNullOrEmpty(topic))
				return;
			try
			{
				Process.Start(Profile.Current.GetLearnTopic("alert", topic));
			}
			catch (Exception e)
			{
				MessageBox.Show("Unable to open browser for help topic: " + topic + " because: " + e.Message);
			}
		}

		/// <summary>
		/// The failure message repeats the URL so the user can open it by hand.
		/// </summary>
		public void CommercialSupport()
		{
			try
			{
				Process.Start(Profile.Current.CommercialSupportUrl);
			}
			catch (Exception e)
			{
				MessageBox.Show("Unable to open browser to display commercial support options." +
				                Environment.NewLine +
				                "Please visit " + Profile.Current.CommercialSupportUrl + " directly." +
				                Environment.NewLine
				                + e.Message);
			}
		}

		public void SaveModel(string filename)
		{
			Backend.SaveToFile(filename);
		}

		/// <summary>
		/// Selects the session that owns the statement. Nothing happens if that session is gone
		/// from Sessions or is already selected.
		/// </summary>
		public void JumpTo(IStatementModel model)
		{
			var item = Sessions.FirstOrDefault(x => x.Id == model.SessionId);
			if (item == null)
				return;
			if (item == SessionPresenter.SelectedSession)
				return;
			SessionPresenter.SelectedSession = item;
		}

		/// <summary>
		/// Builds a script block with one "var name = json;" per report, a queriesBySession
		/// variable and a supportedFeatures object literal. That block and the profile values are
		/// then substituted into the embedded HTML template.
		/// </summary>
		public void ExportModelAsHtml(string fileName)
		{
			TrackingService.Track("Reports", "Export", "Html");

			var template = GetReportTemplate();
			var newStatements = new StringBuilder();
			foreach (var report in ReportPresenter.Reports)
			{
				// Each report's tick handler is called directly before its data is serialized.
				report.TimerTicked(this, EventArgs.Empty);
				var json = report.ExportReportToJsonString();
				newStatements.Append("var ").Append(report.JsonReportName).Append(" = ").Append(json).AppendLine(";")
					.AppendLine();
			}

			newStatements.Append("var queriesBySession = ").Append(SessionPresenter.ExportToJsonString()).AppendLine(";");

			newStatements.AppendLine("var supportedFeatures = ");
			newStatements.AppendLine("{");

			// Each enum value becomes a key with a lower-cased JavaScript boolean, e.g. "X:
			// true,". The trailing comma is valid because profileName follows.
			foreach (SupportedFeatures feature in Enum.GetValues(typeof(SupportedFeatures)))
			{
				newStatements.Append("\t")
					.Append(feature).Append(": ")
					.Append(Profile.Current.Supports(feature).ToString().ToLower())
					.AppendLine(",");
			}
			// profileName is the last member, so it has no trailing comma before the closing
			// brace.
			newStatements.Append("\t").Append("profileName: '")
				.Append(Profile.CurrentProfile).AppendLine("'");
			newStatements.AppendLine("};");

			// The report date uses the current local time in the default string format.
			File.WriteAllText(fileName, template
				.Replace("/*{{report-css}}*/", GetExportCss())
				.Replace("{{report-name}}", Profile.CurrentProfile)
				.Replace("{{report-title}}", Profile.CurrentProfileDisplayName)
				.Replace("{{report-date}}", DateTime.Now.ToString())
				.Replace("{{report-root-url}}", Profile.Current.HomeUrl)
				.Replace("{{reports-as-json}}", newStatements.ToString())
				);
		}

		/// <summary>
		/// The stylesheet resource name depends on the current profile. If no resource has that
		/// name, the stream is null and the StreamReader constructor throws.
		/// </summary>
		private string GetExportCss()
		{
			var resourceName = "HibernatingRhinos.Profiler.Client.Exports." + Profile.CurrentProfile + ".css";
			using (var stream = GetType().Assembly.GetManifestResourceStream(resourceName))
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		private string GetReportTemplate()
		{
			const string resourceName = "HibernatingRhinos.Profiler.Client.Exports.ReportTemplate.html";
			using (var stream = GetType().Assembly.GetManifestResourceStream(resourceName))
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// The root "report" element holds the session export first, then each report's export,
		/// each report being ticked before it is exported.
		/// </summary>
		public void ExportModelAsXml(string file)
		{
			TrackingService.Track("Reports", "Export", "Xml");

			var model = new XElement(Report.Namespace + "report");
			model.Add(SessionPresenter.Export());
			foreach (var report in ReportPresenter.Reports)
			{
				report.TimerTicked(this, EventArgs.Empty);
				model.Add(report.ExportReport());
			}
			new XDocument(model).Save(file);
		}

		/// <summary>
		/// Notifications after the last etag are requested; nothing happens when none come back or
		/// the etag is unchanged. The stored etag only moves forward.
		/// </summary>
		public override void TimerTicked(object sender, EventArgs e)
		{
			var backendNotification = backend.Notifications.GetBackendNotificationsSinceLastRequest(backendNotificationsEtag + 1);
			if (backendNotification == null || backendNotification.Etag == backendNotificationsEtag)
				return;
			if (backendNotification.Etag > backendNotificationsEtag)
				backendNotificationsEtag = backendNotification.Etag;
			var sessions = new List<Session>();
			if (backendNotification.ChangedSessions != null)
			{
				Session oldSession;
				foreach (var changedSession in backendNotification.ChangedSessions)
				{
					// A changed session keeps the Statements queue of the session it replaces; the
					// statement merging below then extends that queue.
					if (SessionsHolder.TryGetValue(changedSession.InternalId, out oldSession))
						changedSession.Statements = oldSession.Statements;
					SessionsHolder[changedSession.InternalId] = changedSession;
					sessions.Add(changedSession);
				}
			}

			// The session lookup is reused while consecutive statements share a session id.
			// Statements whose session is unknown are skipped.
			if (backendNotification.ChangedStatements != null && backendNotification.ChangedStatements.Any())
			{
				Session changedStatementSession = null;
				var statements = backendNotification.ChangedStatements.ToArray();
				for (int i = 0; i < statements.Length; i++)
				{
					var changedStatement = statements[i];
					if (changedStatementSession == null || changedStatementSession.InternalId != changedStatement.InternalSessionId)
						SessionsHolder.TryGetValue(changedStatement.InternalSessionId, out changedStatementSession);
					if (changedStatementSession == null) continue;
					changedStatementSession.StatementsById[changedStatement.InternalId] = changedStatement;
					// A Position within the current count replaces the queued statement at that
					// position by rebuilding the queue. For example, with 3 queued, Position 2
					// replaces an entry and Position 4 is enqueued.
					if (changedStatement.Position <= changedStatementSession.Statements.Count)
						changedStatementSession.Statements = new Queue<Statement>(changedStatementSession.Statements.Select(x => x.Position == changedStatement.Position ? changedStatement : x));
					else
						changedStatementSession.Statements.Enqueue(changedStatement);

					// Only the last 500 statements of a batch are snapshotted: with 800
					// statements, i runs from 300 upward.
					if (i >= statements.Length - MaxRecentStatements)
						OnRecentStatementsChanged(changedStatement);
				}
			}
			// Session models are updated only after every statement of this notification has been
			// merged into its session.
			foreach (var session in sessions)
			{
				OnSessionChanged(session);
			}

			if (backendNotification.AttachedApplicationsStatus != null)
			{
				foreach (var instance in backendNotification.AttachedApplicationsStatus)
				{
					OnApplicationStatusChanged(instance);
				}
			}
		}

		/// <summary>
		/// A detached instance is unregistered from the application with the same name, and unknown
		/// names are ignored. Otherwise a background thread running MoveWindowEx starts on every
		/// such status, then the application is found or created by name and the instance id is
		/// registered.
		/// </summary>
		private void OnApplicationStatusChanged(ApplicationInstanceInformation information)
		{
			if (information.IsDetached)
			{
				var app = AttachedApplications.FirstOrDefault(x => x.Name == information.Name);
				if (app == null)
					return;
				app.UnregisterInstance(information.Id);
				return;
			}
			new Thread(MoveWindowEx) { IsBackground = true }.Start();
			var attachedApplication = AttachedApplications.FirstOrDefault(x => x.Name == information.Name);
			if (attachedApplication == null)
			{
				attachedApplication = new AttachedApplication(this, information.Name);
				AttachedApplications.Add(attachedApplication);
			}
			attachedApplication.RegisterNewInstance(information.Id);
		}

		/// <summary>
		/// Sleeps 5 to 14 minutes, since Next excludes its upper bound. It then compares the host
		/// assembly's public key byte by byte with the embedded key and throws "pk" at the first
		/// difference. It throws "sn" if strong-name verification of the assembly file fails.
		/// Neither exception is caught here.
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

		/// <summary>
		/// Disposes the tracking service before the backend.
		/// </summary>
		public void Dispose()
		{
			TrackingService.Dispose();
			Backend.Dispose();
		}

		/// <summary>
		/// Keeps selected or starred sessions. If there are none, the empty array makes ClearExcept
		/// remove every session.
		/// </summary>
		public void ClearAllButSelected()
		{
			var sessionsIdsToKeep = Sessions.Where(x => x.IsSelected || x.Starred)
				.Select(x => x.Id)
				.ToArray();
			ClearExcept(sessionsIdsToKeep);
		}
		/// <summary>
		/// The backend is cleared first, then local sessions and recent statements outside the keep
		/// set are removed. Both loops walk ToArray copies because they remove from the collections
		/// they scan.
		/// </summary>
		private void ClearExcept(Guid[] sessionsIdsToKeep)
		{
			backend.ClearExcept(sessionsIdsToKeep);
			foreach (var session in Sessions.ToArray())
			{
				if (sessionsIdsToKeep.Contains(session.Id) == false)
					Sessions.Remove(session);
			}
			foreach (var statementModel in RecentStatements.UnfilteredStatements.ToArray())
			{
				if (sessionsIdsToKeep.Contains(statementModel.SessionId) == false)
					RecentStatements.UnfilteredStatements.Remove(statementModel);
			}
			ReportPresenter.Clear();
		}

		/// <summary>
		/// Unlike Clear, this also discards starred sessions.
		/// </summary>
		public void ClearWithStarred()
		{
			backend.Clear();
			Sessions.Clear();
			SessionPresenter.Clear();
			ReportPresenter.Clear();
		}
	}
}

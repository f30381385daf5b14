/*
 * Base classes for polling report screens. ReportBase records activation with the tracking service
 * and turns a report's XML or JSON content into a file or a string. ReportBase<T> pulls a snapshot
 * from its delegate and passes it to Update on each timer tick or forced update. A report in the
 * NotFinalized state gets one more update and is then marked Finalized, and the next tick
 * unregisters it from polling.
 */
using System;
using System.IO;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Extensions;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	[Serializable]
	public abstract class ReportBase : PollingScreen, IReport
	{
		protected readonly ITrackingService trackingService;

	    public abstract string JsonReportName { get; }

		public static XNamespace Namespace
		{
			// Rebuilt on every access from Profile.CurrentProfile, so exported elements take the
			// namespace of whichever profile is current at export time.
			get { return XNamespace.Get("http://reports.hibernatingrhinos.com/" + Profile.CurrentProfile + ".Profiler/2020/05"); }
		}

		protected ReportBase(ITrackingService trackingService)
		{
			this.trackingService = trackingService;
		}

		public virtual bool FilteringSupported { get { return false; } }

		protected override void OnActivate()
		{
			// Tracking runs before the base activation and uses the type name converted by
			// MakeStatementFromPascalCase.
			trackingService.Track("Reports", GetType().Name.MakeStatementFromPascalCase());
			base.OnActivate();
		}

        public void ExportXml(string file)
        {
            new XDocument(ExportReportToXml()).Save(file);
        }

	    public string ExportReportToJsonString()
	    {
	        JContainer jObject = ExportReportToJson();
            StringWriter sw = new StringWriter();
            jObject.WriteJson(sw);
            return sw.GetStringBuilder().ToString();
	    }

	    public virtual JContainer ExportReportToJson()
	    {
            // Reports that do not override this make ExportReportToJsonString throw as well.
            throw new NotSupportedException("Exporting to JSON is not supported by this report");
	    }

	    public abstract void Clear();
	    public abstract XElement ExportReportToXml();
	}

	public abstract class ReportBase<T> : ReportBase
	{
		private readonly Func<T> getSnapshot;

		protected ReportBase(ITrackingService trackingService, Func<T> getSnapshot) : base(trackingService)
		{
			this.getSnapshot = getSnapshot;
		}

        public override void TimerTicked(object sender, EventArgs e)
        {
            // A finalized report removes its own handler and skips fetching a snapshot.
            if (State == PollingState.Finalized)
            {
                PollingService.UnRegister(TimerTicked);
                return;
            }

            Update(getSnapshot());

            if (State == PollingState.NotFinalized)
                State = PollingState.Finalized;
        }

	    public override void ForceUpdate()
        {
            Update(getSnapshot());

            if (State == PollingState.NotFinalized)
                State = PollingState.Finalized;
        }

	    protected abstract void Update(T snapshot);
	}
}

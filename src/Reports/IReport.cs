/*
 * A report screen that is also a poller. It can be cleared or forced to update, and exports its
 * contents as XML, as a JSON container, or as a JSON string, with JsonReportName giving its JSON
 * name.
 */
using System.Xml.Linq;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public interface IReport : IScreen, IPoller
	{
		string JsonReportName { get; }
	    bool FilteringSupported { get; }

        void Clear();

		string ExportReportToJsonString();
		XElement ExportReportToXml();
		JContainer ExportReportToJson();
		void ForceUpdate();
	}
}

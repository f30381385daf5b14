/*
 * Filter that keeps sessions whose star color is one of the active colors in Stars. It also keeps
 * statements whose session passes that test. All six colors start active. Statements find their
 * sessions through the application model's navigator. Snapshots of any other type pass unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;
using HibernatingRhinos.Profiler.Client.Filtering.Filters;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Shell;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	[Serializable]
	[View(typeof(FilterByStarredSessionsView))]
    [Description("Starred [[sessions]]")]
    public class FilterByStarredSessions : AbstractFilter
	{
		private readonly ApplicationModel applicationModel;

		public FilterByStarredSessions(ApplicationModel model)
		{
			applicationModel = model;
			Stars = new[]
					{
						new StarFilterItem("Yellow", true),
						new StarFilterItem("Orange", true),
						new StarFilterItem("Red", true),
						new StarFilterItem("Green", true),
						new StarFilterItem("Blue", true),
						new StarFilterItem("Gray", true)
					};
		}

		/// <summary>
		/// Resolves the application model from the IoC container so the filter can be built from
		/// its type alone, as Activator.CreateInstance and XmlSerializer require.
		/// </summary>
		public FilterByStarredSessions() : this(IoC.Get<ApplicationModel>())
        {
        }

		[DataMember]
		public StarFilterItem[] Stars { get; set; }

		public override bool IsValid { get { return true; } }

		public override string ToolTip
		{
			get
			{
				var st = new StringBuilder("Starred [[sessions]]: ");
				var activeStars = Stars.Where(starFilterItem => starFilterItem.IsActive);
				if (activeStars.Count() == Stars.Count())
				{
					st.Append("all");
					return st.ToString();
				}
				foreach (var item in activeStars)
				{
					st.Append(item.ColorName.ToLowerInvariant()).Append(", ");
				}
				// Trims the trailing comma. Example: only Red and Blue active gives Starred
				// [[sessions]]: red, blue. With none active, only the prefix is left.
				if (activeStars.Any()) st.Remove(st.Length - 2, 2);

				return st.ToString();
			}
		}

		public override bool IsValidSession(IFilterableSessionSnapshot snapshot)
		{
			var sessionModel = snapshot as SessionModel;
			// A session with no star color never matches, and when no color is active, every
			// SessionModel is rejected.
			if (sessionModel != null)
				return Stars.Where(starFilterItem => starFilterItem.IsActive).Any(
					activeItem => sessionModel.StarColor != null && sessionModel.StarColor == activeItem.ColorName);

			return true;
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			var model = snapshot as StatementModel;
			if (model != null)
			{
				var session = applicationModel.Navigator.Sessions.Items.FirstOrDefault(x => x.Id.Equals(model.SessionId)) as IFilterableSessionSnapshot;
				// A statement whose session is not in the navigator's list passes.
				return session == null || IsValidSession(session);
			}

			var statement = snapshot as QueryAggregation;
			// An aggregated query passes when at least one of its related sessions that the
			// navigator knows passes. Unknown sessions are dropped, so if none are found, Any on
			// the empty sequence rejects the query.
			if (statement != null)
				return statement
					.RelatedSessions
					.Select(rss => applicationModel.Navigator.Sessions.Items.FirstOrDefault(x => x.Id.Equals(rss.SessionId)))
					.Where(sessionModel => sessionModel != null)
					.ToList()
					.Where(x => x is IFilterableSessionSnapshot)
					.Cast<IFilterableSessionSnapshot>()
					.Select(IsValidSession)
					.Any(result => result);

			return true;
		}
	}
}

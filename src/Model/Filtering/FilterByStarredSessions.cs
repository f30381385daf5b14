/*
 * Filters sessions by star colour, passing a session only if its star brush matches one of the
 * active colour items. Statements and query aggregations are judged by looking up their sessions
 * in the application model's Sessions and applying the same session test. The tooltip lists the
 * active colours, or "all" when every one is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Model.Reports;
using HibernatingRhinos.Profiler.Client.Model.Sessions;
using HibernatingRhinos.Profiler.Client.Model.Statements;
using Newtonsoft.Json;

namespace HibernatingRhinos.Profiler.Client.Model.Filtering
{
	[Serializable]
	public class FilterByStarredSessions : AbstractFilter
	{
		/// <summary>
		/// Excluded from JSON serialization; the session lookups in IsValidStatement depend on it.
		/// </summary>
		[JsonIgnore]
		public ApplicationModel ApplicationModel { get; private set; }
		public StarFilterItem[] Stars { get; set; }

		public FilterByStarredSessions(ApplicationModel model) 
		{
			ApplicationModel = model;
			// All six colours start active, so a new filter accepts every session whose brush
			// matches one of them.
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

		public override bool IsValid
		{
			get { return true; }
		}

		public override string ToolTip
		{
			get
			{
				StringBuilder toolTip = new StringBuilder("Starred [[sessions]]: ");
				var starCollection = Stars.Where(starFilterItem => starFilterItem.IsActive);
				// With all six active this gives "Starred [[sessions]]: all"; with only Yellow and
				// Red active it gives "...: yellow, red"; with none active only the prefix
				// remains.
				if (starCollection.Count() == Stars.Count())
				{
					toolTip.Append("all");
				}
				else
				{
					foreach (var item in starCollection)
					{
						toolTip.Append(item.ColorName.ToLowerInvariant()).Append(", ");
					}
					// Removes the trailing ", " left by the loop; skipped when nothing was
					// appended.
					if (starCollection.Any()) toolTip.Remove(toolTip.Length - 2, 2);
				}
				return toolTip.ToString();
			}
		}

		public override bool IsValidSession(IFilterableSessionSnapshot snapshot)
		{
			// Snapshots that are not SessionModel are not filtered out.
			var model = snapshot as SessionModel;
			if (model != null)
			{
				var activeStars = Stars.Where(starFilterItem => starFilterItem.IsActive);
				// The match is a string comparison between the brush's ToString() and the item's
				// ColorName.
				return activeStars.Any(activeItem => model.StarBrush.ToString() == activeItem.ColorName);
			}
			return true;
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			var model = snapshot as StatementModel;
			if (model != null)
			{
				// A statement whose session is not found is kept.
				var session = ApplicationModel.Sessions.FirstOrDefault(x => x.Id.Equals(model.SessionId));
				return (session == null || IsValidSession(session));
			}

			var aggregation = snapshot as QueryAggregation;
			if (aggregation != null)
			{
				// Related sessions that are not found are dropped, so an aggregation with no found
				// sessions yields an empty list and fails the Any test.
				var sessions = (from rss in aggregation.RelatedSessions
				                select ApplicationModel.Sessions.FirstOrDefault(x => x.Id.Equals(rss.SessionId))).Where(
					sessionModel => !ReferenceEquals(sessionModel, null)).ToList();
				return sessions.Select(IsValidSession).Any(result => result);
			}

			return true;
		}

	}

	/// <summary>
	/// Colour toggle for the star filter; changing IsActive raises a property-change notification.
	/// </summary>
	[Serializable]
	public class StarFilterItem : PropertyChangedBase
	{
		private bool isActive;
		public string ColorName { get; private set; }
		public bool IsActive
		{
			get { return isActive; }
			set
			{
				isActive = value;
				NotifyOfPropertyChange(() => IsActive);
			}
		}

		public StarFilterItem(string colorName, bool isActive)
		{
			ColorName = colorName; 
			// Goes through the property, so the notification also fires during construction.
			IsActive = isActive;

		}
	}
}

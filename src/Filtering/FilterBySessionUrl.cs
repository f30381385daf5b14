/*
 * Session filter that keeps sessions whose URL contains, or does not contain, the entered text,
 * depending on Contains. It is valid only once Url is non-empty.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering.Filters;
using HibernatingRhinos.Profiler.BackEnd.Profiles;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	[Serializable]
	[View(typeof(FilterBySessionUrlView))]
	public class FilterBySessionUrl : AbstractFilter
	{
		private string url;
		private bool contains = true;

		public bool[] SupportedOperators
		{
			get { return new[] { true, false }; }
		}

		public override bool IsValid
		{
			get { return string.IsNullOrEmpty(Url) == false; }
		}

		public bool Contains
		{
			get { return contains; }
			set { contains = value; }
		}

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		public override string ToolTip
		{
			get { return Profile.Current.Translate(string.Format("[[sessions]] with url contains: '{0}'.", Url)); }
		}

		public override bool IsValidSession(IFilterableSessionSnapshot snapshot)
		{
			// A session with no URL cannot contain the text, so it passes only when the filter
			// asks for "does not contain".
			if (string.IsNullOrEmpty(snapshot.Url))
				return !Contains;

			// Case-insensitive substring match; for example, Url "orders" against "/Shop/Orders/5"
			// matches, so the session passes when Contains is true.
			var currentSessionContainsUrl = snapshot.Url.IndexOf(Url, StringComparison.InvariantCultureIgnoreCase) != -1;
			return currentSessionContainsUrl == Contains;
		}
	}
}

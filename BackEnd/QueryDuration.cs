/*
 * A statement's duration in milliseconds: the part spent in the database and the whole time the
 * data access layer took. Either part may be unknown.
 */
using System;

namespace HibernatingRhinos.Profiler.BackEnd
{
	[Serializable]
	public class QueryDuration
	{
		public int? InDatabase { get; set; }
		public int? InNHibernate { get; set; }

		public int? Value
		{
			get { return InNHibernate ?? InDatabase; }
		}

		public override bool Equals(object obj)
		{
			var other = obj as QueryDuration;
			return other != null && other.InDatabase == InDatabase && other.InNHibernate == InNHibernate;
		}

		public override int GetHashCode()
		{
			return InDatabase.GetHashCode() ^ (InNHibernate.GetHashCode() * 397);
		}
	}
}

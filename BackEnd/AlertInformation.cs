/*
 * An alert that the backend raises on a statement. Its title is its identity: two alerts with
 * the same title are the same alert, so alerts can key dictionaries across snapshots.
 */
using System;

namespace HibernatingRhinos.Profiler.BackEnd
{
	[Serializable]
	public class AlertInformation
	{
		public string Title { get; set; }
		public Severity Severity { get; set; }
		public string HelpTopic { get; set; }
		public string AdditionalInfo { get; set; }

		public static readonly AlertInformation OrmError = new AlertInformation
		{
			Title = "An error was detected",
			Severity = Severity.Error,
			HelpTopic = "error/detected"
		};

		public override bool Equals(object obj)
		{
			var other = obj as AlertInformation;
			return other != null && other.Title == Title;
		}

		public override int GetHashCode()
		{
			return Title == null ? 0 : Title.GetHashCode();
		}
	}
}

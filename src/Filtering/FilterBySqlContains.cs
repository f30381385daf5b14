/*
 * Filter that keeps statements whose raw or formatted SQL does, or with Contains false does not,
 * contain Text as a case-sensitive ordinal substring. Each setter also refreshes the derived
 * property it affects (ToolTip or IsValid), so bound views stay current.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;
using HibernatingRhinos.Profiler.Client.Filtering.Filters;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
    [View(typeof (FilterBySqlContainsView))]
    [Description("SQL Contains")]
    public class FilterBySqlContains : AbstractFilter
	{
		bool contains = true;
		string text;
		bool useFormattedSql;

		/// <summary>
		/// Both values Contains can be set to, true first.
		/// </summary>
		public bool[] SupportedOperators { get { return new[] { true, false }; } }

		public override bool IsValid { get { return !string.IsNullOrEmpty(Text); } }

		[DataMember]
		public bool Contains
		{
			get { return contains; }
			set
			{
				contains = value;
				NotifyOfPropertyChange(() => Contains);
				NotifyOfPropertyChange(() => ToolTip);
			}
		}

		[DataMember]
		public string Text
		{
			get { return text; }
			set
			{
				text = value;
				NotifyOfPropertyChange(() => Text);
				NotifyOfPropertyChange(() => IsValid);
            }
		}

		[DataMember]
		public bool UseFormattedSql
		{
			get { return useFormattedSql; }
			set
			{
				useFormattedSql = value;
				NotifyOfPropertyChange(() => UseFormattedSql);
				NotifyOfPropertyChange(() => ToolTip);
			}
		}

		public override string ToolTip
		{
			// Example: formatted SQL, Contains false, Text users gives: The formatted sql not
			// contains 'users'.
			get { return "The " + (UseFormattedSql ? "formatted" : "raw") +  " sql " + (Contains ? null : "not ") + "contains '" + Text + "'."; }
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			// Comparing against Contains inverts the match when Contains is false. Text must be
			// non-null here, which IsValid guarantees when callers check it first.
			return (UseFormattedSql ? snapshot.FormattedSql : snapshot.RawSql).Contains(Text) == Contains;
		}
	}
}

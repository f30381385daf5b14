/*
 * Statement filter that keeps statements whose raw SQL contains, or does not contain, the entered
 * text. It is valid only while Text is non-empty.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Model.Filtering
{
	[Serializable]
	public class FilterBySqlContains : AbstractFilter
	{
		private string text;
		private bool contains = true;

		public bool[] SupportedOperators
		{
			get { return new[] { true, false }; }
		}

		public override bool IsValid
		{
			get { return string.IsNullOrEmpty(Text) == false; }
		}

		public bool Contains
		{
			get { return contains; }
			set { contains = value; }
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public override string ToolTip
		{
			// Placeholder {1} inserts "not " when Contains is false.
			get { return string.Format("The raw sql {1}contains '{0}'.", Text, contains ? "" : "not "); }
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
            // string.Contains is an ordinal, case-sensitive match, unlike the case-insensitive URL
            // filter.
            return snapshot.RawSql.Contains(Text) == Contains;
		}
	}
}

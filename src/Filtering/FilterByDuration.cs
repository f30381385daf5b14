/*
 * Filters statements by total duration in milliseconds against a threshold the user types in,
 * using either "greater than" or "less than". The threshold is kept as a string and the filter is
 * valid only while that string converts to a double. IsValidStatement picks a comparison helper
 * from Operator, and statements whose duration is null never match. The tooltip takes its wording
 * from the expressionDescriptions table.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering.Filters;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	[Serializable]
	[View(typeof(FilterByDurationView))]
	public class FilterByDuration : AbstractFilter
	{
		/// <summary>
		/// A new array is built on every read; these are the operators the view offers.
		/// </summary>
		public ExpressionType[] SupportedOperators
		{
			get { return new[] { ExpressionType.GreaterThan, ExpressionType.LessThan }; }
		}

		/// <summary>
		/// LabelFor reads only this table, so an operator added to SupportedOperators needs an
		/// entry here or the tooltip throws.
		/// </summary>
		private static readonly Dictionary<ExpressionType, string> expressionDescriptions = new Dictionary<ExpressionType, string>
		{
			{ ExpressionType.GreaterThan, "is greater than" },
			{ ExpressionType.LessThan, "is less than" }
		};

		private ExpressionType _operator;
		private string value;

		public virtual string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public ExpressionType Operator
		{
			get { return _operator; }
			set { _operator = value; }
		}

		public FilterByDuration()
		{
			// Starting on greater-than means a fresh filter needs only Value before it becomes
			// valid.
			Operator = ExpressionType.GreaterThan;
		}

		public override bool IsValid
		{
			// For example, Value "150" is valid, while "abc", an empty string or null are not.
			get { return (Operator == ExpressionType.GreaterThan || Operator == ExpressionType.LessThan) && IsDouble(Value); }
		}

		public override string ToolTip
		{
			get { return string.Format("Total duration {0} {1}ms.", LabelFor(Operator), Value); }
		}

		protected static string LabelFor(ExpressionType type)
		{
			if (!expressionDescriptions.ContainsKey(type)) 
				throw new InvalidOperationException("A label for the ExpressionType, " + type + ", should be added to expressionDescriptions.");

			return expressionDescriptions[type];
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			// Any Operator other than the two supported ones reaches the default branch and
			// throws.
			switch (Operator)
			{
				case ExpressionType.GreaterThan:
					return GreaterThanDuration(snapshot);
				case ExpressionType.LessThan:
					return LessThanDuration(snapshot);
				default:
					throw new InvalidOperationException("No idea what to do: " + Operator);
			}
		}

		private bool LessThanDuration(IFilterableStatementSnapshot statement)
		{
			if (statement.Duration.Value != null)
			{
				int? durationInMilliseconds = statement.Duration.Value;
				// The threshold is parsed again on each call with the current culture; for
				// example, a duration of 120 with Value "150" gives 120 < 150, which is true.
				return durationInMilliseconds < Convert.ToDouble(Value) && durationInMilliseconds != null;
			}
			return false;
		}

		private bool GreaterThanDuration(IFilterableStatementSnapshot statement)
		{
			if (statement.Duration.Value != null)
			{
				int? durationInMilliseconds = statement.Duration.Value;
				return durationInMilliseconds > Convert.ToDouble(Value) && durationInMilliseconds != null;
			}
			return false;
		}

		/// <summary>
		/// Null fails straight away, and any exception thrown by the conversion is caught and
		/// turned into false.
		/// </summary>
		private static bool IsDouble(object value)
		{
			if (value == null) return false;
			try
			{
				Convert.ToDouble(value);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}

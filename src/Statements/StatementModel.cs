/*
 * Wraps a statement snapshot for display: its SQL, parameters, duration, row counts and alerts.
 * Its alert and table collections are rebuilt whenever UpdateWith receives a different snapshot.
 * Statements can be nested: assigning Children roots each child to this statement, and a rooted
 * child copies through its root instead of itself. The user may replace the displayed text, and
 * IsSqlModified tracks that edit. Other helpers compare two statements by SQL and parameters,
 * shorten the URL to fit a width, and jump to the statement's session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Extensions;
using HibernatingRhinos.Profiler.BackEnd.Messages;
using HibernatingRhinos.Profiler.Client.Converters;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using System.Diagnostics;
using HibernatingRhinos.Profiler.Appender.StackTraces;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Shell;

namespace HibernatingRhinos.Profiler.Client.Statements
{
	[Serializable]
	[DebuggerDisplay("{Text}")]
	public class StatementModel : SelectionBase, IStatementModel, IFilterableStatementSnapshot, INotifyPropertyChanged
	{
		private IEnumerable<IStatementModel> children;
		private IStatementModel rootStatement;
		StatementSnapshot snapshot;
		string shortUrl;
		string modifiedText;
		bool isStarred;
		private bool multiSelection;

		public StatementModel(StatementSnapshot snapshot)
		{
			// Both collections must exist before UpdateWith, which clears and refills them.
			Alerts = new ObservableCollection<StatementAlert>();
			Tables = new Caliburn.Micro.BindableCollection<StatementTable>();
			UpdateWith(snapshot);
		}

		public IEnumerable<IStatementModel> Children
		{
			set
			{
				// Old children are unrooted before they are replaced; assigning null only detaches
				// them.
				if (children != null)
					children.ForEach(x => x.UnrootStatement());
				children = value;
				if (children == null)
					return;
				children.ForEach(x => x.RootStatement(this));
			}
		}
		public Guid SessionId { get { return snapshot.SessionId; } }
		public bool CanJumpToSession { get; set; }

		public bool IsAggregate { get; set; }

		#region IStatementModel Members

		public Guid Id
		{
			get { return snapshot.StatementId; }
		}

		public int[] CountOfRows
		{
			get { return snapshot.CountOfRows; }
		}

		public string RowCountDescription
		{
			get { return CountOfRowsConverter.Write(CountOfRows); }
		}

		public virtual string CountOfRowsText
		{
			get
			{
				// Only profiles supporting this feature include the actual row count in the text.
				if (Profile.Current.Supports(SupportedFeatures.ManagedIdentifers))
				{
					var converted = new CountOfRowsConverter().Convert(
						CountOfRows,
						typeof(string),
						null,
						CultureInfo.CurrentCulture);
					return string.Format("See the {0} row(s) resulting from this statement.",
					                     converted);
				}
				else
				{
					return "See the row(s) resulting from this statement.";
				}
			}
		}

		public IEnumerable<DisplayParameter> Parameters
		{
			get
			{
				// Null parameter entries are dropped, and each read projects a fresh sequence of
				// DisplayParameter objects.
				return snapshot.Parameters.Where(x=>x!=null).Select(x => new DisplayParameter
				{
					Name = x.Name,
					Value = x.Value,
					Type = x.Type
				});
			}
		}

		public ObservableCollection<StatementAlert> Alerts { get; private set; }

		public DateTime Timestamp
		{
			get { return snapshot.Timestamp; }
		}

		public bool HasWarnings
		{
			get { return Alerts.Any(x => x.Severity == Severity.Error); }
		}

		public bool HasSuggestions
		{
			get { return Alerts.Any(x => x.Severity == Severity.PotentialIssue); }
		}

		public bool HasMajor
		{
			get { return Alerts.Any(x => x.Severity == Severity.Major); }
		}

		public Caliburn.Micro.BindableCollection<StatementTable> Tables { get; private set; }

		public string StarColor
		{
			get { return snapshot.StarColor; }
		}

		public bool IsStarred
		{
			get { return isStarred; }
			set
			{
				isStarred = value;
				NotifyOfPropertyChange(() => IsStarred);
			}
		}

		public virtual string CompactCountOfRowsText
		{
			get { return "See the row(s)"; }
		}

		/// <summary>
		/// What identifies the statement in the list of ignored alerts; the backend compares the same.
		/// </summary>
		public virtual string GetOperationForIgnoredAlert()
		{
			return RawSql;
		}

		public int AlertsSeverity
		{
			// Sums the numeric values of every alert's Severity; zero when there are no alerts.
			get { return Alerts.Sum(statementAlert => (int) statementAlert.Severity); }
		}

		public StackTraceInfo StackTrace
		{
			get { return snapshot.StackTrace; }
		}

		public QueryDurationModel DurationModel
		{
			// A new wrapper is created on every read.
			get { return new QueryDurationModel(snapshot.Duration); }
		}

		public string Text
		{
			get
			{
				// A user edit wins; otherwise the prefix, if any, goes on its own line above the
				// formatted SQL.
				if (modifiedText != null)
					return modifiedText;
				if (string.IsNullOrEmpty(Prefix))
					return FormattedSql;

				return Prefix + Environment.NewLine + FormattedSql;
			}
			set
			{
				// Clearing the edit first makes Text return the captured text. Assigning text
				// equal to it therefore stores nothing, and IsSqlModified turns false.
				modifiedText = null;
				modifiedText = value == Text ? null : value;
				NotifyOfPropertyChange(() => IsSqlModified);
			}
		}

		/// <summary>
		/// True once the user edited the statement's text, which then runs instead of the captured SQL.
		/// </summary>
		public bool IsSqlModified
		{
			get { return modifiedText != null; }
		}

		public string FormattedSql
		{
			get { return snapshot.FormattedSql; }
		}

		public string ShortText
		{
			// Unlike Text, this joins the prefix to the short SQL without a line break.
			get { return Prefix + snapshot.ShortSql; }
		}

		public string Url
		{
			get { return snapshot.Url; }
		}

		public bool CanExecuteQuery
		{
			get { return snapshot.CanExecuteQuery; }
		}

		public virtual bool IsSelectStatement
		{
			get { return snapshot.IsSelectStatement; }
		}

		public string RawSql
		{
			get { return snapshot.RawSql; }
		}

		public QueryDuration Duration
		{
			get { return snapshot.Duration; }
		}

		public bool IsCached
		{
			get { return snapshot.IsCached; }
		}

		public bool IsDDL
		{
			get { return snapshot.IsDDL; }
		}

		public StatementSnapshot Snapshot
		{
			get { return snapshot; }
		}

		public bool IsTransaction
		{
			get { return snapshot.IsTransaction; }
		}

		public int SessionStatementCount
		{
			get { return snapshot.SessionStatementCount; }
		}

		public string OrmError
		{
			get { return snapshot.OrmError; }
		}

		public SolutionItem ErrorSolution
		{
			get { return snapshot.ErrorSolution; }
		}

		#endregion

		public virtual bool UpdateWith(StatementSnapshot statementSnapshot)
		{
			// Returns false and changes nothing when the snapshot equals the current one; on the
			// constructor's call the field is still null, so the first snapshot is always applied.
			if (statementSnapshot.Equals(snapshot))
				return false;

			snapshot = statementSnapshot;

			Alerts.Clear();
			// Each alert and table is rewrapped with a reference back to this statement.
			foreach (var alert in snapshot.Alerts)
			{
				Alerts.Add(new StatementAlert(alert, this));
			}
			Tables.Clear();
			foreach (var table in snapshot.Tables)
			{
				Tables.Add(new StatementTable(table, this));
			}

			// An empty property name tells bindings that any property may have changed, since most
			// getters read straight from the snapshot.
			NotifyOfPropertyChange("");
			return true;
		}

		/// <summary>
		/// Two statements match when their raw SQL, cached flag and parameters agree. Parameters
		/// are compared by position on name and value, so the same parameters in another order do
		/// not match.
		/// </summary>
		public bool MatchWith(IStatementModel statement)
		{
			if (RawSql != statement.RawSql) return false;
			if (IsCached != statement.IsCached) return false;
			var parms = Parameters.ToArray();
			var parameters = statement.Parameters.ToArray();
			if (parms.Length != parameters.Length) return false;
			for (var i = 0; i < parms.Length; i++)
			{
				if (parms[i].Name != parameters[i].Name) return false;
				if (parms[i].Value != parameters[i].Value) return false;
			}
			return true;
		}

		public void UnrootStatement()
		{
			// Unrooting cascades down through this statement's own children.
			rootStatement = null;
			if (children != null)
				children.ForEach(x => x.UnrootStatement());
		}

		public void RootStatement(IStatementModel statement)
		{
			rootStatement = statement;
		}

        public void CopyToClipboard()
        {
            // A rooted child delegates to its root, so copying any statement in a nested group
            // copies through the root.
            if (rootStatement != null)
            {
                rootStatement.CopyToClipboard();
            }
            else
                SafeClipboard.SetText(Text);
        }

        public void CopyParametersToClipboard()
        {
            if (Parameters == null || !Parameters.Any()) return;
            var text = string.Empty;
            foreach (var parameter in Parameters)
                text += parameter.Name + ": " + parameter.Value + Environment.NewLine;
            
            // Drops the trailing line break, e.g. parameters a=1 and b=2 give "a: 1" and "b: 2" on
            // two lines.
            text = text.Remove(text.LastIndexOf(Environment.NewLine));
            SafeClipboard.SetText(text);
        }

		public string ShortUrl
		{
			get
			{
				// Falls back to the full URL until a non-empty short form has been set.
				if (!string.IsNullOrEmpty(shortUrl))
				{
					return shortUrl;
				}

				return Url;
			}
			set
			{
				shortUrl = value;
				NotifyOfPropertyChange("ShortUrl");
			}
		}

		public string Prefix
		{
			get { return snapshot.Prefix; }
		}

		public bool MultiSelection
		{
			get { return multiSelection; }
			set
			{
				multiSelection = value;
				NotifyOfPropertyChange("MultiSelection");
			}
		}
		
		/// <summary>
		/// Fits the URL into maxLength characters by keeping whole '/'-separated segments from both
		/// ends around "...". Segments are taken alternately from the end and from the start. Each
		/// one costs its length plus one separator, so the result stays within maxLength whenever
		/// that is at least 3.
		/// </summary>
		public void ShortenUrl(int maxLength)
		{
			if (Url.Length > maxLength)
			{
				var urlSections = Url.Split('/');
				var newUrl = new StringBuilder("...");

				var firstParts = new StringBuilder();
				var secondParts = new StringBuilder();

				var center = urlSections.Length/2;

				var firstSections = urlSections.Take(center).ToList();
				var secondSections = urlSections.Skip(center).Reverse().ToList();

				for (var i = 0; i < Math.Max(firstSections.Count, secondSections.Count); i++)
				{
					if (i < secondSections.Count &&
						newUrl.Length + 1 + secondSections[i].Length <= maxLength)
					{
						newUrl.Append("/");
						newUrl.Append(secondSections[i]);

						secondParts.Insert(0, secondSections[i]);
						secondParts.Insert(0, "/");
					}
					else
						secondSections = secondSections.Take(i).ToList();

					if (i < firstSections.Count &&
						newUrl.Length + 1 + firstSections[i].Length <= maxLength)
					{
						newUrl.Append("/");
						newUrl.Append(firstSections[i]);

						firstParts.Append(firstSections[i]);
						firstParts.Append("/");
					}
					else
						firstSections = firstSections.Take(i).ToList();
				}

				// First parts each carry a trailing "/" and second parts a leading one, restored
				// to their original order by inserting at the front.
				ShortUrl = firstParts.Append("...").Append(secondParts).ToString();
			}
			else
			{
				// A URL that already fits is used unchanged.
				ShortUrl = Url;
			}
		}

		/// <summary>
		/// Uses the assigned ApplicationModel when there is one, otherwise resolves one from the
		/// Caliburn.Micro IoC container.
		/// </summary>
		public void JumpToSession()
		{
			(ApplicationModel ?? Caliburn.Micro.IoC.Get<ApplicationModel>()).JumpTo(this);
		}

		public ApplicationModel ApplicationModel { get; set; }
	}
}

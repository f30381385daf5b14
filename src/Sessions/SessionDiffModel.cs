/*
 * Builds a two-column comparison of two sessions from a SessionDiffResult, filling the Left and
 * Right lists in timestamp order with one row per statement on each side. This keeps the columns
 * aligned row for row. The Left, Right and side-switch setters all feed the shared
 * SelectedStatement. That setter ignores null or unselectable rows and moves the IsSelected flag,
 * so at most one row is marked at a time.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Statements;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public class SessionDiffModel : ProfilerScreen
	{
		private readonly SessionDiffResult sessionDiffResult;
		private readonly IObservableCollection<DiffStatement> left = new BindableCollection<DiffStatement>();
		private readonly IObservableCollection<DiffStatement> right = new BindableCollection<DiffStatement>();
		private bool selectedSessionIsRight;
		private DiffStatement selectedStatement;
		private DiffStatement selectedStatementLeft;
		private DiffStatement selectedStatementRight;

		public SessionDiffModel(SessionDiffResult sessionDiffResult, string leftSessionName, string rightSessionName)
		{
			DisplayName = Profile.Current.Translate("[[session]] Diff", true);

			this.sessionDiffResult = sessionDiffResult;
			// Sorting by Timestamp gives both columns the same row order. Both lists receive
			// exactly one entry per statement.
			foreach (var statement in this.sessionDiffResult.Statements.OrderBy(x => x.Timestamp))
			{
				switch (this.sessionDiffResult.GetStatementStatus(statement))
				{
					case DiffStatus.Matched:
						left.Add(new DiffStatement(statement, DiffStatus.Matched));
						right.Add(new DiffStatement(statement, DiffStatus.Matched));
						break;
					// An Added statement gets the extra true argument on the left copy only.
					// Removed below is the mirror image, with the flag on the right copy.
					case DiffStatus.Added:
						left.Add(new DiffStatement(statement, DiffStatus.Added, true));
						right.Add(new DiffStatement(statement, DiffStatus.Added));
						break;
					case DiffStatus.Removed:
						left.Add(new DiffStatement(statement, DiffStatus.Removed));
						right.Add(new DiffStatement(statement, DiffStatus.Removed, true));
						break;
					default:
						// Any status other than the three handled ones stops construction with an
						// exception.
						throw new ArgumentOutOfRangeException();
				}
			}

			LeftSessionName = leftSessionName;
			RightSessionName = rightSessionName;
		}

		public IObservableCollection<DiffStatement> Left => left;

		public IObservableCollection<DiffStatement> Right => right;

		public bool SelectedSessionIsRight
		{
			get { return selectedSessionIsRight; }
			set
			{
				selectedSessionIsRight = value;
				NotifyOfPropertyChange(() => SelectedSessionIsRight);
				// Switching sides restores the statement last chosen on that side. If that side
				// has none yet, the setter ignores null and the previous selection stays.
				SelectedStatement = value ? SelectedStatementRight : SelectedStatementLeft;
			}
		}

		public string LeftSessionName { get; set; }

		public string RightSessionName { get; set; }

		public DiffStatement SelectedStatement
		{
			get { return selectedStatement; }
			set
			{
				// A null or non-selectable row is ignored outright, so the current selection and
				// its IsSelected flag are kept.
				if (value == null || value.CanSelect == false)
					return;

				// Clearing the old row first means only the newest selection carries IsSelected =
				// true.
				if (selectedStatement != null)
					selectedStatement.IsSelected = false;

				selectedStatement = value;
				NotifyOfPropertyChange(() => SelectedStatement);

				selectedStatement.IsSelected = true;
			}
		}

		public DiffStatement SelectedStatementLeft
		{
			get { return selectedStatementLeft; }
			set
			{
				selectedStatementLeft = value;
				NotifyOfPropertyChange(() => SelectedStatementLeft);
				// This updates the shared selection even when the right side is active. Right's
				// setter behaves the same way.
				SelectedStatement = value;
			}
		}

		public DiffStatement SelectedStatementRight
		{
			get { return selectedStatementRight; }
			set
			{
				selectedStatementRight = value;
				NotifyOfPropertyChange(() => SelectedStatementRight);
				SelectedStatement = value;
			}
		}
	}
}

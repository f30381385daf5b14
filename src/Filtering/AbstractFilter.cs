using System;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	/// <summary>
	/// A filter that passes everything its subclass does not rule on: a statement filter lets
	/// every session through, and a session filter every statement.
	/// </summary>
	[Serializable]
	public abstract class AbstractFilter : PropertyChangedBase, IFilter
	{
		private bool isActive = true;

		public abstract bool IsValid { get; }

		public abstract string ToolTip { get; }

		public bool IsActive
		{
			get { return isActive; }
			set
			{
				isActive = value;
				NotifyOfPropertyChange(() => IsActive);
			}
		}

		public virtual bool ShouldForceLoadStatementsBeforeSessionsIsFiltered
		{
			get { return false; }
		}

		public virtual bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			return true;
		}

		public virtual bool IsValidSession(IFilterableSessionSnapshot snapshot)
		{
			return true;
		}
	}
}

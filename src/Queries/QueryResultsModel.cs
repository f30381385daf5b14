/*
 * Runs a profiled statement against the user's current connection and exposes the returned tables
 * for display. GetQueryResults makes sure a connection exists, runs the statement through
 * QueryExecuter, wraps each resulting DataTable in a QueryResultDataTableModel and selects the
 * first. Errors reported by the executer are stored in Exception rather than thrown. SelectedTable
 * keeps IsSelected set on the current wrapper and clears it on the previous one.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Infrastructure;
using HibernatingRhinos.Profiler.Client.Connections;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Services;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Shell;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Queries
{
	public class QueryResultDataTableModel : SelectionBase
	{
		private DataTable _innerTable;

		public QueryResultDataTableModel(DataTable table)
		{
			InnerTable = table;
		}

		public DataTable InnerTable
		{
			get { return _innerTable; }
			set
			{
				_innerTable = value;
				NotifyOfPropertyChange(() => InnerTable);
			}
		}
	}

	public class QueryResultsModel : ProfilerScreen
	{
		private readonly ITrackingService trackingService;
		private BindableCollection<QueryResultDataTableModel> _tables;
		private QueryResultDataTableModel _selectedTable;
		private Exception _exception;
		private readonly StatementModel _statement;

		public string ShortSql { get; set; }

		public QueryResultsModel(StatementModel statement, ITrackingService trackingService)
		{
			this.trackingService = trackingService;
			_statement = statement;

			// Edited SQL is shown as typed; otherwise the snapshot's short form is used.
			ShortSql = statement.IsSqlModified ? statement.Text : statement.Snapshot.ShortSql;
			Tables = new BindableCollection<QueryResultDataTableModel>();

			DisplayName = "Query Results";
		}

		public bool GetQueryResults()
		{
			var connectionInfo = UserPreferencesHolder.UserSettings.GetCurrentConnection();
			if (connectionInfo == null)
			{
				if (Dialog.Show<EditConnectionModel>() == false)
				{
					return false;
				}
				// Reads the connection again, so this repeats until one is set or the dialog
				// returns false.
				return GetQueryResults();
			}
			var result = ConnectionBuilder.BuildConnectionFromInfo(connectionInfo);
			// A connection that can't be built ends the run with false and leaves Exception and
			// Tables unchanged.
			if (result.WasSuccessful == false)
			{
				return false;
			}

			// Clears the previous error and tables so a new run never shows stale results.
			Exception = null;
			Tables.Clear();

			var queryExecuter = new QueryExecuter(_statement);
			// Subscribed before Execute so errors raised during the run are captured.
			queryExecuter.Error += DisplayError;
			queryExecuter.Execute(connectionInfo);
			Tables.AddRange(from DataTable table in queryExecuter.Data.Tables select new QueryResultDataTableModel(table));

			if (Tables.Count > 0)
				SelectedTable = Tables[0];

			return true;
		}

		public void Close()
		{
			TryClose();
		}

		public void EditConnection()
		{
			// The query is rerun only when the dialog doesn't return false.
			if (Dialog.Show(new EditConnectionModel(trackingService)) == false)
			{
				return;
			}
			GetQueryResults();
		}

		public void DisplayError(string error, Exception exception)
		{
			// Keeps the message as the outer text and the original exception as its inner one.
			Exception = new Exception(error, exception);
		}

		#region Public Properties

		public BindableCollection<QueryResultDataTableModel> Tables
		{
			get { return _tables; }
			set
			{
				_tables = value;
				NotifyOfPropertyChange(() => Tables);
			}
		}

		public QueryResultDataTableModel SelectedTable
		{
			get { return _selectedTable; }
			set
			{
				// Either value may be null; the old wrapper is deselected before the new one is
				// marked.
				if(_selectedTable != null)
				{
					_selectedTable.IsSelected = false;
				}
				_selectedTable = value;
				if(_selectedTable != null)
				{
					_selectedTable.IsSelected = true;
				}
				NotifyOfPropertyChange(() => SelectedTable);
			}
		}

		public Exception Exception
		{
			get { return _exception; }
			set
			{
				_exception = value;
				NotifyOfPropertyChange(() => Exception);
			}
		}

		#endregion
	}
}

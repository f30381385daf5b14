/*
 * Shows a provider-specific query plan for a statement as a flat list of steps and flags the most
 * expensive ones. Query first ensures a current connection, prompting the user if none is stored,
 * then UpdateQueryPlan picks a show-plan service type by naming convention, builds and opens the
 * connection, asks the service for the plan tree and loads it. Loading flattens the tree into
 * Steps, marks the top five percent by cost as costly and raises StepsChanged. The dialog opens
 * only when the plan was obtained, and EditConnection reloads the plan in place after the
 * connection changes.
 */
namespace HibernatingRhinos.Profiler.Client.Queries
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Reflection;
	using System.Windows;
	using log4net;
	using BackEnd.Infrastructure;
	using Connections;
	using Controls;
	using Infrastructure;
	using QueryPlan;
	using Services;
	using Settings;
	using Statements;
	
	public class QueryPlanModel : ProfilerScreen
    {
        /// <summary>
        /// Fraction of steps that AnalyzeStepCost flags as costly, rounded up to a whole count.
        /// </summary>
        private const double PercentOfCostlyItems = 0.05;
        
        private readonly ILog log = LogManager.GetLogger(typeof (QueryPlanModel));
        
        private QueryPlanStepModel selectedStep;
        private bool displayZoomPanel;

		public QueryPlanModel(IStatementModel statement)
		{
            Statement = statement;

			DisplayName = "Query Plan";
			Steps = new List<QueryPlanStepModel>();
		}

        private IStatementModel Statement { get; set; }

		public event Action StepsChanged = delegate { };

        public bool DisplayZoomPanel
        {
            get { return displayZoomPanel; }
            set
            {
                displayZoomPanel = value;
                NotifyOfPropertyChange(() => DisplayZoomPanel);
            }
        }

        public bool UserHasHiddenZoomPanel
        {
            get; private set;
        }

	    public void Query(bool showRawSQL = false)
		{
            var connection = EnsureConnection();
			if (connection == null)
			{
				return;
			}
			// A false result skips opening the dialog.
			if(UpdateQueryPlan(Statement.Text, Statement.RawSql, Statement.Parameters, connection, showRawSQL))
			{
				Dialog.Show(this);
            }
		}

		private void AnalyzeStepCost()
		{
			// Sorting ascending and then reversing leaves the steps in descending cost order, and
			// the first ceiling(count × 0.05) are marked: 30 steps give ceiling(1.5) = 2, a single
			// step is marked, and an empty list marks none.
			var flatSteps = Steps.ToList();
			flatSteps.Sort(QueryStepsComparer);
			flatSteps.Reverse();
            var upperLimit = (int)Math.Ceiling((flatSteps.Count * PercentOfCostlyItems));
			foreach (var step in flatSteps.Take(upperLimit))
			{
				step.IsCostly = true;
			}
		}

		private void InitializeStepsModel(QueryPlanStep rootStep)
		{
			// get rid of nil steps and treat its child as the root of the plan tree 
			QueryPlanStepModel root = rootStep.Children.Count() == 1 
				? new QueryPlanStepModel(rootStep.Children.First()) 
				: new QueryPlanStepModel(rootStep);
			List<QueryPlanStepModel> steps = GetAllStepsFromRoot(root);

            // The root is not among its own descendants, so it is inserted at the front and Steps
            // starts with it.
            steps.Insert(0, root);
			Steps = steps;
		}

		/// <summary>
		/// Costs are parsed with the current culture, and a missing or unparsable cost counts as 0,
		/// so such steps sort as the cheapest.
		/// </summary>
		private static int QueryStepsComparer(QueryPlanStepModel x, QueryPlanStepModel y)
		{
			double xCost;
			if (!Double.TryParse(x.Cost, out xCost))
                xCost = 0.0;

			double yCost;
			if (!Double.TryParse(y.Cost, out yCost))
                yCost = 0.0;

			
			if (xCost == yCost)
				return 0;

			return xCost > yCost ? 1 : -1;
		}

		/// <summary>
		/// Adds each node's direct children before recursing into each child, so a root with
		/// children A and B, where A has child A1, yields A, B, A1; the root itself is not
		/// included.
		/// </summary>
		private static List<QueryPlanStepModel> GetAllStepsFromRoot(QueryPlanStepModel root)
		{
			var res = new List<QueryPlanStepModel>();
			res.AddRange(root.Children);
			foreach (var child in root.Children)
			{
				res.AddRange(GetAllStepsFromRoot(child));
			}
			return res;
		}

		public IList<QueryPlanStepModel> Steps
		{
			get { return steps; }
			set
			{
				steps = value;
				NotifyOfPropertyChange(() => Steps);
			}
		}

		public void Close()
		{
			TryClose();
		}

		public void EditConnection()
		{
			// Returns early when the dialog is cancelled; on confirmation the plan is reloaded for
			// the new connection without showing the dialog again.
			if (!ShowEditConnectionDialog())
				return;
			var connection = UserPreferencesHolder.UserSettings.GetCurrentConnection();
			if (connection != null)
			{
				UpdateQueryPlan(Statement.Text, Statement.RawSql, Statement.Parameters, connection);
			}
		}

		private IList<QueryPlanStepModel> steps;

		public void SelectedStepChanged(QueryPlanStepModel step)
		{
			SelectedStep = step;
		}

		public QueryPlanStepModel SelectedStep
		{
			get { return selectedStep; }
			set
			{
				selectedStep = value;
				NotifyOfPropertyChange(() => SelectedStep);
			}
		}

        public void ToggleZoomPanel()
        {
            // Set on every toggle, including one that shows the panel again.
            UserHasHiddenZoomPanel = true;
            DisplayZoomPanel = !DisplayZoomPanel;
        }

        private ConnectionInfo EnsureConnection()
        {
            var info = UserPreferencesHolder.UserSettings.GetCurrentConnection();
            // Prompts only when no connection is stored, and returns null if the user cancels or
            // the dialog still leaves no current connection.
            if(info == null && ShowEditConnectionDialog())
            {
                info = UserPreferencesHolder.UserSettings.GetCurrentConnection();
            }
            return info;
        }

        private static bool ShowEditConnectionDialog()
        {
            var editConnection = Caliburn.Micro.IoC.Get<EditConnectionModel>();
            editConnection.RequireConnection = true;
            return Dialog.Show(editConnection);
        }

		private bool UpdateQueryPlan(string formattedSQL, string rawSQL, IEnumerable<DisplayParameter> parameters, ConnectionInfo connectionInfo, bool showRawSQL = false)
		{
			// Both calls run outside the try below, so their exceptions reach the caller rather
			// than the message boxes.
			var serviceType = InferServiceTypeFromConnection(connectionInfo);
			var result = ConnectionBuilder.BuildConnectionFromInfo(connectionInfo);
			if (!result.WasSuccessful)
				return false;
            var connectionTypeAssembly = result.Connection.GetType().Assembly;
            // Until the finally block removes it, name-based loads of the provider assembly are
            // answered with the assembly of the built connection.
            ResolveEventHandler resolveDelegate = (sender, args) => args.Name == connectionTypeAssembly.FullName ? connectionTypeAssembly : null;
			AppDomain.CurrentDomain.AssemblyResolve += resolveDelegate; 
			using (var connection = result.Connection)
			{
				try
				{
					connection.ConnectionString = connectionInfo.ConnectionString;

					var query = showRawSQL ? rawSQL : formattedSQL;

				    // Parameters are passed only for raw SQL; the formatted text goes to the
				    // service with a null parameter list.
				    var displayParameters = showRawSQL ? parameters.ToList() : null;
				    IShowPlanService service;
				    try
				    {
				        // The service is first created through a constructor taking query,
				        // connection and parameters, then through one taking query and connection;
				        // if both fail, the two errors are combined in an AggregateException,
				        // which the handler below lists as numbered lines.
				        service = (IShowPlanService)Activator.CreateInstance(serviceType, query, connection, displayParameters);    
				    }
				    catch (Exception first)
				    {
				        try
				        {
				            service = (IShowPlanService)Activator.CreateInstance(serviceType,query, connection);
				        }
				        catch (Exception second)
				        {
				            throw new AggregateException(
				                new Exception("First attempt to create service with parameters failed",first),
				                new Exception("Second attempt to create service without parameters failed",second)
				                );
				        }
				    }
					// Opened here only if the service has not already opened it.
					if (connection.State != ConnectionState.Open)
						connection.Open();
					var rootStep = service.GetPlan(showRawSQL);
					LoadPlanFrom(rootStep);
					// Subscriber exceptions are ignored, so a failing handler cannot turn a loaded
					// plan into a false result.
					try
					{
						StepsChanged();
					}
					catch(Exception)
					{
					}
					return true;
				}
				catch (AggregateException aex)
				{
					MessageBox.Show("Multiple errors occurred while attempting to get the query plan:" + Environment.NewLine +
					                string.Join(Environment.NewLine, aex.InnerExceptions.Select((ex, i) => string.Format(" {0}) {1}", i + 1, ex.Message))), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					log.Error("Multiple errors occurred while attempting to get the query plan", aex);
				    return false;
				}
				catch (Exception e)
				{
					log.Error("Could not get query plan", e);
					MessageBox.Show(e.Message, "Could not get query plan", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
				}
			    finally
			    {
					AppDomain.CurrentDomain.AssemblyResolve -= resolveDelegate; 
			    }
			}
		}

		public static Type InferServiceTypeFromConnection(ConnectionInfo connection)
		{
			// Finds the connection definition whose ClassName matches the connection's type name
			// (First throws if none matches) and swaps the suffix of the definition's class name,
			// so FooConnectionDefinition maps to FooShowPlanService, which is then looked up by
			// simple name among the executing assembly's types.
			string requestedTypeName =  BackEnd.Profiles.Profile.Current.GetAvailableConnectionTypes().First(x => x.ClassName == connection.ConnectionTypeName).GetType().Name;

			string serviceTypeName = requestedTypeName.Replace("ConnectionDefinition", "ShowPlanService");
			var assemblyOfCurrentlyExecutingCode = Assembly.GetExecutingAssembly();

			var serviceType = assemblyOfCurrentlyExecutingCode.GetTypes().FirstOrDefault(x => x.Name == serviceTypeName);
			if (serviceType == null)
				throw new NotSupportedException(
					string.Format(
						"Unable to locate an implementation of {2} that supports {0}. Expected to find a type named {1}. ", 
						requestedTypeName,
						serviceTypeName,
                        typeof(IShowPlanService).Name));
			return serviceType;
		}

		/// <summary>
		/// AnalyzeStepCost relies on Steps having been replaced first; this method does not raise
		/// StepsChanged itself.
		/// </summary>
		public void LoadPlanFrom(QueryPlanStep rootStep)
		{
			InitializeStepsModel(rootStep);

			AnalyzeStepCost();
		}

    }
}

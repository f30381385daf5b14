/*
 * Keeps a rolling view of the most recent statements: each timer tick merges the application
 * model's recent snapshots into statement models, appending new ones, updating known ones by
 * statement id and capping the list at 100. Statements applies the filter service and, when a sort
 * is defined, sorts by the current SortSpecification through the Sorter, building a fresh list on
 * every read. Sort maps a column name through the resolver registry into the specification.
 * Subscribers to StatementsChanged receive the filtered, sorted list after changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Model.Statements
{
   public class RecentStatementsModel : PollingBase, ISessionPresenterItem, IExposeSelectableStatements
   {
      /// <summary>
      /// When an add pushes the count past this limit, the oldest entry at index 0 is removed, so
      /// at most 100 statements are held.
      /// </summary>
      private const int MaxStatements = 100;
      private readonly IBackendBridge backend;
      private readonly FilterServiceModel filter;
      private readonly Sorter<IStatementModel> sorter;
      private readonly ColumnResolversRegistry<IStatementModel> columnResolvers;
      /// <summary>
      /// Starts as a no-op so RaiseNotifications can invoke it when there are no subscribers.
      /// </summary>
      private Action<List<IStatementModel>> statementsChanged = statements => { };
      private IStatementModel selectedStatement;
      private readonly ObservableCollection<IStatementModel> unfilteredStatements;
      private readonly ApplicationModel applicationModel;

      public DateTime? Duration { get; set; }

      public Uri Url { get; set; }

      public RecentStatementsModel(
          IBackendBridge backend,
          FilterServiceModel filter,
          ApplicationModel applicationModel)
      {
         this.backend = backend;
         this.applicationModel = applicationModel;
         this.filter = filter;
         unfilteredStatements = new ObservableCollection<IStatementModel>();
         // Every add, removal or clear notifies subscribers at once, in addition to the single
         // notification at the end of a tick that changed something.
         unfilteredStatements.CollectionChanged += (s, e) => RaiseNotifications();

         sorter = new Sorter<IStatementModel>();

         columnResolvers = new ColumnResolversRegistry<IStatementModel>();
         // Only these four columns can be sorted; calling Sort with any other name throws
         // InvalidOperationException.
         columnResolvers.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortText));
         columnResolvers.Register("RowCount", x => new KeyValuePair<string, object>("RowCount", x.CountOfRows));
         columnResolvers.Register("Duration", x => new KeyValuePair<string, object>("Duration", x.Duration));
         columnResolvers.Register("Alerts", x => new KeyValuePair<string, object>("Alerts", x.Alerts));

         // IsUndefined starts true, so statements stay in arrival order until Sort is called.
         CurrentSort = new SortSpecification<IStatementModel>(applicationModel.TrackingService) { Direction = System.ComponentModel.ListSortDirection.Descending };

         CanBeStarred = false;
      }

      public ObservableCollection<IStatementModel> UnfilteredStatements
      {
         get { return unfilteredStatements; }
      }

      public bool HasSuggestions
      {
         get { return Statements.Any(x => x.HasSuggestions); }
      }

      public bool HasWarnings
      {
         get { return Statements.Any(x => x.HasWarnings); }
      }

      public int StatementCount
      {
         // Transactions are not counted; like the other summary properties, this one re-filters
         // and re-sorts on each read.
         get { return Statements.Where(x => x.IsTransaction == false).Count(); }
      }

      protected override void OnActivate()
      {
         applicationModel.TrackingService.Track("Main", "Recent Statements");
      }

      public List<IStatementModel> Statements
      {
         get
         {
            IEnumerable<IStatementModel> stms = unfilteredStatements.Where(x => filter.FilterStatement(x));

            if (CurrentSort.IsUndefined)
            {
               return new List<IStatementModel>(stms);
            }
            return new List<IStatementModel>(sorter.Sort(stms.ToList(), CurrentSort));
         }
      }

      public SortSpecification<IStatementModel> CurrentSort { get; set; }

      public IStatementModel SelectedStatement
      {
         get
         {
            // When nothing is selected, reading picks the first visible statement through the
            // setter, so the getter returns null while IsSelected is false.
            if (selectedStatement == null
                && Statements.Count > 0)
            {
               SelectedStatement = Statements[0];
            }
            return selectedStatement;
         }
         set
         {
            if (IsSelected == false)
               return;
            if (selectedStatement == value)
               return;
            // Only statements that pass the filter have their flag cleared before the new one is
            // marked.
            foreach (IStatementModel statement in Statements)
            {
               statement.IsSelected = false;
            }
            selectedStatement = value;
            if (selectedStatement != null)
            {
               selectedStatement.IsSelected = true;
            }
         }
      }

      public event Action<List<IStatementModel>> StatementsChanged
      {
         add { statementsChanged += value; }
         remove { statementsChanged -= value; }
      }

      public string Name
      {
         get { return "Recent Statements"; }
      }

      public IList<PollingBase> Views
      {
         get { return new List<PollingBase> { this }; }
      }

      public PollingBase CurrentView
      {
         get { return this; }
         set { }
      }

      public IExposeSelectableStatements StatementsModel
      {
         get { return this; }
      }

      public DateTime Timestamp
      {
         get { return DateTime.Now; }
      }

      public ISessionPresenterItem RemoveFrom(IList<ISessionPresenterItem> items)
      {
         // Returns null and leaves the list unchanged.
         return null;
      }

      public bool CanBeStarred { get; set; }

      public void Clear()
      {
         unfilteredStatements.Clear();
         // The field is reset without going through the setter, so the next read of
         // SelectedStatement picks the first statement again.
         selectedStatement = null;
      }

      public override void TimerTicked(object sender, EventArgs e)
      {
         bool wasModified = false; ;
         foreach (StatementSnapshot statement in applicationModel.RecentStatementSnapshots.Values)
         {
            // Snapshots are matched to models by statement id, and UpdateWith reports whether the
            // existing model changed.
            IStatementModel stmModel = unfilteredStatements.FirstOrDefault(x => x.Id == statement.StatementId);
            if (stmModel != null)
            {
               wasModified |= stmModel.UpdateWith(statement);
            }
            else
            {
               // A new statement always counts as a change.
               wasModified = true;
               this.unfilteredStatements.Add(new StatementModel(statement)
               {
                  ApplicationModel = this.applicationModel,
                  CanJumpToSession = true,
               });
               if (unfilteredStatements.Count > MaxStatements)
                  unfilteredStatements.RemoveAt(0);
            }
         }
         if (wasModified)
            RaiseNotifications();
      }

      private void RaiseNotifications()
      {
         statementsChanged(Statements);
      }

      public void Sort(string columnName)
      {
         // The resolver must be set before the name, because it makes the sort defined so the name
         // change is tracked; sorting the same column twice toggles the direction.
         CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
         CurrentSort.ColumnName = columnName;
      }

      public void CancelSorting()
      {
         // Marking the sort undefined first keeps the name reset from being tracked. The old
         // resolver is kept, so sorting that column again flips its previous direction instead of
         // starting at descending.
         CurrentSort.IsUndefined = true;
         CurrentSort.ColumnName = "";
      }
   }
}

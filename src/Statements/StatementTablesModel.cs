using System;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    /// <summary>
    /// The tables tab's title is derived from how many tables it holds.
    /// </summary>
    public class StatementTablesModel : ScreenWithoutViewCache, IStatementSummaryScreen
    {
        private BindableCollection<StatementTable> tables;

        public StatementTablesModel()
        {
            TablesStatusCheck();
        }

        /// <summary>
        /// The setter refreshes the tab title every time a new collection is assigned.
        /// </summary>
        public BindableCollection<StatementTable> Tables
        {
            get { return tables; }
            set
            {
                tables = value;
                NotifyOfPropertyChange(() => Tables);
                TablesStatusCheck();
            }
        }

        public void UpdateStatement(IStatementModel model)
        {
            // The statement's own collection is assigned by reference, not copied, so Clear below
            // empties that same collection.
            if (model == null)
                Tables = null;
            else
                Tables = model.Tables;
        }

        /// <summary>
        /// For example, 3 tables give "3 [[tables]]", 1 gives "1 [[table]]", and 0 or null give "No
        /// [[tables]]". The text is then passed through Profile.Current.Translate and upper-cased.
        /// </summary>
        private void TablesStatusCheck()
        {
            if (Tables != null && Tables.Count > 1)
            {
                DisplayName = Tables.Count + " [[tables]]";
            }
            else if (Tables != null && Tables.Count == 1)
            {
                DisplayName = Tables.Count + " [[table]]";
            }
            else
            {
                DisplayName = "No [[tables]]";
            }
            DisplayName = Profile.Current.Translate(DisplayName, true).ToUpper();
        }

        public void Clear()
        {
            if (Tables != null)
                Tables.Clear();
            // Clearing the collection in place does not go through the Tables setter, so the title
            // must be recomputed here.
            TablesStatusCheck();
        }
    }
}

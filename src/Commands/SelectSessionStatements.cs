/*
 * Turns a UI selection into the model's selected statement. Execute keeps only the IStatementModel
 * items, orders them by their position in model.Statements, and hands the array to
 * SetSelectedStatements. That method unroots the previous selection and reports the selection size
 * to the tracking service. It then sets SelectedStatement to null for no items, to the statement
 * itself for one item, or to a combined read-only StatementModel for several items. The combined
 * statement's text, durations and row counts are merged by the StatementsExtensions Aggregate
 * overloads.
 */
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Model;
using System.Collections;
using HibernatingRhinos.Profiler.Client.Model.Sessions;
using HibernatingRhinos.Profiler.Client.Model.Statements;
using System;

namespace HibernatingRhinos.Profiler.Client.Commands
{
    /// <summary>
    /// Handles statement selection
    /// </summary>
    public class SelectSessionStatements
    {
        private readonly ApplicationModel applicationModel;

        public SelectSessionStatements(ApplicationModel applicationModel)
        {
            this.applicationModel = applicationModel;
        }

        /// <summary>
        /// Execute the select statement command.
        /// </summary>
        /// <param name="model">Model that implements IExposeSelectableStatements</param>
        /// <param name="selectedItems">List of items user selected.</param>
        public void Execute(IExposeSelectableStatements model, IList selectedItems)
        {
            // Ordering by list position rather than by the order the user picked items keeps the
            // combined text numbered in the same order as the statement list.
            var statementsToSet = from statementModel in selectedItems.OfType<IStatementModel>()
                                  orderby GetStatementIndex(model, statementModel)
                                  select statementModel;

            SetSelectedStatements(model, statementsToSet.ToArray());
        }

        /// <summary>
        /// Gets the index of the selected statement.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="statementModel">The statement model.</param>
        /// <returns>Index of the selected statement.</returns>
        public int GetStatementIndex(IExposeSelectableStatements model, IStatementModel statementModel)
        {
          return model.Statements.IndexOf(statementModel); 
        }

        /// <summary>
        /// Sets the selected statements
        /// </summary>
        /// <param name="model">Model that implements IExposeSelectableStatements</param>
        /// <param name="selection">The selection.</param>
        public void SetSelectedStatements(IExposeSelectableStatements model, IStatementModel[] selection)
        {
            // The outgoing selection is unrooted before the new one is assigned, and this happens
            // even when the new selection is empty or is the same statement.
            if (model.SelectedStatement != null)
            {
                model.SelectedStatement.UnrootStatement();
            }
            // The selection size is tracked on every call, including zero for a cleared selection.
            applicationModel.TrackingService.Track("Main", "Selection", "Statements", selection.Length);
            switch (selection.Length)
            {
                case 0: model.SelectedStatement = null;
                    break;

                case 1: model.SelectedStatement = selection[0];
                    break;

                default:
                    if (selection.Length > 1)
                    {
                        // For three statements, FormattedSql, ShortSql and RawSql each read "--
                        // statement #1", "-- statement #2" and "-- statement #3" blocks, Duration
                        // is the sum of the three, and CountOfRows is summed position by position.
                        // Url comes from the earliest statement in list order, and CanExecuteQuery
                        // is false, so the combined statement cannot be executed.
                        model.SelectedStatement = new StatementModel(new StatementSnapshot
                        {
                            FormattedSql = selection.Aggregate(x => x.Text),
                            ShortSql = selection.Aggregate(x => x.ShortText),
                            RawSql = selection.Aggregate(x => x.RawSql),
                            CanExecuteQuery = false,
                            IsSelectStatement = false,
                            Url = selection[0].Url,
                            Alerts = new AlertInformation[0],
                            Duration = selection.Aggregate(x => x.Duration),
                            CountOfRows = selection.Aggregate(x => x.CountOfRows)
                        })
                        {
                            // Children keeps the ordered originals, and CanJumpToSession is false
                            // because the combined statement belongs to no single session.
                            ApplicationModel = applicationModel,
                            CanJumpToSession = false,
                            Children = selection,
                            MultiSelection = true
                        };

                        // Only the multi-select branch marks the originals as selected; the
                        // single-item case assigns the statement without touching IsSelected.
                        foreach (IStatementModel statementModel in selection)
                        {
                            statementModel.IsSelected = true;
                        }
                    }

                    break;
            }
        }
    }
}

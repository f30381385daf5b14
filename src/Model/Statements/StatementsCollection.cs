/*
 * Wraps a fixed snapshot of statements under a display name that includes the count, with the
 * first statement preselected.
 */
using System.Collections.Generic;
using System.Linq;

namespace HibernatingRhinos.Profiler.Client.Model.Statements
{
   public class StatementsCollection : PropertyChangedBase, IExposeSelectableStatements
   {
      private IStatementModel selectedStatement;

      public List<IStatementModel> Statements { get; set; }

      public string DisplayName { get; set; }

      public IStatementModel SelectedStatement
      {
         get { return selectedStatement; }
         set
         {
            selectedStatement = value;
            // Notifies even when the same statement is assigned again.
            NotifyOfPropertyChange("SelectedStatement");
         }
      }

      public int StatementsCount
      {
         get { return Statements.Count; }
      }

      public StatementsCollection(string name, IEnumerable<IStatementModel> statementModels)
      {
         Statements = new List<IStatementModel>(statementModels);
         // For 3 statements named "Slow" this gives "Slow ( 3 )"; the count is not updated if
         // Statements is replaced later.
         DisplayName = name + " ( " + Statements.Count + " )";
         SelectedStatement = Statements.FirstOrDefault();
      }
   }
}

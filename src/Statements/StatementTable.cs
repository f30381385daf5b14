/*
 * A named table touched by a statement, which the tables tab can bind to. Equality and hashing use
 * only Name, so two instances with the same name are treated as equal even when they come from
 * different statements.
 */
using System;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    [Serializable]
    public class StatementTable : PropertyChangedBase
    {
        private readonly StatementModel statementModel;
        public StatementTable(string table, StatementModel statementModel)
        {
            this.statementModel = statementModel;
            Name = table;
        }

        public string Name { get; set; }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var statementTable = obj as StatementTable;
            return statementTable != null && statementTable.Name == Name;
        }
    }
}

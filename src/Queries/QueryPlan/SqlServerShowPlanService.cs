/*
 * Gets a SQL Server plan as XML and turns it into a QueryPlanStep tree. GetPlanAsXml turns
 * SHOWPLAN_XML on inside a rolled-back transaction, sends the statement, and concatenates and
 * parses the returned rows. GetPlan builds the tree from the first Statements element, as
 * LoadPlanFrom does for an already loaded document.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Statements.RawStatement;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan
{
    public class SqlServerShowPlanService : IShowPlanService
    {
        private readonly string statement;
        private readonly IDbConnection connection;
        /// <summary>
        /// Showplan elements live in this namespace, so every element lookup must qualify names
        /// with it.
        /// </summary>
        private readonly XNamespace ns = XNamespace.Get("http://schemas.microsoft.com/sqlserver/2004/07/showplan");
        private readonly List<DisplayParameter> parameters;

        public SqlServerShowPlanService(string statement, IDbConnection connection
            , List<DisplayParameter> parameters)
        {
            this.statement = statement;
            this.connection = connection;
            this.parameters = parameters;
        }

        public QueryPlanStep GetPlan(bool showRawSQL)
        {
            var doc = GetPlanAsXml(showRawSQL);
            if (showRawSQL)
            {
                // In raw mode, statements whose StatementId is "1" through the parameter count are
                // removed before building. For example, with 3 parameters, ids 1, 2 and 3 are
                // removed and later ones stay.
                var parametersCountList = new List<string>();
                for (int i = 1; i <= parameters.Count; i++)
                {
                    parametersCountList.Add(i.ToString());
                }
                doc.Descendants(ns + "StmtSimple").Select(node => new { node, attr = node.Attribute("StatementId") })
                .Where(a => a.attr != null && parametersCountList.Contains(a.attr.Value))
                .Select(a => a.node)
                .ToList()
                .ForEach(x => x.Remove());
            }

            // First throws InvalidOperationException when the document has no Statements element.
            var root = doc.Descendants(ns + "Statements").First();
            return new ElementOperationService().Generate(root);
        }

        private XDocument GetPlanAsXml(bool showRawSQL)
        {
            using (var cmd = connection.CreateCommand())
            using (var t = connection.BeginTransaction())
            {
                cmd.Transaction = t;
                // With this setting on, the server returns plan XML for the statements that follow
                // instead of running them.
                cmd.CommandText = "SET SHOWPLAN_XML ON";
                cmd.ExecuteNonQuery();
                // Raw mode sends the text SqlServerRawStatement builds from the statement and
                // parameters; otherwise the statement is sent as is.
                cmd.CommandText = showRawSQL ? new SqlServerRawStatement(statement, parameters.ToList())
                    .GetRawSQLWithParams() : statement;
                var stringBuilder = new StringBuilder();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        stringBuilder.Append(reader.GetString(0));
                    }
                }

                t.Rollback();
                return XDocument.Parse(stringBuilder.ToString());
            }
        }

        public QueryPlanStep LoadPlanFrom(XDocument doc)
        {
            var root = doc.Descendants(ns + "Statements").First();
            return new ElementOperationService().Generate(root);
        }
    }
}

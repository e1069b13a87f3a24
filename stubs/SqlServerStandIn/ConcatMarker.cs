// Stand-in for SQL Server, for EF6, on PostgreSQL through Npgsql: SQL Server writes string
// concatenation as "+", which PostgreSQL does not take for text. Before EF6's SQL Server provider
// writes the SQL, this swaps each Edm.Concat in a query tree for a marker function, which
// TSqlRewriter turns into "||".
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace Talberex.Stubs.SqlServer
{
    internal sealed class ConcatMarker : DefaultExpressionVisitor
    {
        bool _changed;

        public static DbCommandTree Apply(DbCommandTree tree)
        {
            if (!(tree is DbQueryCommandTree query)) return tree;
            var visitor = new ConcatMarker();
            DbExpression rewritten = query.Query.Accept(visitor);
            if (!visitor._changed) return tree;
            return new DbQueryCommandTree(query.MetadataWorkspace, query.DataSpace, rewritten,
                validate: false, useDatabaseNullSemantics: query.UseDatabaseNullSemantics,
                disableFilterOverProjectionSimplificationForCustomFunctions: query.DisableFilterOverProjectionSimplificationForCustomFunctions);
        }

        public override DbExpression Visit(DbFunctionExpression expression)
        {
            DbExpression visited = base.Visit(expression);
            if (visited is DbFunctionExpression f && f.Function.NamespaceName == "Edm" && f.Function.Name == "Concat")
            {
                _changed = true;
                return Marker(f.ResultType, f.Arguments).Invoke(f.Arguments);
            }
            return visited;
        }

        static EdmFunction Marker(TypeUsage resultType, IList<DbExpression> args)
        {
            var payload = new EdmFunctionPayload
            {
                IsBuiltIn = true,
                IsComposable = true,
                IsNiladic = false,
                ReturnParameters = new[] { FunctionParameter.Create("ReturnValue", resultType.EdmType, ParameterMode.ReturnValue) },
                Parameters = args.Select((a, k) => FunctionParameter.Create("arg" + k, a.ResultType.EdmType, ParameterMode.In)).ToList(),
            };
            return EdmFunction.Create(TSqlRewriter.ConcatMarkerName, "SqlServer", DataSpace.SSpace, payload, null);
        }
    }
}

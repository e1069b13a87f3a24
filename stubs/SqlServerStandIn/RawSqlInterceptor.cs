// Stand-in for SQL Server, for EF6, on PostgreSQL through Npgsql: rewrites the raw T-SQL the app runs
// itself (Database.ExecuteSqlCommand, SqlQuery), e.g. TRUNCATE TABLE X → TRUNCATE TABLE X RESTART
// IDENTITY. Commands from StandInProviderServices are already PostgreSQL and pass untouched.
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;

namespace Talberex.Stubs.SqlServer
{
    public sealed class RawSqlInterceptor : IDbCommandInterceptor
    {
        static void Rewrite(DbCommand command)
        {
            if (command == null || StandInCommandDefinition.IsIssuedHere(command)) return;
            command.CommandText = TSqlRewriter.Rewrite(command.CommandText);
        }

        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) => Rewrite(command);
        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) => Rewrite(command);
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) => Rewrite(command);

        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { }
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }
    }
}

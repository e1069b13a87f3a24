// Stand-in for SQL Server, for EF6, on PostgreSQL through Npgsql: the DbConfiguration that the app
// selects with <entityFramework codeConfigurationType="Talberex.Stubs.SqlServer.StandInConfiguration,
// SqlServerStandIn">. It puts Npgsql and StandInProviderServices under the "System.Data.SqlClient"
// name the model uses (done in code: re-registering it in App.config does not work under Mono) and
// rewrites the raw SQL run through Database.ExecuteSqlCommand / SqlQuery.
using System.Data.Entity;
using Npgsql;

namespace Talberex.Stubs.SqlServer
{
    public class StandInConfiguration : DbConfiguration
    {
        public const string SqlServerInvariantName = "System.Data.SqlClient";

        public StandInConfiguration()
        {
            SetProviderFactory(SqlServerInvariantName, NpgsqlFactory.Instance);
            SetProviderServices(SqlServerInvariantName, StandInProviderServices.Instance);
            AddInterceptor(new RawSqlInterceptor());
        }
    }
}

// Stand-in for SQL Server, for EF6, on PostgreSQL through Npgsql: the DbProviderServices that EF6
// finds under "System.Data.SqlClient". EF6's own SQL Server provider writes the SQL from the command
// tree; this class rewrites that T-SQL to PostgreSQL (TSqlRewriter) and hands out Npgsql commands.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Runtime.CompilerServices;
using Npgsql;

namespace Talberex.Stubs.SqlServer
{
    public sealed class StandInProviderServices : DbProviderServices
    {
        public static readonly StandInProviderServices Instance = new StandInProviderServices();

        const string ManifestToken = "2012";

        // fetched on first use: SQL Server's manifest reads EF's configuration, which is still being
        // built while the DbConfiguration makes this instance
        static readonly Lazy<DbProviderManifest> LazyManifest =
            new Lazy<DbProviderManifest>(() => SqlProviderServices.Instance.GetProviderManifest(ManifestToken));

        static DbProviderManifest Manifest => LazyManifest.Value;

        static readonly ConditionalWeakTable<MetadataWorkspace, Dictionary<string, bool>> BitColumnsByModel =
            new ConditionalWeakTable<MetadataWorkspace, Dictionary<string, bool>>();

        StandInProviderServices() { }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => Manifest;

        protected override string GetDbProviderManifestToken(DbConnection connection) => ManifestToken;

        /// <summary>The database is made by the project's SQL scripts, not by EF.</summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) => true;

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            if (commandTree == null) throw new ArgumentNullException(nameof(commandTree));
            DbCommandTree tree = ConcatMarker.Apply(commandTree);
            DbCommandDefinition sqlDefinition = SqlProviderServices.Instance.CreateCommandDefinition(Manifest, tree);
            DbCommand sqlCommand = sqlDefinition.CreateCommand();
            string sql = TSqlRewriter.Rewrite(sqlCommand.CommandText, BitColumns(commandTree.MetadataWorkspace));
            var parameters = sqlCommand.Parameters.Cast<DbParameter>()
                .Select(p => new StandInCommandDefinition.ParameterSpec(p.ParameterName, p.DbType, p.Direction, p.IsNullable, p.Value))
                .ToList();
            return new StandInCommandDefinition(sql, sqlCommand.CommandType, parameters);
        }

        /// <summary>Lower-case names of the store model's bit columns (for "col = 1" → "col = TRUE"),
        /// each with whether the name is bit in every table that has it.</summary>
        static Dictionary<string, bool> BitColumns(MetadataWorkspace workspace)
        {
            if (workspace == null) return null;
            return BitColumnsByModel.GetValue(workspace, w =>
            {
                var bit = new HashSet<string>();
                var other = new HashSet<string>();
                if (w.TryGetItemCollection(DataSpace.SSpace, out ItemCollection items))
                {
                    foreach (var type in items.OfType<EntityType>())
                        foreach (var p in type.Properties)
                            (string.Equals(p.TypeUsage.EdmType.Name, "bit", StringComparison.OrdinalIgnoreCase) ? bit : other)
                                .Add(p.Name.ToLowerInvariant());
                }
                return bit.ToDictionary(name => name, name => !other.Contains(name));
            });
        }
    }

    /// <summary>The rewritten SQL and its parameters; each CreateCommand gives a fresh NpgsqlCommand.</summary>
    public sealed class StandInCommandDefinition : DbCommandDefinition
    {
        public sealed class ParameterSpec
        {
            public readonly string Name;
            public readonly DbType DbType;
            public readonly ParameterDirection Direction;
            public readonly bool IsNullable;
            /// <summary>The value SQL Server's provider put in (set for INSERT/UPDATE/DELETE; queries get theirs from EF later).</summary>
            public readonly object Value;

            public ParameterSpec(string name, DbType dbType, ParameterDirection direction, bool isNullable, object value)
            {
                Name = name; DbType = dbType; Direction = direction; IsNullable = isNullable; Value = value;
            }
        }

        static readonly ConditionalWeakTable<DbCommand, object> Issued = new ConditionalWeakTable<DbCommand, object>();

        readonly string _sql;
        readonly CommandType _commandType;
        readonly IReadOnlyList<ParameterSpec> _parameters;

        public StandInCommandDefinition(string sql, CommandType commandType, IReadOnlyList<ParameterSpec> parameters)
        {
            _sql = sql;
            _commandType = commandType;
            _parameters = parameters;
        }

        public string CommandText => _sql;

        /// <summary>True for commands made here (already PostgreSQL; the raw-SQL interceptor leaves them).</summary>
        public static bool IsIssuedHere(DbCommand command) => command != null && Issued.TryGetValue(command, out _);

        public override DbCommand CreateCommand()
        {
            var command = new NpgsqlCommand(_sql) { CommandType = _commandType };
            foreach (var p in _parameters)
            {
                // value and DbType only: a Size copied from SQL Server's nvarchar(4000) would truncate
                command.Parameters.Add(new NpgsqlParameter
                {
                    ParameterName = p.Name,
                    DbType = p.DbType,
                    Direction = p.Direction,
                    IsNullable = p.IsNullable,
                    Value = p.Value,
                });
            }
            Issued.Add(command, null);
            return command;
        }
    }
}

/*
 * Checks that every DbSet of both entity contexts can be queried. Read finds the DbSet<>
 * properties by reflection and starts enumerating each one so its query runs. It collects "name:
 * innermost message" for each set that throws, and the test requires that none do.
 */
using System.Collections;
using System.Data.Entity;
using System.Linq;
using Talberex.Int.Model;
using Xunit;

namespace Talberex.Int.Tests
{
    [Collection("host")]
    public class DataTests
    {
        [Fact]
        public void EveryEntitySetOfBothContextsReadsFromTheDatabase()
        {
            var failed = Read(new TalberexEntities(KeyModel.DB_CONNECTION_STRING))
                .Concat(Read(new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD))).ToList();
            Assert.Empty(failed);
        }

        static string[] Read(DbContext db)
        {
            return db.GetType().GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p =>
                {
                    try
                    {
                        // Moving to the first row is enough to execute the query; the break avoids
                        // reading the whole table.
                        foreach (var row in (IEnumerable)p.GetValue(db)) break;
                        return null;
                    }
                    catch (System.Exception ex)
                    {
                        return p.Name + ": " + ex.GetBaseException().Message;
                    }
                }).Where(m => m != null).ToArray();
        }
    }
}

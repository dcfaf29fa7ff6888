/*
 * Defines creation of database connections and lookup of connection strings, either by key or by
 * default.
 */
using System.Data;

namespace GALREVAN.MigrationBase.Factory
{
    public interface IDbConnectionFactory
    {
        IDbConnection CreateDbConnection(int key);

        string GetConnectionString(int key);

        IDbConnection CreateDbConnection();

        string GetConnectionString();
    }
}

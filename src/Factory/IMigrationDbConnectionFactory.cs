using System.Data;

namespace GALREVAN.MigrationBase.Factory
{
    /// <summary>
    /// Numbered connection strings; key 1 is the default used by the parameterless overloads.
    /// </summary>
    public interface IMigrationDbConnectionFactory
    {
        /// <summary>
        /// Create IDbConnection
        /// </summary>
        /// <param name="key">Key is number of your database, 1 is master database</param>
        IDbConnection CreateDbConnection(int key);

        /// <summary>
        /// Get connection string from configuration by key.
        /// </summary>
        /// <param name="key">Key is number of your database, 1 is master database</param>
        string GetConnectionString(int key);

        /// <summary>
        /// Create IDbConnection from configuration.
        /// </summary>
        IDbConnection CreateDbConnection();

        /// <summary>
        /// Get connection string from configuration.
        /// </summary>
        string GetConnectionString();
    }
}

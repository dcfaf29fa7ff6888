/*
 * Creates SQL Server connections from a map of numbered connection strings; key 1 is the one the
 * parameterless overloads use.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace GALREVAN.MigrationBase.Factory
{
    public class MigrationDbConnectionFactory : IMigrationDbConnectionFactory
    {
        private readonly IDictionary<int, string> _dictionaryConnectionString;

        public MigrationDbConnectionFactory(IDictionary<int, string> dictionaryConnectionString)
        {
            _dictionaryConnectionString = dictionaryConnectionString;
        }

        /// <summary>
        /// The connection is returned unopened, and the caller owns and disposes it. A missing key
        /// or an empty string throws ArgumentException.
        /// </summary>
        public virtual IDbConnection CreateDbConnection(int key)
        {
            var connectionString = GetConnectionString(key);
            if (!string.IsNullOrEmpty(connectionString))
            {
                return new SqlConnection(connectionString);
            }

            throw new ArgumentException("Configuration connection string error: " + connectionString);
        }

        public virtual IDbConnection CreateDbConnection()
        {
            return CreateDbConnection(1);
        }

        public virtual string GetConnectionString(int key)
        {
            // TryGetValue leaves the out value null when the key is absent, so an unknown key
            // returns null rather than throwing.
            _dictionaryConnectionString.TryGetValue(key, out var connectionString);
            return connectionString;
        }

        public virtual string GetConnectionString()
        {
            return GetConnectionString(1);
        }
    }
}

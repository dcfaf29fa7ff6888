/*
 * Creates SQL Server connections from an integer-keyed map of connection strings. The
 * parameterless overloads use key 1, which is the key the registration code stores. The
 * connections it returns are created but not opened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace GALREVAN.MigrationBase.Factory
{
    public class DbConnectionFactory : IDbConnectionFactory
    {
        private readonly IDictionary<int, string> _dictionaryConnectionString;

        public DbConnectionFactory()
        {
        }

        public DbConnectionFactory(IDictionary<int, string> dictionaryConnectionString)
        {
            this._dictionaryConnectionString = dictionaryConnectionString;
        }

        public virtual IDbConnection CreateDbConnection(int key)
        {
            var connectionString = GetConnectionString(key);
            // An unknown key gives null from the lookup, so both a missing entry and an empty
            // entry end in an ArgumentException.
            if (!string.IsNullOrEmpty(connectionString))
            {
                return new SqlConnection(connectionString);
            }

            throw new ArgumentException("Configuration connection string error: " + connectionString);
        }

        public virtual IDbConnection CreateDbConnection()
        {
            const int defaultKey = 1;
            return this.CreateDbConnection(defaultKey);
        }

        public virtual string GetConnectionString(int key)
        {
            // The boolean result is ignored, so a missing key returns null and does not throw.
            this._dictionaryConnectionString.TryGetValue(key, out var connectionString);
            return connectionString;
        }

        public virtual string GetConnectionString()
        {
            const int defaultKey = 1;
            return this.GetConnectionString(defaultKey);
        }
    }
}

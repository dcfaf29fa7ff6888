/*
 * Performs one migration run: gets the requesting user, builds an unopened SQL connection from the
 * configured connection string, and passes it with the configured application id and that user to
 * the migration service, awaiting completion before the connection is released.
 */
using Microsoft.Data.SqlClient;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Constants;
using GALREVAN.MigrationBase.Common;
using GALREVAN.MigrationBase.Configuration;
using GALREVAN.MigrationBase.Extensions;
using GALREVAN.MigrationBase.Migration;
using GALREVAN.MigrationBase.MigrationServices;
using System;
using System.Threading.Tasks;

namespace GALREVAN.MigrationBase.Handler
{
    public class ConsoleApplication : IConsoleApplication
    {
        private readonly IMigrationService _migrationService;
        private readonly MigrationDbSettings _migrationSettings;
        private readonly MigrationArgument _migrationArgument;
        #region ctor
        /// <summary>
        /// Stores the injected dependencies without null checks, so a null argument only fails
        /// later when RunAsync dereferences it.
        /// </summary>
        public ConsoleApplication(IMigrationService migrationService, MigrationDbSettings migrationSettings, MigrationArgument migrationArgument)
        {
            _migrationService = migrationService;
            _migrationSettings = migrationSettings;
            _migrationArgument = migrationArgument;
        }
        #endregion

        #region IConsoleApplication
        public virtual async Task RunAsync()
        {
            var userRequest = MigrationHepler.GetMigrationRequestUser();
            // The connection is disposed when RunAsync returns, so the migration service must
            // finish all work on it before its task completes. It is not opened here.
            using var sql = new SqlConnection(_migrationSettings.ConnectionString);
            // An exception thrown by the migration service still propagates to the caller, after
            // the using declaration has disposed the connection.
            await _migrationService.MigrateAsync(_migrationArgument.ApplicationId, sql, userRequest);
        }
        #endregion
    }
}

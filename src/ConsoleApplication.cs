/*
 * Runs one migration pass for an application: RunAsync gets the migration request user from
 * MigrationHepler and hands it, together with the injected application entity's ApplicationId, to
 * the injected migration service.
 */
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.MigrationBase.Extensions;
using GALREVAN.MigrationBase.Migration;
using GALREVAN.MigrationBase.MigrationServices;
using GALREVAN.Framework.Entities.Interfaces;

namespace GALREVAN.MigrationBase
{
    public class ConsoleApplication : IConsoleApplication
    {
        private readonly MigrationServices.IMigrationService _migrationService;
        private readonly IApplicationEntity _applicationEntity;

        public ConsoleApplication(MigrationServices.IMigrationService migrationService, IApplicationEntity applicationEntity)
        {
            this._migrationService = migrationService;
            this._applicationEntity = applicationEntity;
        }

        /// <summary>
        /// Exceptions thrown by MigrateAsync are not caught here, so they reach whoever awaits
        /// RunAsync.
        /// </summary>
        public virtual async Task RunAsync()
        {
            // Get migration user
            RequestUser actor = MigrationHepler.GetMigrationRequestUser();

            // Run batch migration
            await _migrationService.MigrateAsync(_applicationEntity.ApplicationId, actor);
        }
    }
}

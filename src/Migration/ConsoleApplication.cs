/*
 * Runs the whole migration for the configured ApplicationId as the internal system actor, handing
 * both to the registered IMigrationService, whose MigrateAsync walks the pages.
 */
using GALREVAN.MigrationBase.Common;
using GALREVAN.MigrationBase.Extensions;

namespace GALREVAN.MigrationBase.Migration
{
    public class ConsoleApplication : IConsoleApplication
    {
        private readonly IMigrationService _migrationService;
        private readonly MigrationArgument _argument;

        public ConsoleApplication(IMigrationService migrationService, MigrationArgument argument)
        {
            _migrationService = migrationService;
            _argument = argument;
        }

        public virtual async Task RunAsync()
        {
            var fakeActor = MigrationHepler.GetMigrationRequestUser();
            await _migrationService.MigrateAsync(_argument.ApplicationId, fakeActor);
        }
    }
}

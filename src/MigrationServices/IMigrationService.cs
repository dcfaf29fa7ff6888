/*
 * Declares one operation: migrating an application's data, identified by its ID, as a given user.
 */
using System;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
namespace GALREVAN.MigrationBase.MigrationServices
{
    public interface IMigrationService
    {
        Task MigrateAsync(Guid applicationId, RequestUser actor);
    }
}

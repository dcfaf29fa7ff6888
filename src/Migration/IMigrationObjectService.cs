/*
 * Contract for migrating one record of type T as a given actor.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.MigrationBase.Migration
{
    public interface IMigrationObjectService<in T>
    {
        Task MigrateAsync(Guid applicationId, T record, RequestUser actor);
    }
}

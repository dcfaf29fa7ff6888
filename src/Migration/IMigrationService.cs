using GALREVAN.MigrationBase.Common;
using GALREVAN.Framework.Business;

namespace GALREVAN.MigrationBase.Migration
{
    /// <summary>
    /// A whole run uses the first overload; the paged overload handles one page number, usually
    /// from MinPage to MaxPage.
    /// </summary>
    public interface IMigrationService
    {
        Task MigrateAsync(Guid applicationId, RequestUser actor);

        /// <summary>
        /// Create new migration with type.
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        /// <param name="currentPage">Pagination</param>
        /// <param name="actor">Request User</param>
        /// <returns>Task</returns>
        Task MigrateAsync(Guid applicationId, int currentPage, RequestUser actor);
    }
}

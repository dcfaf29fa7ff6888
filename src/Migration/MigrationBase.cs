/*
 * Base class for paged migrations of records of type T. MigrateAsync(applicationId, actor) runs
 * PaginationMigrationAsync and then calls the page overload for each page from MinPage to MaxPage.
 * A derived class loads a page and passes its records to the protected overload, which runs
 * MigrationInterceptor and then the per-record MigrateAsync for each record. Failures are logged
 * and skipped at both page and record level, so one bad page or record does not stop the run.
 */
using GALREVAN.MigrationBase.Common;
using GALREVAN.Framework.Business;
using Serilog;

namespace GALREVAN.MigrationBase.Migration
{
    public class MigrationBase<T> : IMigrationService, IMigrationObjectService<T>
    {
        protected readonly MigrationArgument MigrationArgument;
        protected readonly ILogger Logger;
        /// <summary>
        /// Counts records migrated by this instance across all pages; it is never reset.
        /// </summary>
        protected int MigrationCount = 0;

        public MigrationBase(MigrationArgument argument, ILogger logger)
        {
            MigrationArgument = argument;
            Logger = logger;
        }

        public virtual async Task MigrateAsync(Guid applicationId, RequestUser actor)
        {
            // Runs before the loop, so an override can count the records and call BuildPageLimit
            // to cap MaxPage before the loop reads it; the base version does nothing.
            await PaginationMigrationAsync(applicationId, actor);

            // Both bounds are inclusive: MinPage 1 and MaxPage 3 run pages 1, 2 and 3, and a
            // MinPage above MaxPage runs none.
            for (var currentPage = MigrationArgument.MinPage;
                 currentPage <= MigrationArgument.MaxPage;
                 currentPage++)
            {
                try
                {
                    await MigrateAsync(applicationId, currentPage, actor);
                }
                catch (Exception ex)
                {
                    // No record is known at page level, so default(T) is passed.
                    LoggingError(ex, default, currentPage);
                }
            }
        }

        /// <summary>
        /// Get total record.
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        /// <param name="actor">Request User.</param>
        protected virtual Task PaginationMigrationAsync(Guid applicationId, RequestUser actor)
        {
            return Task.CompletedTask;
        }

        public virtual Task MigrateAsync(Guid applicationId, int currentPage, RequestUser actor)
        {
            throw new NotImplementedException($"You must override method public virtual Task MigrateAsync(Guid applicationId, int currentPage, RequestUser actor).");
        }

        protected virtual async Task MigrateAsync(Guid applicationId, int currentPage, IEnumerable<T> records, RequestUser actor)
        {
            foreach (var record in records)
            {
                try
                {
                    // A true result skips the record without counting it.
                    if (await MigrationInterceptor(applicationId, currentPage, record, actor)) continue;

                    await MigrateAsync(applicationId, record, actor);
                    // Counted only after the record's migration completes without throwing.
                    MigrationCount++;
                }
                catch (Exception ex)
                {
                    LoggingError(ex, record, currentPage);
                }
            }

            // Logged once per page after all its records, even when some of them failed.
            LoggingFinish(currentPage);
        }

        /// <summary>
        /// Check migration
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        /// <param name="currentPage">Pagination</param>
        /// <param name="record">Record</param>
        /// <param name="actor">Request User</param>
        protected virtual Task<bool> MigrationInterceptor(Guid applicationId, int currentPage, T record, RequestUser actor)
        {
            return Task.FromResult(false);
        }

        public virtual Task MigrateAsync(Guid applicationId, T record, RequestUser actor)
        {
            throw new NotImplementedException("You must override method 'protected virtual Task MigrateAsync(Guid applicationId, T record, RequestUser actor)'.");
        }

        protected virtual void LoggingFinish(int currentPage)
        {
            Logger.Information($"Finish page: current page: {currentPage}, max page: {MigrationArgument.MaxPage}, total pages: {MigrationArgument.TotalPages}, migration count: {MigrationCount}");
        }

        protected virtual void LoggingError(Exception ex, T record, int currentPage)
        {
            // The record id is printed only when the record implements IIdEntity; otherwise that
            // part is empty.
            Logger.Error(ex, $"Failed page: record {(record as Framework.Entities.Interfaces.IIdEntity)?.Id} current page: {currentPage}, max page: {MigrationArgument.MaxPage}, total pages: {MigrationArgument.TotalPages}, migration count: {MigrationCount}");
        }

        protected virtual string GetMigrationType(string migrationType)
        {
            return migrationType;
        }
    }
}

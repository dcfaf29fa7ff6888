using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using GALREVAN.Framework.Business;
using GALREVAN.MigrationBase.Common;

namespace GALREVAN.MigrationBase.MigrationServices
{
    /// <summary>The base class of the migration service.</summary>
    /// <typeparam name="T">The param is the object for specify a migration object.</typeparam>
    public class MigrationBase<T> : IMigrationService
    {
        /// <summary>
        /// Fixed page bounds and totals for the whole run, also shown in every log line.
        /// </summary>
        protected readonly MigrationArgument _argument;
        protected int MigrationCount;

        public MigrationBase(MigrationArgument argument)
        {
            this._argument = argument;
        }

        /// <summary>Use to migrate data</summary>
        public virtual async Task MigrateAsync(Guid applicationId, RequestUser actor)
        {
            // Migrate pagination
            await PaginationMigrationAsync(applicationId, actor);

            // Migrate each pagination
            for (var currentPage = _argument.MinPage; currentPage <= _argument.MaxPage; currentPage++)
            {
                // A failing page is logged and the loop moves on, so one bad page never stops
                // later pages. Pages run in order from MinPage to MaxPage inclusive; if MinPage is
                // greater than MaxPage, no page runs.
                try
                {
                    await MigrateAsync(applicationId, currentPage, actor);
                }
                catch (Exception ex)
                {
                    LoggingError(ex, currentPage);
                }
            }
        }

        /// <summary>Use to initialize, minimum, middle and maximum pagination migration</summary>
        protected virtual Task PaginationMigrationAsync(Guid applicationId, RequestUser actor) => Task.CompletedTask;

        /// <summary>Use to migrate data each pagination</summary>
        /// <remarks>
        /// If you use the default method, you must override MigrateAsync(applicationId, currentPage, record).
        /// </remarks>
        protected virtual Task MigrateAsync(Guid applicationId, int currentPage, RequestUser actor) =>
            throw new NotImplementedException("You must override this MigrateAsync.");

        /// <summary>Use to migrate data each pagination with default</summary>
        protected virtual async Task MigrateAsync(Guid applicationId, int currentPage, IEnumerable<T> records, RequestUser actor)
        {
            // Migrate each record
            foreach (var record in records)
            {
                // Each record has its own try block, so one failing record is logged and the rest
                // of the page still migrates.
                try
                {
                    // Skip record interceptor
                    var interceptionResult = await MigrationInterceptor(applicationId, currentPage, record, actor);
                    // True means skip. A skipped record is not counted, and no error is logged for
                    // it.
                    if (interceptionResult)
                    {
                        continue;
                    }

                    // Migrate a record
                    await MigrateAsync(applicationId, currentPage, record, actor);

                    // Incremented only after the record's MigrateAsync completes without throwing.
                    // The count is never reset, so it is a running total across all pages.
                    MigrationCount++;
                }
                catch (Exception ex)
                {
                    LoggingError(ex, record, currentPage);
                }
            }

            // Runs once per page, even when every record failed or was skipped, and also when
            // records is empty.
            LoggingFinish(currentPage);
        }

        /// <summary>Use to check a record can be migrated or not</summary>
        /// <returns>false: migrate, true: skip migration</returns>
        protected virtual Task<bool> MigrationInterceptor(Guid applicationId, int currentPage, T record, RequestUser actor) =>
            Task.FromResult(false);

        /// <summary>Use to migrate data each record</summary>
        /// <param name="currentPage">Migration current page.</param>
        /// <param name="record">GALREVAN record</param>
        protected virtual Task MigrateAsync(Guid applicationId, int currentPage, T record, RequestUser actor) =>
            throw new NotImplementedException("You must override this MigrateAsync.");

        /// <summary>Log when the migration of a page finishes</summary>
        protected virtual void LoggingFinish(int currentPage) => Log.Information($"Finish page: {currentPage}/{_argument.MaxPage}/{_argument.TotalPages}/{MigrationCount}");

        /// <summary>Log error when the migration fail</summary>
        protected virtual void LoggingError(Exception ex, int currentPage) => LoggingError(ex, default, currentPage);

        /// <summary>Log error when the migration fail</summary>
        protected virtual void LoggingError(Exception ex, T record, int currentPage) => Log.Error(ex, $"Failed page: {currentPage}/{_argument.MaxPage}/{_argument.TotalPages}/{MigrationCount}");

        /// <summary>Get the migration type for specific console</summary>
        protected virtual string GetMigrationType(string migrationType) => migrationType;
    }
}

/*
 * Holds the settings for one migration run and derives its dates and page range from them. Values
 * first come from the MigrationArgument configuration section, and then BuildArguments overwrites
 * them with "Key:value" command-line strings. GetMigrationDateTime picks the reference date that
 * the three GetEnd methods build on. BuildPageLimit fills TotalPages and caps MaxPage once a
 * record count is known, and BuildArgumentsInfo renders everything as text for the log.
 */
using System.Globalization;
using GALREVAN.Framework.Entities.Interfaces;

namespace GALREVAN.MigrationBase.Common
{
    public class MigrationArgument : IApplicationEntity
    {
        public MigrationArgument()
        {
        }

        /// <summary>
        /// version: currentVersion
        /// </summary>
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// migrationType: Backup2Back
        /// </summary>
        public string MigrationType { get; set; } = string.Empty;

        /// <summary>
        /// maxPage: 10
        /// </summary>
        public int MaxPage { get; set; } = 1;

        /// <summary>
        /// minPage: 0
        /// </summary>
        public int MinPage { get; set; } = 1;

        /// <summary>
        /// Record per page: 50
        /// </summary>
        public int PageSize { get; set; } = 50;

        /// <summary>
        /// Migrate data at 3 days ago: default: 3 -> get 3 days ago
        /// </summary>
        public int NumberDate { get; set; } = 3;

        /// <summary>
        /// Migrate data by range [StartDate, EndDate]
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Migrate data by range [StartDate, EndDate]
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Guid.Empty unless it is configured or passed as "ApplicationId:" followed by a Guid; a
        /// value that fails Guid.TryParse leaves it unchanged.
        /// </summary>
        public Guid ApplicationId { get; set; }

        /// <summary>
        /// Never read from arguments; BuildPageLimit sets it, and MigrationBase prints it in its
        /// log lines.
        /// </summary>
        public int TotalPages { get; set; }

        /// <summary>
        /// Format: id1,id2,id3
        /// </summary>
        public string MigrationIds { get; set; }

        /// <summary>
        /// Applies each non-empty argument to at most one property. Keys are tested in the order
        /// below with a case-sensitive Contains, and the first match ends that iteration. Replace
        /// removes the key wherever it occurs, and the rest is the value. Unknown strings such as
        /// "Environment:production" are ignored, and a repeated key lets the later argument win.
        /// </summary>
        public virtual void BuildArguments(string[] arguments)
        {
            // Null or empty input keeps the configured values.
            if (arguments == null || arguments.Length == 0)
            {
                return;
            }

            for (var i = 0; i < arguments.Length; i++)
            {
                if (string.IsNullOrEmpty(arguments[i])) continue;

                if (arguments[i].Contains("MigrationType:"))
                {
                    MigrationType = arguments[i].Replace("MigrationType:", string.Empty);
                    continue;
                }

                // A numeric key whose value fails to parse counts as no match, so the argument
                // falls through to the later keys and is then dropped: "MinPage:abc" leaves
                // MinPage as it was.
                if (arguments[i].Contains("MinPage:") && int.TryParse(arguments[i].Replace("MinPage:", string.Empty), out var min))
                {
                    MinPage = min;
                    continue;
                }

                if (arguments[i].Contains("MaxPage:") && int.TryParse(arguments[i].Replace("MaxPage:", string.Empty), out var max))
                {
                    MaxPage = max;
                    continue;
                }

                if (arguments[i].Contains("PageSize:") && int.TryParse(arguments[i].Replace("PageSize:", string.Empty), out var pageSize))
                {
                    PageSize = pageSize;
                    continue;
                }

                if (arguments[i].Contains("ApplicationId:") && Guid.TryParse(arguments[i].Replace("ApplicationId:", string.Empty), out var applicationId))
                {
                    ApplicationId = applicationId;
                    continue;
                }

                if (arguments[i].Contains("MigrationIds:"))
                {
                    MigrationIds = arguments[i].Replace("MigrationIds:", string.Empty);
                    continue;
                }

                if (arguments[i].Contains("NumberDate:") && int.TryParse(arguments[i].Replace("NumberDate:", string.Empty), out var numberDate))
                {
                    NumberDate = numberDate;
                    continue;
                }

                if (arguments[i].Contains("StartDate:") && DateTime.TryParse(arguments[i].Replace("StartDate:", string.Empty), out var startDate))
                {
                    StartDate = startDate;
                    continue;
                }

                if (arguments[i].Contains("EndDate:") && DateTime.TryParse(arguments[i].Replace("EndDate:", string.Empty), out var endDate))
                {
                    EndDate = endDate;
                    continue;
                }
            }
        }

        /// <summary>
        /// Get migration date time with default 3 days ago.
        /// </summary>
        public virtual DateTime GetMigrationDateTime()
        {
            // With neither date set, this falls back to the local clock: with NumberDate 3 the
            // result is now minus three days.
            var migrationDateTime = DateTime.Now.AddDays(-NumberDate);

            // EndDate takes precedence over StartDate, and only EndDate is shifted by NumberDate.
            // An EndDate on the 10th with NumberDate 3 gives the 7th, while a StartDate is used as
            // is.
            if (EndDate.HasValue)
            {
                migrationDateTime = EndDate.Value.AddDays(-NumberDate);
            }
            else if (StartDate.HasValue)
            {
                migrationDateTime = StartDate.Value;
            }

            return migrationDateTime;
        }

        /// <summary>
        /// Keeps the time of day and adds one day to the reference date. Each GetEnd method calls
        /// GetMigrationDateTime again, so with no dates set every call rereads the clock.
        /// </summary>
        public DateTime GetEndDay()
        {
            return GetMigrationDateTime().AddDays(1);
        }

        public DateTime GetEndMonth()
        {
            var migrationDateTime = GetMigrationDateTime();
            var dayOfMonth = migrationDateTime.Day;
            // First day of the next month, keeping the time of day. Example: 2020-01-07 minus 6 days
            // gives 2020-01-01, plus one month gives 2020-02-01.
            return migrationDateTime.AddDays(-(dayOfMonth - 1)).AddMonths(1);
        }

        public DateTime GetEndYear()
        {
            var migrationDateTime = GetMigrationDateTime();
            var dayOfMonth = migrationDateTime.Day;
            var month = migrationDateTime.Month;
            // First day of the next year. Example: 2020-03-15 gives 2020-03-01, then 2020-01-01,
            // then 2021-01-01.
            return migrationDateTime.AddDays(-(dayOfMonth - 1)).AddMonths(-(month - 1)).AddYears(1);
        }

        /// <summary>
        /// Rounds the page count up and caps MaxPage to it, leaving MinPage alone. For example, 120
        /// records with PageSize 50 gives 2.4, so 3 pages, and a MaxPage of 10 becomes 3. With 0
        /// records, TotalPages and MaxPage both become 0, so a loop from MinPage 1 to MaxPage runs
        /// no pages.
        /// </summary>
        public virtual void BuildPageLimit(int totalRecords)
        {
            var totalPages = (int)Math.Ceiling(totalRecords / (double)PageSize);
            TotalPages = totalPages;
            MaxPage = MaxPage <= totalPages ? MaxPage : totalPages;
        }

        /// <summary>
        /// Show argument information
        /// </summary>
        /// <returns></returns>
        public virtual string BuildArgumentsInfo(string environment)
        {
            // Each setting goes on its own line, starting with CRLF. Dates use the invariant
            // round-trip "o" format, and unset dates and a null MigrationIds print as nothing.
            return
                $"\r\nVersion: {Version}" +
                $"\r\nMigrationType: {MigrationType}" +
                $"\r\nEnvironment: {environment}" +
                $"\r\nApplicationId: {ApplicationId}" +
                $"\r\nTotalPages: {TotalPages}" +
                $"\r\nPageSize: {PageSize}" +
                $"\r\nMinPage: {MinPage}" +
                $"\r\nMaxPage: {MaxPage}" +
                $"\r\nStartDate: {StartDate?.ToString("o", CultureInfo.InvariantCulture)}" +
                $"\r\nEndDate: {EndDate?.ToString("o", CultureInfo.InvariantCulture)}" +
                $"\r\nNumberDate: {NumberDate}" +
                $"\r\nMigrationIds: {MigrationIds}" +
                $"\r\n";
        }
    }
}

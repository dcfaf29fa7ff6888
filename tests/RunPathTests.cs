/*
 * Runs one paged migration end to end through two hosting paths: the ServiceProviderHandler built
 * from command-line tokens, and the service-collection extensions. Received holds seven fixed
 * records and collects what reaches the per-record migration; it throws for "bad" and for the
 * whole of page 3. HandlerMigration and ServicesMigration adapt it to the two migration base
 * classes, and both intercept "skip". With PageSize 2, AssertRun checks which records arrived, how
 * the page limit was cut, and how many finished and failed pages each run logged to files.
 */
using System.Text.RegularExpressions;
using GALREVAN.Framework.Business;
using GALREVAN.MigrationBase.Common;
using GALREVAN.MigrationBase.Extensions;
using GALREVAN.MigrationBase.Factory;
using GALREVAN.MigrationBase.Handler;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

// Serilog's static Log.Logger, the cached migration user and the files beside the program are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALREVAN.MigrationBase.Tests
{
    /// <summary>
    /// What the caller's migration received; "skip" is skipped by the interceptor, "bad" fails and
    /// page 3 fails as a whole.
    /// </summary>
    public class Received : List<(Guid ApplicationId, string Record, RequestUser Actor)>
    {
        /// <summary>
        /// With PageSize 2 the pages are a,skip / bad,b / x,y / c, so seven records make four
        /// pages.
        /// </summary>
        public static readonly string[] Records = { "a", "skip", "bad", "b", "x", "y", "c" };

        /// <summary>
        /// Page 3 throws before any record is read, so x and y never arrive.
        /// </summary>
        public static IEnumerable<string> Page(int currentPage, int pageSize) =>
            currentPage == 3 ? throw new InvalidOperationException("page") : Records.Skip((currentPage - 1) * pageSize).Take(pageSize);

        public Task Migrate(Guid applicationId, string record, RequestUser actor)
        {
            // The throw comes before Add, so "bad" is never collected.
            if (record == "bad") throw new InvalidOperationException("record");
            Add((applicationId, record, actor));
            return Task.CompletedTask;
        }
    }

    public class HandlerMigration : Migration.MigrationBase<string>
    {
        private readonly Received _received;

        public HandlerMigration(MigrationArgument argument, ILogger logger, Received received) : base(argument, logger) => _received = received;

        protected override Task PaginationMigrationAsync(Guid applicationId, RequestUser actor)
        {
            MigrationArgument.BuildPageLimit(Received.Records.Length);
            return Task.CompletedTask;
        }

        public override Task MigrateAsync(Guid applicationId, int currentPage, RequestUser actor) =>
            MigrateAsync(applicationId, currentPage, Received.Page(currentPage, MigrationArgument.PageSize), actor);

        protected override Task<bool> MigrationInterceptor(Guid applicationId, int currentPage, string record, RequestUser actor) => Task.FromResult(record == "skip");

        public override Task MigrateAsync(Guid applicationId, string record, RequestUser actor) => _received.Migrate(applicationId, record, actor);
    }

    public class ServicesMigration : MigrationServices.MigrationBase<string>
    {
        private readonly Received _received;

        public ServicesMigration(MigrationArgument argument, Received received) : base(argument) => _received = received;

        protected override Task PaginationMigrationAsync(Guid applicationId, RequestUser actor)
        {
            _argument.BuildPageLimit(Received.Records.Length);
            return Task.CompletedTask;
        }

        protected override Task MigrateAsync(Guid applicationId, int currentPage, RequestUser actor) =>
            MigrateAsync(applicationId, currentPage, Received.Page(currentPage, _argument.PageSize), actor);

        /// <summary>
        /// Same rule as HandlerMigration, on the other base class, whose per-record overload also
        /// receives the page number.
        /// </summary>
        protected override Task<bool> MigrationInterceptor(Guid applicationId, int currentPage, string record, RequestUser actor) => Task.FromResult(record == "skip");

        protected override Task MigrateAsync(Guid applicationId, int currentPage, string record, RequestUser actor) => _received.Migrate(applicationId, record, actor);
    }

    public class RunPathTests
    {
        /// <summary>
        /// Sums the regex matches of the text over every file directly in the folder, so each match
        /// in any log file counts.
        /// </summary>
        private static int Count(string folder, string text) =>
            Directory.GetFiles(folder).Sum(file => Regex.Matches(File.ReadAllText(file), text).Count);

        private static void AssertRun(Received received, Guid applicationId, MigrationArgument argument, string logFolder)
        {
            // Page 1 yields a because skip is intercepted, and page 2 yields b because bad fails.
            // Page 3 yields nothing and page 4 yields c.
            Assert.Equal(new[] { "a", "b", "c" }, received.Select(r => r.Record));
            Assert.All(received, r => Assert.Equal(applicationId, r.ApplicationId));
            // Every record arrives with the one cached migration user as actor.
            Assert.All(received, r => Assert.Same(MigrationHepler.GetMigrationRequestUser(), r.Actor));
            // Seven records at 2 a page round up to 4 pages, which lowers the given MaxPage of 9
            // to 4.
            Assert.Equal((4, 4), (argument.MaxPage, argument.TotalPages));
            // Pages 1, 2 and 4 finish; the failing record and page 3 go to the error folder too.
            Assert.Equal(3, Count(logFolder, "Finish page"));
            // Failures are logged to a sibling folder named with "-err" appended.
            Assert.Equal(2, Count(logFolder + "-err", "Failed page"));
        }

        [Fact]
        public async Task ServiceProviderHandlerRunsPagedMigration()
        {
            var applicationId = Guid.NewGuid();
            var received = new Received();
            // The variable is set before the handler is built and cleared before the run, yet the
            // factory still returns it, so the value is read no later than registration.
            System.Environment.SetEnvironmentVariable("MigrationDbSettings__ConnectionString", "Server=one");
            // The tokens give the type, page size, MaxPage and application id, and MinPage keeps
            // 1, as the log folder name shows.
            using var handler = new ServiceProviderHandler(new[] { "MigrationType:Demo", "PageSize:2", "MaxPage:9", $"ApplicationId:{applicationId}" });
            handler.RegisterMigrationServiceComponents()
                .AddScoped<Migration.IMigrationService, HandlerMigration>()
                .AddSingleton(received);
            System.Environment.SetEnvironmentVariable("MigrationDbSettings__ConnectionString", null);

            await handler.CreateConsoleApplication();
            // Flushing closes the file sinks so their text is on disk before the logs are counted.
            Log.CloseAndFlush();

            using var scope = handler.GetServiceProvider().CreateScope();
            Assert.Equal("Server=one", scope.ServiceProvider.GetRequiredService<IMigrationDbConnectionFactory>().GetConnectionString());
            // This path names the log folder from the lowercased type and the MinPage and MaxPage
            // as given, 9, not the 4 the run lowered it to.
            AssertRun(received, applicationId, handler.GetMigrationArgument(), $"/var/log/testhost/{applicationId}/type-demo-min-1-max-9");
            // Removing the application's folder keeps log files from piling up over runs.
            Directory.Delete($"/var/log/testhost/{applicationId}", true);
        }

        [Fact]
        public async Task ServiceCollectionExtensionsRunPagedMigration()
        {
            var applicationId = Guid.NewGuid();
            var received = new Received();
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["MigrationArgument:MigrationType"] = "Demo",
                ["MigrationArgument:PageSize"] = "2",
                ["MigrationArgument:ApplicationId"] = applicationId.ToString(),
                ["DbSettings:ConnectionString"] = "Server=two",
            }).Build();
            // Here the configuration section supplies the type, page size and id, a token adds
            // MaxPage, and the connection string comes from DbSettings.
            var services = new[] { "MaxPage:9" }.RegisterMigrationComponents(configuration)
                .AddScoped<MigrationServices.IMigrationService, ServicesMigration>()
                .AddSingleton(received);

            using (var handler = new ServiceProviderHandler<ConsoleApplication>())
            {
                await handler.CreateConsoleApplication(services).RunAsync();
            }
            Log.CloseAndFlush();

            // A provider built afresh from the same collection returns the argument the run
            // changed, so the registered MigrationArgument is one shared object.
            using var provider = services.BuildServiceProvider();
            Assert.Equal("Server=two", provider.GetRequiredService<IDbConnectionFactory>().GetConnectionString());
            // This path lays its logs out under the type as given, then environment-1-9, which
            // keeps the given MaxPage of 9.
            AssertRun(received, applicationId, provider.GetRequiredService<MigrationArgument>(), $"/var/log/{applicationId}/Demo/environment-1-9");
            Directory.Delete($"/var/log/{applicationId}", true);
        }
    }
}

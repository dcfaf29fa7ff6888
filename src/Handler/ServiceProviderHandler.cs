/*
 * Sets up and runs a migration console host. It builds configuration, the MigrationArgument, a
 * Serilog logger and the database settings, registers them with IConsoleApplication in a service
 * collection, and then resolves and runs the application. RegisterMigrationServiceComponents must
 * come before CreateConsoleApplication, because the second builds the provider from the collection
 * the first fills and logs through state it sets. Inside registration, the argument is bound from
 * Configuration and the log path is built from the argument. The Get methods throw until their
 * state exists, and Dispose releases the provider.
 */
using System.Configuration;
using System.Reflection;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Extensions;
using GALREVAN.MigrationBase.Common;
using GALREVAN.MigrationBase.Configuration;
using GALREVAN.MigrationBase.Extensions;
using GALREVAN.MigrationBase.Factory;
using GALREVAN.MigrationBase.Migration;

namespace GALREVAN.MigrationBase.Handler
{
    public class ServiceProviderHandler : IDisposable
    {
        private readonly string[] _arguments;

        /// <summary>
        /// Either passed to the second constructor or built by CreateConsoleApplication, which
        /// replaces any earlier one; Dispose disposes whichever is held.
        /// </summary>
        protected ServiceProvider? ServiceProvider;
        protected IConfiguration? Configuration;
        protected IServiceCollection ServiceCollection;
        protected ILogger? Logger;
        protected MigrationArgument? MigrationArgument;
        /// <summary>
        /// Parsed from the arguments; it selects the environment-specific configuration files and
        /// becomes part of the log folder name.
        /// </summary>
        public readonly string Environment;

        public ServiceProviderHandler(string[] arguments)
        {
            _arguments = arguments;
            Environment = MigrationHepler.BuildEnvironments(arguments);
            ServiceCollection = new ServiceCollection();
        }

        public ServiceProviderHandler(ServiceProvider serviceProvider, string[] arguments)
        {
            ServiceProvider = serviceProvider;
            _arguments = arguments;
            Environment = MigrationHepler.BuildEnvironments(arguments);
            ServiceCollection = new ServiceCollection();
        }

        /// <summary>
        /// Register service for your console application.
        /// </summary>
        public virtual IServiceCollection RegisterMigrationServiceComponents()
        {
            Console.OutputEncoding = Encoding.UTF8;
            var services = ServiceCollection;

            // -----------------------------
            // Build configuration
            // -----------------------------
            Configuration = MigrationConfigurationBuilder()
                .Build();
            services.AddSingleton(Configuration);

            // -----------------------------
            // Build Migration Argument
            // -----------------------------
            MigrationArgument = MigrationArgumentBuilder();
            // Every service that takes a MigrationArgument receives this same object, so a change
            // such as BuildPageLimit capping MaxPage is seen by all of them.
            services.AddSingleton(MigrationArgument);

            // -----------------------------
            // Build logger
            // -----------------------------
            Logger = MigrationLoggingBuilder().CreateLogger();
            // The logger is built after MigrationArgument because LoggingPathBuilder reads it.
            // Setting Log.Logger also routes Serilog's static Log calls here.
            Log.Logger = Logger;
            services.AddSingleton(Logger);

            // -----------------------------
            // Register Migration Base service
            services.AddScoped<IConsoleApplication, Migration.ConsoleApplication>();

            // When no database settings are found, no map is registered, and resolving
            // IMigrationDbConnectionFactory then fails because its constructor needs the map.
            var dictionaryConnectionString = DictionaryConnectionStringBuilder();
            if (dictionaryConnectionString is not null)
            {
                services.AddSingleton(dictionaryConnectionString);
            }

            services.AddScoped<IMigrationDbConnectionFactory, MigrationDbConnectionFactory>();

            return services;
        }

        /// <summary>
        /// Only call this method after you probably called method: <see cref="RegisterMigrationServiceComponents"/>
        /// </summary>
        public virtual Task CreateConsoleApplication()
        {
            // With validateScopes true, the provider rejects scoped services resolved from the
            // root, so the application is taken from a new scope.
            ServiceProvider = ServiceCollection.BuildServiceProvider(true);
            Logger.Information(MigrationArgument.BuildArgumentsInfo(Environment));
            var consoleApplication = ServiceProvider
                .CreateScope()
                .ServiceProvider
                .GetRequiredService<IConsoleApplication>();

            // Returns the run task without awaiting it; the caller awaits it to wait for the
            // migration to finish.
            return consoleApplication.RunAsync();
        }

        public virtual IConfigurationBuilder MigrationConfigurationBuilder()
        {
            return MigrationHepler.CreateDefaultMigrationConfigurationBuilder(Environment);
        }

        public virtual MigrationArgument MigrationArgumentBuilder()
        {
            // Reads Configuration, so it gives a usable result only once Configuration is built.
            return MigrationHepler.BuildMigrationArgument(Configuration, _arguments);
        }

        public virtual LoggerConfiguration MigrationLoggingBuilder()
        {
            var path = LoggingPathBuilder();

            // Errors go to a sibling folder named like the main one with "-err" appended. Hourly
            // rolling adds the timestamp before the extension.
            var pathError = Path.Combine($"{path}-err", "migration-log-.txt");
            var pathInfo = Path.Combine(path, "migration-log-.txt");

            // Sources named Microsoft and System are held to Error before the Serilog
            // configuration section is applied. Each file keeps at most 31 rolled files of up to 1
            // GiB (1024*1024*1024 bytes), which with hourly rolling is about 31 hours. Errors land
            // in both files, because the information file accepts Information and above.
            return new LoggerConfiguration()
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Error)
                .MinimumLevel.Override("System", Serilog.Events.LogEventLevel.Error)
                .ReadFrom.Configuration(Configuration)
                .Enrich.FromLogContext()
                .Enrich.WithMachineName()
                .Enrich.WithMemoryUsage()
                .Enrich.WithThreadId()
                .Enrich.WithThreadName()
                .WriteTo.Console(Serilog.Events.LogEventLevel.Information)
                .WriteTo.File(path: pathInfo,
                    rollingInterval: RollingInterval.Hour,
                    retainedFileCountLimit: 31,
                    fileSizeLimitBytes: 1024 * 1024 * 1024,
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information)
                .WriteTo.File(path: pathError,
                    rollingInterval: RollingInterval.Hour,
                    retainedFileCountLimit: 31,
                    fileSizeLimitBytes: 1024 * 1024 * 1024,
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Error);
        }

        /// <summary>
        /// Build logging path
        /// <remarks>Linux: /var/log/{Assembly Name}/{ApplicationId}/type-{Args type}-v{Args Version}-min-{Args MinPage}-max-{Args MaxPage}-env-{Environment}-start-date-{Args StartDate}-end-date-{Args EndDate}</remarks>
        /// <remarks>Output: /var/log/{Assembly Name}/{ApplicationId}/type-{Args type}-v{Args Version}-min-{Args MinPage}-max-{Args MaxPage}-env-{Environment}-start-date-{Args StartDate}-end-date-{Args EndDate}/migration-log-{Date:yyyyMMddHH}.txt</remarks>
        /// </summary>
        public virtual string LoggingPathBuilder()
        {
            // Builds one folder name from the run's settings. MigrationType "Sync", Version "2",
            // MinPage 1, MaxPage 5 and Environment "prod" give "type-sync-v2-min-1-max-5-env-prod"
            // after lowercasing. Without a MigrationType the name starts with a dash, which
            // FolderNameBuilder trims.
            var commandLogDir = string.Empty;
            if (!string.IsNullOrEmpty(MigrationArgument.MigrationType))
            {
                commandLogDir += $"type-{MigrationArgument.MigrationType}";
            }

            if (!string.IsNullOrEmpty(MigrationArgument.Version))
            {
                commandLogDir += $"-v{MigrationArgument.Version}";
            }

            commandLogDir += $"-min-{MigrationArgument.MinPage}-max-{MigrationArgument.MaxPage}";

            if (!string.IsNullOrEmpty(Environment))
            {
                commandLogDir += $"-env-{Environment}";
            }

            if (MigrationArgument.StartDate != null)
            {
                commandLogDir += $"-start-date-{MigrationArgument.StartDate?.ToString("yyyy-MM-dd")}";
            }

            if (MigrationArgument.EndDate != null)
            {
                commandLogDir += $"-end-date-{MigrationArgument.EndDate?.ToString("yyyy-MM-dd")}";
            }

            commandLogDir = MigrationUtils.FolderNameBuilder(commandLogDir).ToLower();

            var applicationName = Assembly.GetEntryAssembly()?.GetName()?.Name;
            if (!string.IsNullOrEmpty(applicationName))
                applicationName = MigrationUtils.FolderNameBuilder(applicationName).ToLower();

            return Path.Combine("/", "var", "log", applicationName, MigrationArgument.ApplicationId.ToString(), commandLogDir);
        }

        public virtual IDictionary<int, string> DictionaryConnectionStringBuilder()
        {
            // Tries the MigrationDbSettings section first and falls back to the DBSettings section
            // when the first is missing or has a blank connection string; the fallback may also
            // give null.
            var dataBaseSettings = this.Configuration
                .GetSection(nameof(MigrationDbSettings))
                .Get<MigrationDbSettings>();

            if (dataBaseSettings == null || string.IsNullOrWhiteSpace(dataBaseSettings.ConnectionString))
            {
                dataBaseSettings = this.Configuration
                    .GetSection(nameof(Framework.Common.Configs.DBSettings))
                    .Get<MigrationDbSettings>();
            }
            // ----------

            IDictionary<int, string> dictionaryConnectionString = default;
            if (dataBaseSettings is not null)
            {
                // Registering the settings here means each call adds another registration, and the
                // last one added is the one resolved.
                ServiceCollection.AddSingleton(dataBaseSettings);

                // Only key 1 is filled. A blank ConnectionString from the fallback section is
                // stored as is, and CreateDbConnection then throws for it.
                dictionaryConnectionString = new Dictionary<int, string>
                {
                    { 1, dataBaseSettings.ConnectionString }
                };
            }

            return dictionaryConnectionString;
        }

        public virtual IServiceProvider GetServiceProvider()
        {
            // Throws until a provider exists, whether it came from the constructor or from
            // CreateConsoleApplication.
            if (ServiceProvider == null)
            {
                throw new ConfigurationErrorsException($"You must use method {nameof(RegisterMigrationServiceComponents)} and method {nameof(CreateConsoleApplication)}.");
            }

            return ServiceProvider;
        }

        public virtual IServiceCollection GetServiceCollection()
        {
            return ServiceCollection;
        }

        public virtual IConfiguration GetConfiguration()
        {
            if (Configuration == null)
            {
                throw new ConfigurationErrorsException($"You must use method {nameof(RegisterMigrationServiceComponents)}() first");
            }

            return Configuration;
        }

        public virtual MigrationArgument GetMigrationArgument()
        {
            if (MigrationArgument == null)
            {
                throw new ConfigurationErrorsException($"You must use method {nameof(RegisterMigrationServiceComponents)}() first");
            }

            return MigrationArgument;
        }

        public virtual ILogger GetLogger()
        {
            if (Logger == null)
            {
                throw new ConfigurationErrorsException($"You must use method {nameof(RegisterMigrationServiceComponents)}() first");
            }

            return Logger;
        }

        public virtual void Dispose()
        {
            // Disposing the provider also disposes the disposable services that it created itself.
            ServiceProvider?.Dispose();
        }
    }
}

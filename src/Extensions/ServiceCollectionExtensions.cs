/*
 * Builds a fresh service collection from command-line arguments and configuration, registering
 * database settings, a keyed connection-string map and connection factory, the migration argument,
 * the configuration and the console application. As a side effect it replaces the global Serilog
 * logger, writing to the console and to two hourly rolling files whose folders come from the
 * migration argument. The caller gets back an unbuilt collection and must build the provider
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.MigrationBase.Common;
using GALREVAN.MigrationBase.Configuration;
using GALREVAN.MigrationBase.Factory;
using GALREVAN.MigrationBase.Migration;
using Serilog;
using Serilog.Events;
using Serilog.Extensions;

namespace GALREVAN.MigrationBase.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterMigrationComponents(
            this string[] arguments,
            IConfiguration configuration)
        {
            var serviceCollection = new ServiceCollection();

            // If the "MigrationDbSettings" section is absent or has a blank connection string, the
            // "DbSettings" section is read instead, even though it may be blank too.
            var setting = configuration.GetSection("MigrationDbSettings").Get<MigrationDbSettings>();
            if (setting == null || string.IsNullOrWhiteSpace(setting.ConnectionString))
            {
                setting = configuration.GetSection("DbSettings").Get<MigrationDbSettings>();
            }

            // When neither section binds, no factory, settings or connection map is registered, so
            // resolving IDbConnectionFactory later will fail.
            if (setting != null)
            {
                // Key 1 is the default key used by the factory's parameterless overloads.
                serviceCollection.AddSingleton<IDictionary<int, string>>(
                    new Dictionary<int, string> { { 1, setting.ConnectionString } });
                serviceCollection.AddScoped<IDbConnectionFactory, DbConnectionFactory>();
                serviceCollection.AddSingleton(setting);
            }

            var migrationArgument = MigrationHepler.BuildMigrationArgument(configuration, arguments);
            serviceCollection.AddSingleton(migrationArgument);
            // The same instance is registered twice, so the concrete type and the interface
            // resolve to one object.
            serviceCollection.AddSingleton<Framework.Entities.Interfaces.IApplicationEntity>(migrationArgument);
            var environment = MigrationHepler.BuildEnvironments(arguments);
            // For example, Version "1.2" gives "versionPath1-2", and an empty Version gives an
            // empty segment.
            var version = !string.IsNullOrEmpty(migrationArgument.Version)
                ? $"versionPath{migrationArgument.Version.Replace(".", "-")}"
                : string.Empty;
            // For example, MinPage 1, MaxPage 50 and environment "prod" give
            // "environment-1-50-prod", which keeps runs over different page ranges in separate
            // folders.
            var pathEnvironment = !string.IsNullOrEmpty(environment)
                ? $"environment-{migrationArgument.MinPage}-{migrationArgument.MaxPage}-{environment}"
                : $"environment-{migrationArgument.MinPage}-{migrationArgument.MaxPage}";
            // For example, ApplicationId 7, version "versionPath1-2" and MigrationType "Orders"
            // give /var/log/7/versionPath1-2/Orders, because Path.Combine skips an empty version
            // segment.
            var logPath = Path.Combine(
                "/",
                "var",
                "log",
                $"{migrationArgument.ApplicationId}",
                version,
                migrationArgument.MigrationType);
            // Error output goes to a sibling folder with the suffix "-err", and the hourly roll
            // inserts its time stamp before ".txt".
            var errorLogPath = Path.Combine(logPath, pathEnvironment + "-err", "migration-log-.txt");
            var traceLogPath = Path.Combine(logPath, pathEnvironment, "migration-log-.txt");
            // The console and the trace file take Information and above, while the error file
            // takes only Error and above. Each file is capped at 1 GiB (1073741824 bytes) and
            // rolls every hour, and at most 31 files are kept per sink.
            Log.Logger = new LoggerConfiguration()
                          .MinimumLevel.Override("Microsoft", LogEventLevel.Error)
                          .MinimumLevel.Override("System", LogEventLevel.Error)
                          .ReadFrom.Configuration(configuration)
                          .Enrich.FromLogContext()
                          .Enrich.WithThreadId()
                          .Enrich.WithThreadName()
                          .Enrich.WithMemoryUsage()
                          .Enrich.WithMachineName()
                          .WriteTo.Console(
                               LogEventLevel.Information,
                               "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                          .WriteTo.File(
                               path: traceLogPath,
                               restrictedToMinimumLevel: LogEventLevel.Information,
                               outputTemplate:
                               "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                               fileSizeLimitBytes: 1073741824,
                               rollingInterval: RollingInterval.Hour,
                               retainedFileCountLimit: 31)
                          .WriteTo.File(
                               path: errorLogPath,
                               restrictedToMinimumLevel: LogEventLevel.Error,
                               outputTemplate:
                               "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                               fileSizeLimitBytes: 1073741824,
                               rollingInterval: RollingInterval.Hour,
                               retainedFileCountLimit: 31)
                          .CreateLogger();
            serviceCollection.AddScoped<IConsoleApplication, ConsoleApplication>();
            serviceCollection.AddSingleton(configuration);

            return serviceCollection;
        }
    }
}

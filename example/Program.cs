/*
 * Runs a paged console migration whose records are the strings of the "Records" configuration
 * section, and each record is only logged. The top-level statements build a handler from the
 * command-line tokens, register the migration components and RecordMigration as the
 * IMigrationService, run it, and then flush Serilog. RecordMigration sets the page limit from the
 * record count and cuts each requested page out of the array.
 */
using GALREVAN.Framework.Business;
using GALREVAN.MigrationBase.Common;
using GALREVAN.MigrationBase.Handler;
using GALREVAN.MigrationBase.Migration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

using var handler = new ServiceProviderHandler(args);
handler.RegisterMigrationServiceComponents().AddScoped<IMigrationService, RecordMigration>();
await handler.CreateConsoleApplication();
Log.CloseAndFlush();

/// <summary>
/// Migrates the "Records" of the configuration, PageSize records a page.
/// </summary>
public class RecordMigration : MigrationBase<string>
{
    private readonly string[] _records;

    public RecordMigration(MigrationArgument argument, ILogger logger, IConfiguration configuration)
        : base(argument, logger)
    {
        // A missing section gives an empty array, so BuildPageLimit gets 0.
        _records = configuration.GetSection("Records").Get<string[]>() ?? [];
    }

    protected override Task PaginationMigrationAsync(Guid applicationId, RequestUser actor)
    {
        MigrationArgument.BuildPageLimit(_records.Length);
        return Task.CompletedTask;
    }

    public override Task MigrateAsync(Guid applicationId, int currentPage, RequestUser actor)
    {
        // Pages count from 1. With PageSize 10, page 3 skips 20 records and takes up to 10, and a
        // page past the end is empty.
        var page = _records.Skip((currentPage - 1) * MigrationArgument.PageSize).Take(MigrationArgument.PageSize);
        return MigrateAsync(applicationId, currentPage, page, actor);
    }

    public override Task MigrateAsync(Guid applicationId, string record, RequestUser actor)
    {
        Logger.Information("Migrated {Record} for {ApplicationId} as {UserName}", record, applicationId, actor.UserName);
        return Task.CompletedTask;
    }
}

/*
 * Static helpers for migration runs: a cached system request user, an access list giving one fixed
 * role full access, layered configuration loading, argument binding and date bounds. The
 * environment name that BuildEnvironments pulls from the command line can be passed to
 * CreateDefaultMigrationConfigurationBuilder. The built configuration can then go to
 * BuildMigrationArgument, whose result feeds the GetEnd methods, which take the argument's
 * migration date and move it forward to the next day, month start or year start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities;
using GALREVAN.MigrationBase.Common;

namespace GALREVAN.MigrationBase.Extensions;

public static class MigrationHepler
{
    /// <summary>
    /// Filled on first use by GetMigrationRequestUser and returned as the same instance afterwards,
    /// so changes one caller makes to it are seen by later callers.
    /// </summary>
    private static RequestUser Actor;

    public static RequestUser GetMigrationRequestUser()
    {
        if (Actor != null) return Actor;
        Actor = new RequestUser
        {
            UserId = Framework.Constants.Constants.UserConstants.InternalSystemUserId,
            UserName = "InternalSystemUser",
            IsSuperUser = true
        };
        return Actor;
    }

    /// <summary>
    /// Builds a new list on each call, holding one role entry with AccessType.All for the given
    /// object id.
    /// </summary>
    public static ACLObject AnonymousAcl(string objectId)
    {
        return new ACLObject
        {
            ObjectId = objectId,
            ACLItems = new List<ACLItem>
            {
                new()
                {
                    ObjectId = "a1238cb8-3f0b-f432-6b72-4474635d3883",
                    ObjectName = "Anonymous",
                    AccessType = Framework.Entities.Enums.AccessType.All,
                    ObjectType = Framework.Entities.Enums.ObjectType.Role,
                    ObjectCode = "Anonymous"
                }
            }
        };
    }
    
    /// <summary>
    /// Later sources override earlier keys, so each environment file overrides its base file and
    /// environment variables override all files. Every file is optional, so missing ones are
    /// skipped; an empty environment gives names like "appsettings..json".
    /// </summary>
    public static IConfigurationBuilder CreateDefaultMigrationConfigurationBuilder(this string environment)
    {
        return new ConfigurationBuilder()
            .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
            .AddJsonFile("applicationIntegration.json", optional: true, reloadOnChange: true)
            .AddJsonFile($"applicationIntegration.{environment}.json", optional: true, reloadOnChange: true)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddJsonFile($"appsettings.{environment}.json", optional: true, reloadOnChange: true)
            .AddJsonFile("connectionstring.json", optional: true, reloadOnChange: true)
            .AddJsonFile($"connectionstring.{environment}.json", optional: true, reloadOnChange: true)
            .AddJsonFile("app.json", optional: true, reloadOnChange: true)
            .AddJsonFile($"app.{environment}.json", optional: true, reloadOnChange: true)
            .AddEnvironmentVariables();
    }

    public static MigrationArgument BuildMigrationArgument(this IConfiguration configuration, string[] arguments)
    {
        // Get returns null when the section is absent, so a default instance is used before the
        // command-line arguments are applied.
        var migrationArgument = configuration.GetSection("MigrationArgument")
            .Get<MigrationArgument>() ?? new MigrationArgument();

        migrationArgument.BuildArguments(arguments);
        return migrationArgument;
    }

    public static string BuildEnvironments(this string[] arguments)
    {
        // Takes the first argument containing the marker anywhere and strips every occurrence, so
        // "Environment:Staging" gives "Staging".
        var argumentEnv = arguments.FirstOrDefault(x => x.Contains("Environment:"));
        if (!string.IsNullOrEmpty(argumentEnv))
            return argumentEnv.Replace("Environment:", string.Empty);

        return string.Empty;
    }

    public static DateTime GetEndDay(this MigrationArgument argument)
    {
        // The time of day is kept, so 2024-03-15 10:00 gives 2024-03-16 10:00.
        return argument.GetMigrationDateTime().AddDays(1);
    }

    public static DateTime GetEndMonth(this MigrationArgument argument)
    {
        var migrationDateTime = argument.GetMigrationDateTime();
        var day = migrationDateTime.Day;

        // Subtracting Day minus one lands on the 1st of the same month, so a date already on the
        // 1st is unchanged.
        var newDate = migrationDateTime.AddDays(-(day - 1));

        // Moves to the first day of the following month, keeping the time of day; 2024-03-15
        // minus 14 days becomes 2024-03-01, plus one month gives 2024-04-01.
        return newDate.AddMonths(1);
    }

    public static DateTime GetEndYear(this MigrationArgument argument)
    {
        var migrationDateTime = argument.GetMigrationDateTime();
        var day = migrationDateTime.Day;
        var month = migrationDateTime.Month;

        var newDate = migrationDateTime.AddDays(-(day - 1));

        // Rolls back to January and on to the following year; 2024-03-15 becomes 2024-03-01, then
        // 2024-01-01, and the last line gives 2025-01-01.
        newDate = newDate.AddMonths(-(month - 1));

        return newDate.AddYears(1);
    }
}

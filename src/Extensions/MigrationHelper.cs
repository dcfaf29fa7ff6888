/*
 * Static helpers for the migration host: the internal actor that migrations run as, an ACL that
 * grants the anonymous role full access, a layered configuration builder, and parsing of the
 * environment name and MigrationArgument from command-line strings. BuildMigrationArgument needs
 * an already built configuration, such as one from CreateDefaultMigrationConfigurationBuilder.
 */
using Microsoft.Extensions.Configuration;
using GALREVAN.MigrationBase.Common;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Enums;

namespace GALREVAN.MigrationBase.Extensions
{
    public static class MigrationHelper
    {
        /// <summary>
        /// Cached actor, created on first use and then returned to every caller.
        /// </summary>
        private static RequestUser _fakeActor = null;

        public static RequestUser GetMigrationRequestUser()
        {
            if (_fakeActor != null) return _fakeActor;

            // An internal system user with super-user rights; its UserName literal matches
            // MigrationConstants.InternalSystemUser.
            _fakeActor = new RequestUser()
            {
                UserId = Framework.Constants.Constants.UserConstants.InternalSystemUserId,
                UserName = "InternalSystemUser",
                IsSuperUser = true,
            };

            return _fakeActor;
        }

        /// <summary>
        /// Builds a new ACL for one object with a single entry that gives the anonymous role
        /// AccessType.All.
        /// </summary>
        public static ACLObject AnonymousAcl(string objectId)
        {
            return new ACLObject()
            {
                ObjectId = objectId,
                ACLItems = new List<ACLItem>()
                {
                    new ACLItem()
                    {
                        ObjectId = Constants.MigrationConstants.AnonymousId,
                        ObjectName = Constants.MigrationConstants.AnonymousName,
                        AccessType = AccessType.All,
                        ObjectType = ObjectType.Role,
                        ObjectCode = Constants.MigrationConstants.AnonymousName
                    }
                }
            };
        }

        /// <summary>
        /// Setup default configuration.
        /// </summary>
        public static IConfigurationBuilder CreateDefaultMigrationConfigurationBuilder(this string environment)
        {
            // Sources are added in rising priority: for the same key, an environment-specific file
            // overrides its base file, a later file overrides an earlier one, and environment
            // variables override all files. Every file is optional and is read from the
            // application's base directory, not the working directory.
            return new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("applicationIntegration.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"applicationIntegration.{environment}.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"appsettings.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"appsettings.{environment}.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"connectionstring.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"connectionstring.{environment}.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"app.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"app.{environment}.json", optional: true, reloadOnChange: true)
                .AddEnvironmentVariables();
        }

        public static MigrationArgument BuildMigrationArgument(this IConfiguration configuration, string[] arguments)
        {
            // Binding gives null when the section is absent, so the defaults are used; the
            // command-line values are then applied on top.
            var migrationArgument = configuration.GetSection(nameof(MigrationArgument)).Get<MigrationArgument>();
            migrationArgument ??= new MigrationArgument();
            migrationArgument.BuildArguments(arguments);
            return migrationArgument;
        }

        /// <summary>
        /// Build Environments from Arguments: Environment:production
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static string BuildEnvironments(this string[] arguments)
        {
            // The first argument containing "Environment:" wins, so "Environment:production" gives
            // "production"; with no match the result is an empty string.
            var environmentKeyPair = arguments.FirstOrDefault(x => x.Contains("Environment:"));
            if (!string.IsNullOrEmpty(environmentKeyPair))
                return environmentKeyPair.Replace("Environment:", string.Empty);

            return string.Empty;
        }
    }
}

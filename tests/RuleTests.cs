/*
 * Pins down the rules of the migration helpers with xUnit facts that build their input in memory
 * or in files and assert exact results. The facts cover several rules: how Key:Value command-line
 * tokens override a MigrationArgument configuration section, and how date windows and page limits
 * follow from an argument. They also cover how configuration is layered from files and environment
 * variables, and how connection factories pick a connection string by key. Further facts cover the
 * cached migration user, the anonymous ACL and small text helpers. Where both MigrationHepler and
 * Extensions.MigrationHelper offer a helper, the test loops over both, so they must agree.
 */
using System.Data;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.MigrationBase.Common;
using GALREVAN.MigrationBase.Constants;
using GALREVAN.MigrationBase.Extensions;
using GALREVAN.MigrationBase.Factory;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace GALREVAN.MigrationBase.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ArgumentTokensGoOverTheConfigurationSection()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["MigrationArgument:MinPage"] = "2",
                ["MigrationArgument:MaxPage"] = "5",
                ["MigrationArgument:PageSize"] = "10",
                ["MigrationArgument:StartDate"] = "2020-01-02",
            }).Build();
            // Tokens are laid over the section. MaxPage:7 replaces 5, PageSize:ten does not parse
            // so the configured 10 stays, MinPage keeps 2, and Environment is read separately by
            // BuildEnvironments.
            string[] arguments = { "Environment:qa", "MaxPage:7", "PageSize:ten", "MigrationType:Sync", "EndDate:2020-02-03" };

            var argument = MigrationHepler.BuildMigrationArgument(configuration, arguments);

            Assert.Equal((2, 7, 10, "Sync"), (argument.MinPage, argument.MaxPage, argument.PageSize, argument.MigrationType));
            Assert.Equal((new DateTime(2020, 1, 2), new DateTime(2020, 2, 3)), (argument.StartDate, argument.EndDate));
            Assert.Equal("qa", MigrationHepler.BuildEnvironments(arguments));
            // With no Environment token, the environment is an empty string, not null.
            Assert.Equal(string.Empty, MigrationHepler.BuildEnvironments(new[] { "MaxPage:7" }));
            // The info text puts each setting on its own CRLF-terminated line as "Name: value",
            // with the environment passed in as a line of its own.
            Assert.Contains("\r\nEnvironment: qa\r\n", argument.BuildArgumentsInfo("qa"));
            Assert.Contains("\r\nMaxPage: 7\r\n", argument.BuildArgumentsInfo("qa"));
        }

        [Fact]
        public void DateWindowsStartOnTheFirstDayOfTheNextMonthAndYear()
        {
            var endOfJanuary = new MigrationArgument { StartDate = new DateTime(2021, 1, 31), NumberDate = 0 };
            // With NumberDate 0, one day after 31 January and the first day of the next month are
            // both 1 February, and the instance and static GetEndMonth agree.
            Assert.Equal(new DateTime(2021, 2, 1), endOfJanuary.GetEndDay());
            Assert.Equal(new DateTime(2021, 2, 1), endOfJanuary.GetEndMonth());
            Assert.Equal(new DateTime(2021, 2, 1), MigrationHepler.GetEndMonth(endOfJanuary));

            // StartDate is used as is, whatever NumberDate says.
            var leapDay = new MigrationArgument { StartDate = new DateTime(2020, 2, 29) };
            // From 29 February 2020 the year window ends on 1 January 2021, the first day of the
            // next year, whether it is asked of the argument or of the static helper.
            Assert.Equal(new DateTime(2021, 1, 1), leapDay.GetEndYear());
            Assert.Equal(new DateTime(2021, 1, 1), MigrationHepler.GetEndYear(leapDay));

            var endDate = new MigrationArgument { StartDate = new DateTime(2020, 1, 1), EndDate = new DateTime(2020, 1, 10), NumberDate = 3 };
            // With an EndDate set, the migration time is EndDate minus NumberDate days, so 10
            // January minus 3 gives 7 January, and StartDate plays no part.
            Assert.Equal(new DateTime(2020, 1, 7), endDate.GetMigrationDateTime());
            // With nothing set, the result falls three days before today; only the date part is
            // compared, so a time of day in the result does not matter.
            Assert.Equal(DateTime.Today.AddDays(-3), new MigrationArgument().GetMigrationDateTime().Date);
        }

        [Fact]
        public void PageLimitRoundsUpAndOnlyLowersMaxPage()
        {
            var argument = new MigrationArgument { PageSize = 50, MaxPage = 10 };
            // 101 records at 50 a page round up to 3 pages, and MaxPage 10 is lowered to that 3.
            argument.BuildPageLimit(101);
            Assert.Equal((3, 3), (argument.TotalPages, argument.MaxPage));

            argument.MaxPage = 2;
            // A MaxPage already below the page count is kept: 2 stays 2 although there are 3
            // pages.
            argument.BuildPageLimit(101);
            Assert.Equal(2, argument.MaxPage);
        }

        [Fact]
        public void ConfigurationLayersEnvironmentFilesAndVariables()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // The files are written beside the test binary, where the test expects both builders
            // to find app.json and app.{environment}.json.
            File.WriteAllText(Path.Combine(folder, "app.json"), "{\"Layer\":{\"A\":\"base\",\"B\":\"base\",\"C\":\"base\"}}");
            File.WriteAllText(Path.Combine(folder, "app.layers.json"), "{\"Layer\":{\"B\":\"layers\",\"C\":\"layers\"}}");
            // Layer__C maps to the key Layer:C. The variable should beat both files, B should come
            // from the environment file and A only from the base file.
            System.Environment.SetEnvironmentVariable("Layer__C", "variable");
            try
            {
                // Both helper classes must layer the same way: the base file, then the file named
                // by the environment, then environment variables.
                foreach (var builder in new[] { MigrationHepler.CreateDefaultMigrationConfigurationBuilder("layers"), Extensions.MigrationHelper.CreateDefaultMigrationConfigurationBuilder("layers") })
                {
                    var configuration = builder.Build();
                    Assert.Equal(("base", "layers", "variable"), (configuration["Layer:A"], configuration["Layer:B"], configuration["Layer:C"]));
                }
            }
            finally
            {
                // Cleaning up in finally keeps the files and the variable out of later tests,
                // which share the folder and the process.
                File.Delete(Path.Combine(folder, "app.json"));
                File.Delete(Path.Combine(folder, "app.layers.json"));
                System.Environment.SetEnvironmentVariable("Layer__C", null);
            }
        }

        [Fact]
        public void ConnectionFactoriesNeedAConnectionStringForTheKey()
        {
            var connectionStrings = new Dictionary<int, string> { [1] = "Server=db;Database=one", [2] = "" };
            // Both factories take connection strings keyed by number, and the no-argument
            // CreateDbConnection uses key 1.
            var migrationFactory = new MigrationDbConnectionFactory(connectionStrings);
            var dbFactory = new DbConnectionFactory(connectionStrings);

            foreach (var connection in new[] { migrationFactory.CreateDbConnection(), dbFactory.CreateDbConnection() })
            {
                // Each factory returns a SqlConnection carrying the key's string, still closed, so
                // opening it is left to the caller.
                Assert.Equal("Server=db;Database=one", Assert.IsType<SqlConnection>(connection).ConnectionString);
                Assert.Equal(ConnectionState.Closed, connection.State);
            }

            // An empty string (key 2) and a missing key (3) both give ArgumentException, from
            // either factory.
            Assert.Throws<ArgumentException>(() => migrationFactory.CreateDbConnection(2));
            Assert.Throws<ArgumentException>(() => migrationFactory.CreateDbConnection(3));
            Assert.Throws<ArgumentException>(() => dbFactory.CreateDbConnection(2));
            Assert.Throws<ArgumentException>(() => dbFactory.CreateDbConnection(3));
        }

        [Fact]
        public void MigrationIdentityIsOneCachedSuperUserAndAnonymousAcl()
        {
            foreach (var user in new[] { MigrationHepler.GetMigrationRequestUser(), Extensions.MigrationHelper.GetMigrationRequestUser() })
            {
                // The migration user is the internal system user id, named "InternalSystemUser",
                // with super-user rights.
                Assert.Equal((Framework.Constants.Constants.UserConstants.InternalSystemUserId, "InternalSystemUser", true), (user.UserId, user.UserName, user.IsSuperUser));
            }
            // Repeated calls on one helper give the very same instance, so one cached user acts
            // everywhere.
            Assert.Same(MigrationHepler.GetMigrationRequestUser(), MigrationHepler.GetMigrationRequestUser());
            Assert.Same(Extensions.MigrationHelper.GetMigrationRequestUser(), Extensions.MigrationHelper.GetMigrationRequestUser());

            foreach (var acl in new[] { MigrationHepler.AnonymousAcl("doc-1"), Extensions.MigrationHelper.AnonymousAcl("doc-1") })
            {
                Assert.Equal("doc-1", acl.ObjectId);
                // The anonymous ACL holds exactly one item, the anonymous role with all access,
                // whose name and code are both "Anonymous".
                var item = Assert.Single(acl.ACLItems);
                Assert.Equal((MigrationConstants.AnonymousId, "Anonymous", AccessType.All, ObjectType.Role, "Anonymous"), (item.ObjectId, item.ObjectName, item.AccessType, item.ObjectType, item.ObjectCode));
            }
        }

        [Fact]
        public void TextHelpersCutReplaceAndListColumns()
        {
            // MaxLength cuts text to at most the given length, leaves shorter text alone and turns
            // null into an empty string.
            Assert.Equal("abc", "abcdef".MaxLength(3));
            Assert.Equal("ab", "ab".MaxLength(3));
            Assert.Equal(string.Empty, ((string)null).MaxLength(3));
            // Slashes become dashes and the leading and trailing ones are dropped, so "/a/b/"
            // gives "a-b".
            Assert.Equal("a-b", MigrationUtils.FolderNameBuilder("/a/b/"));
            // The column list brackets each name, puts a comma before every name but the first and
            // ends each name with CRLF.
            Assert.Equal("[Id]\r\n,[ApplicationId]\r\n,[ACL]\r\n,[MetadataContent]\r\n", Common.MigrationHelper.BuildSelectAllColumns());
        }
    }
}

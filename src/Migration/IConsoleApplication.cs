/*
 * Entry point that the host resolves and awaits to perform one migration run.
 */
namespace GALREVAN.MigrationBase.Migration
{
    public interface IConsoleApplication
    {
        Task RunAsync();
    }
}

/*
 * Bound from the MigrationDbSettings configuration section; adds no members to DBSettings.
 */
namespace GALREVAN.MigrationBase.Configuration
{
    public class MigrationDbSettings : Framework.Common.Configs.DBSettings
    {
        public MigrationDbSettings()
        {
        }
    }
}

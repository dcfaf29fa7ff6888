/*
 * Fixed identity values; AnonymousId and AnonymousName describe the role that AnonymousAcl grants.
 */
namespace GALREVAN.MigrationBase.Constants
{
    public class MigrationConstants
    {
        public const string AnonymousId = "a1238cb8-3f0b-f432-6b72-4474635d3883";
        public const string AnonymousName = "Anonymous";
        public const string InternalSystemUser = "InternalSystemUser";
    }
}

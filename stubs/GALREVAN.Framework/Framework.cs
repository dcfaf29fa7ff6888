// Stand-in for the maker's GALREVAN.Framework package, which no registry serves: only the members
// that GALREVAN.MigrationBase uses.
using System;
using System.Collections.Generic;

namespace GALREVAN.Framework.Business
{
    public class RequestUser
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public bool IsSuperUser { get; set; }
    }
}

namespace GALREVAN.Framework.Constants
{
    public static class Constants
    {
        public static class UserConstants
        {
            public static readonly Guid InternalSystemUserId = new Guid("00000000-0000-0000-0000-000000000001");
        }
    }
}

namespace GALREVAN.Framework.Common.Configs
{
    public class DBSettings
    {
        public string ConnectionString { get; set; }
    }
}

namespace GALREVAN.Framework.Entities
{
    public class ACLObject
    {
        public string ObjectId { get; set; }
        public List<ACLItem> ACLItems { get; set; }
    }

    public class ACLItem
    {
        public string ObjectId { get; set; }
        public string ObjectName { get; set; }
        public Enums.AccessType AccessType { get; set; }
        public Enums.ObjectType ObjectType { get; set; }
        public string ObjectCode { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Enums
{
    public enum AccessType
    {
        All = 0x7F
    }

    public enum ObjectType
    {
        Role
    }
}

namespace GALREVAN.Framework.Entities.Interfaces
{
    public interface IApplicationEntity
    {
        Guid ApplicationId { get; set; }
    }

    public interface IIdEntity
    {
        Guid Id { get; set; }
    }
}

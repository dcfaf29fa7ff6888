/*
 * Contract for an ordered, asynchronous yes-or-no check on one record of type T for an application
 * and user.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.MigrationBase.Interceptors
{
    public interface IBeforeMigrationInterceptor<in T>
    {
        int Order { get; }

        Task<bool> Intercept(Guid applicationId, T record, RequestUser user);
    }
}

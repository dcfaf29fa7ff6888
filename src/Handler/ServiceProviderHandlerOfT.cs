/*
 * Registers T as scoped, builds a container, resolves one T from a new scope, and keeps the
 * container so Dispose can release it; call CreateConsoleApplication before disposing, or only a
 * constructor-supplied provider is released.
 */
using System;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Console = System.Console;

namespace GALREVAN.MigrationBase.Handler
{
    public class ServiceProviderHandler<T>: IDisposable
    {
        private ServiceProvider _serviceProvider;

        public ServiceProviderHandler() {}
        public ServiceProviderHandler(ServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public T CreateConsoleApplication(IServiceCollection services)
        {
            Console.OutputEncoding = Encoding.UTF8;
            services.AddScoped(typeof(T));
            // Passing true turns on scope validation, so scoped services cannot come from the root
            // provider, which is why T is resolved through CreateScope; this also replaces any
            // provider given to the constructor.
            _serviceProvider = services.BuildServiceProvider(true);
            return _serviceProvider.CreateScope().ServiceProvider.GetRequiredService<T>();
        }

        public void Dispose()
        {
            // The null check covers the parameterless constructor when no container was built.
            _serviceProvider?.Dispose();
        }
    }
}

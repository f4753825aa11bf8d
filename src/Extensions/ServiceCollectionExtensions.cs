using AutoMapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PommaLabs.KVLite.Extensibility;
using System.Linq;

namespace Daltatra.CaravanCore.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the auto mapper.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns>IServiceCollection.</returns>
        public static IServiceCollection AddAutoMapper(this IServiceCollection services)
        {
            return services.AddAutoMapper(System.Reflection.Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Reads a configuration section with a name equal to the <typeparamref name="TConfiguration"/>
        /// type name (without 'Configuration') and registers it as a singleton instance of <typeparamref name="TConfiguration"/>
        /// to the services collection.
        /// </summary>
        /// <typeparam name="TConfiguration">configuration type</typeparam>
        /// <param name="services">Services.</param>
        /// <param name="configuration">application configuration</param>
        /// <param name="configurationSection">the loaded configuration section</param>
        /// <returns>Services collection.</returns>
        public static IServiceCollection AddConfigurationSection<TConfiguration>(
            this IServiceCollection services,
            IConfiguration configuration,
            out TConfiguration configurationSection) where TConfiguration : class, new()
        {
            configurationSection = configuration.GetConfigurationSection<TConfiguration>();

            return services.AddSingleton(configurationSection);
        }

        /// <summary>
        /// Registers the FakeClock instance for each scope.
        /// </summary>
        /// <param name="services">Services.</param>
        /// <returns>Services collection.</returns>
        public static IServiceCollection AddFakeClock(this IServiceCollection services)
        {
            services.RemoveIfExists<IClock>();

            return services.AddScoped<IClock>(x => new FakeClock(SystemClock.Instance.UtcNow));
        }

        /// <summary>
        /// Registers the SystemClock singleton instance to the services collection.
        /// </summary>
        /// <param name="services">Services.</param>
        /// <returns>Services collection.</returns>
        public static IServiceCollection AddSystemClock(this IServiceCollection services)
        {
            services.RemoveIfExists<IClock>();

            return services.AddSingleton<IClock>(SystemClock.Instance);
        }

        internal static void RemoveIfExists<TService>(this IServiceCollection services)
            where TService : class
        {
            var descriptor = services.FirstOrDefault(x => x.ServiceType == typeof(TService));
            if (descriptor != null)
            {
                services.Remove(descriptor);
            }
        }
    }
}

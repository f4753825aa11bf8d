using Microsoft.Extensions.Configuration;
using Serilog.Events;

namespace Daltatra.CaravanCore.Extensions
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        ///     Reads a configuration section with a name equal to the <typeparamref name="TConfiguration"/>
        ///     type name (without 'Configuration').
        /// </summary>
        /// <typeparam name="TConfiguration">configuration type</typeparam>
        /// <param name="configuration">application configuration</param>
        /// <returns>the configuration section</returns>
        public static TConfiguration GetConfigurationSection<TConfiguration>(this IConfiguration configuration) where TConfiguration : class, new()
        {
            var sectionName = typeof(TConfiguration).Name.Replace("Configuration", string.Empty);
            return configuration.GetSection(sectionName).Get<TConfiguration>();
        }

        /// <summary>
        /// Gets the loglevel for the specified source, or defaults to <see cref="LogEventLevel.Verbose"/>.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="source">The source.</param>
        /// <returns>LogLevel.</returns>
        public static LogEventLevel GetLogLevelFromSource(this IConfiguration configuration, string source)
        {
            var loggingSectionDefaults = configuration.GetSection("Logging:LogLevel");
            if (!loggingSectionDefaults.Exists())
            {
                return LogEventLevel.Verbose;
            }
            return loggingSectionDefaults.GetValue<LogEventLevel>(source, LogEventLevel.Verbose);
        }
    }
}

using AspNetCore.Authentication.ApiKey;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Daltatra.CaravanCore.Services.ApiKeyProviders
{
    /// <summary>
    /// Validates API keys against the "ApiKeys" configuration section, one entry per owner:
    /// <c>"ApiKeys": { "&lt;owner&gt;": "&lt;key&gt;" }</c>.
    /// </summary>
    public class ConfigurationApiKeyProvider : IApiKeyProvider
    {
        private readonly IConfiguration _configuration;

        public ConfigurationApiKeyProvider(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <inheritdoc/>
        public Task<string> GetOwnerAsync(string key)
        {
            var entry = _configuration.GetSection("ApiKeys").GetChildren()
                .FirstOrDefault(x => string.Equals(x.Value, key, StringComparison.Ordinal));
            return Task.FromResult(entry?.Key);
        }
    }
}

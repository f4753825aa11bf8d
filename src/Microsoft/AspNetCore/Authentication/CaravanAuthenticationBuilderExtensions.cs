/*
 * Registers two API key authentication schemes on the builder, one reading the key from a request
 * header and one from a query parameter, both validated by ConfigurationApiKeyProvider and sharing
 * the caller's realm; the builder is returned for further chaining.
 */
using AspNetCore.Authentication.ApiKey;
using Daltatra.CaravanCore.Services.ApiKeyProviders;
using System;
using static AspNetCore.Authentication.ApiKey.ApiKeyExtensions;

namespace Microsoft.AspNetCore.Authentication
{
    /// <summary>
    /// Provides extensions to customize authentication.
    /// </summary>
    public static class CaravanAuthenticationBuilderExtensions
    {
        /// <summary>
        /// Adds API key headers detection.
        /// </summary>
        public static AuthenticationBuilder AddApiKeyAuthentication(
            this AuthenticationBuilder builder,
            string realm
            )
        {
            // The check runs before anything is registered, so a bad realm leaves the builder
            // unchanged.
            if (string.IsNullOrWhiteSpace(realm))
                throw new ArgumentException("Realm cannot be null, empty or blank", nameof(realm));

            // Each registration returns the builder, which allows the chain; since ASP.NET Core
            // rejects duplicate scheme names, calling this method twice on one builder throws.
            return builder
                .AddApiKeyInHeader<ConfigurationApiKeyProvider>("ApiKeyInHeader", options =>
                {
                    // Configure Headers validation. "X-Api-Key" by default.
                    options.Realm = realm;
                    options.KeyName = "X-Api-Key";
                    options.IgnoreAuthenticationIfAllowAnonymous = true;
                })
                .AddApiKeyInQueryParams<ConfigurationApiKeyProvider>("ApiKeyInQueryParameter", options =>
                {
                    // Configure Query Param validation. "apiKey" by default.
                    options.Realm = realm;
                    options.KeyName = "apiKey";
                    options.IgnoreAuthenticationIfAllowAnonymous = true;
                });
        }
    }
}

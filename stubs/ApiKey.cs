// Stand-in for the package AspNetCore.Authentication.ApiKey, which is not served here: API key schemes
// on ASP.NET Core's own authentication, with only the members the library calls.
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace AspNetCore.Authentication.ApiKey
{
    /// <summary>
    /// Looks up the owner of an API key; null when the key is unknown.
    /// </summary>
    public interface IApiKeyProvider
    {
        /// <summary>
        /// The package's provider has ProvideAsync instead, returning an IApiKey with key, owner
        /// name and claims; this stub returns only the owner.
        /// </summary>
        Task<string> GetOwnerAsync(string key);
    }

    /// <summary>
    /// The stub never validates these options, while the package throws when KeyName is empty, or
    /// Realm is empty without the header suppressed.
    /// </summary>
    public class ApiKeyOptions : AuthenticationSchemeOptions
    {
        public string Realm { get; set; }

        public string KeyName { get; set; }

        public bool IgnoreAuthenticationIfAllowAnonymous { get; set; }
    }

    public static class ApiKeyExtensions
    {
        public static AuthenticationBuilder AddApiKeyInHeader<TProvider>(this AuthenticationBuilder builder, string authenticationScheme, Action<ApiKeyOptions> configureOptions)
            where TProvider : class, IApiKeyProvider
        {
            builder.Services.TryAddTransient<TProvider>();
            return builder.AddScheme<ApiKeyOptions, ApiKeyHandler<TProvider>>(authenticationScheme, configureOptions);
        }

        public static AuthenticationBuilder AddApiKeyInQueryParams<TProvider>(this AuthenticationBuilder builder, string authenticationScheme, Action<ApiKeyOptions> configureOptions)
            where TProvider : class, IApiKeyProvider
        {
            builder.Services.TryAddTransient<TProvider>();
            return builder.AddScheme<ApiKeyOptions, ApiKeyInQueryParamsHandler<TProvider>>(authenticationScheme, configureOptions);
        }
    }

    /// <summary>
    /// Reads the key from the request header named <see cref="ApiKeyOptions.KeyName"/>.
    /// </summary>
    public class ApiKeyHandler<TProvider> : AuthenticationHandler<ApiKeyOptions>
        where TProvider : IApiKeyProvider
    {
        private readonly TProvider _provider;

        public ApiKeyHandler(IOptionsMonitor<ApiKeyOptions> options, ILoggerFactory logger, UrlEncoder encoder, TProvider provider)
            : base(options, logger, encoder)
        {
            _provider = provider;
        }

        protected virtual string ReadKey() => Request.Headers[Options.KeyName];

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (Options.IgnoreAuthenticationIfAllowAnonymous && Context.GetEndpoint()?.Metadata.GetMetadata<IAllowAnonymous>() != null)
            {
                return AuthenticateResult.NoResult();
            }

            var key = ReadKey();
            if (string.IsNullOrEmpty(key))
            {
                return AuthenticateResult.NoResult();
            }

            var owner = await _provider.GetOwnerAsync(key).ConfigureAwait(false);
            if (owner == null)
            {
                return AuthenticateResult.Fail("Invalid API key.");
            }

            // Only a Name claim is built here; the package also adds a NameIdentifier claim and
            // the provider's claims.
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, owner) }, Scheme.Name);
            return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name));
        }

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            Response.StatusCode = StatusCodes.Status401Unauthorized;
            Response.Headers.Append("WWW-Authenticate", $"{Scheme.Name} realm=\"{Options.Realm}\"");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reads the key from the query parameter named <see cref="ApiKeyOptions.KeyName"/>.
    /// </summary>
    public class ApiKeyInQueryParamsHandler<TProvider> : ApiKeyHandler<TProvider>
        where TProvider : IApiKeyProvider
    {
        public ApiKeyInQueryParamsHandler(IOptionsMonitor<ApiKeyOptions> options, ILoggerFactory logger, UrlEncoder encoder, TProvider provider)
            : base(options, logger, encoder, provider)
        {
        }

        protected override string ReadKey() => Request.Query[Options.KeyName];
    }
}

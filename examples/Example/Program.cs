// A service that uses the library: API keys from configuration, an open health check and one endpoint behind a key.
using Daltatra.CaravanCore;
using Daltatra.CaravanCore.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using PommaLabs.KVLite.Extensibility;
using System.Security.Claims;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddAuthentication().AddApiKeyAuthentication("Example");
builder.Services.AddAuthorization(options => options.DefaultPolicy =
    new AuthorizationPolicyBuilder("ApiKeyInHeader", "ApiKeyInQueryParameter").RequireAuthenticatedUser().Build());
builder.Services.AddHealthChecks();
builder.Services.AddSystemClock();
builder.Services.AddHttpContextAccessor();

var app = builder.Build();
app.MapHealthChecks(Constants.HealthChecksEndpoint);
app.MapGet("/whoami", (ClaimsPrincipal user, IClock clock, IHttpContextAccessor accessor) =>
    new { user = user.Identity.Name, utcNow = clock.UtcNow, baseUrl = accessor.GetRequestBaseUrl() }).RequireAuthorization();
app.Run();

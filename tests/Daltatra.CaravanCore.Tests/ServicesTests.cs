/*
 * Runs API key authentication end to end on an in-memory test server. Also checks that the
 * telemetry filter drops only health check requests.
 */
using Daltatra.CaravanCore.Services.TelemetryInitializers;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using Xunit;

namespace Daltatra.CaravanCore.Tests
{
    public class ServicesTests
    {
        [Fact]
        public async Task AddApiKeyAuthentication_AcceptsConfiguredKeysInHeaderOrQuery()
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            // Keys sit under ApiKeys:<owner>, and the owner comes back as the identity name from
            // /me.
            builder.Configuration.AddInMemoryCollection(new Dictionary<string, string> { ["ApiKeys:alice"] = "key-a", ["ApiKeys:bob"] = "key-b" });
            builder.Services.AddAuthentication().AddApiKeyAuthentication("caravan");
            // The default policy accepts either scheme, so these names must match the schemes
            // AddApiKeyAuthentication registers.
            builder.Services.AddAuthorization(o => o.DefaultPolicy = new AuthorizationPolicyBuilder("ApiKeyInHeader", "ApiKeyInQueryParameter").RequireAuthenticatedUser().Build());
            await using var app = builder.Build();
            app.MapGet("/me", (ClaimsPrincipal user) => user.Identity.Name).RequireAuthorization();
            await app.StartAsync();
            var client = app.GetTestClient();

            // The test expects X-Api-Key as header name and apiKey as query parameter name.
            client.DefaultRequestHeaders.Add("X-Api-Key", "key-a");
            Assert.Equal("alice", await client.GetStringAsync("/me"));
            // Clearing the header leaves the next request authenticated by the query string alone.
            client.DefaultRequestHeaders.Clear();
            Assert.Equal("bob", await client.GetStringAsync("/me?apiKey=key-b"));
            // An unknown key fails authentication, so the challenge answers 401 with the realm
            // taken from the registration name.
            var refused = await client.GetAsync("/me?apiKey=wrong");
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Contains("realm=\"caravan\"", refused.Headers.WwwAuthenticate.ToString());

            // A whitespace-only name is refused at registration.
            Assert.Throws<ArgumentException>(() => new ServiceCollection().AddAuthentication().AddApiKeyAuthentication(" "));
        }

        private sealed class Recorder : ITelemetryProcessor
        {
            public int Count { get; private set; }
            /// <summary>
            /// Counts items that reach it, acting as the next processor in the chain.
            /// </summary>
            public void Process(ITelemetry item) => Count++;
        }

        [Theory]
        [InlineData("/health", 0)]
        [InlineData("/orders", 1)]
        public void HealthCheckFilter_DropsOnlyHealthCheckTelemetry(string path, int passed)
        {
            var context = new DefaultHttpContext();
            context.Request.Path = path;
            var next = new Recorder();

            // The filter reads the path from the accessor: /health is dropped (0), /orders passed
            // on once (1).
            new HealthCheckFilter(next, new HttpContextAccessor { HttpContext = context }).Process(new RequestTelemetry());

            Assert.Equal(passed, next.Count);
        }
    }
}

using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Http;
using System;

namespace Daltatra.CaravanCore.Services.TelemetryInitializers
{
    /// <summary>
    /// Telemetry processor filter to strip out health check requests from the published telemetry
    /// </summary>
    public sealed class HealthCheckFilter : ITelemetryProcessor
    {
        /// <summary>
        /// The <see cref="IHttpContextAccessor"/>.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// The Global TelemetryProcessor chain.
        /// </summary>
        private readonly ITelemetryProcessor _next;

        /// <summary>
        /// Initializes a new instance of the <see cref="HealthCheckFilter"/> class.
        /// </summary>
        /// <param name="next">TelemetryProcessor to call into</param>
        /// <param name="httpContextAccessor">The <see cref="IHttpContextAccessor"/>.</param>
        public HealthCheckFilter(ITelemetryProcessor next, IHttpContextAccessor httpContextAccessor)
        {
            this._next = next;
            this._httpContextAccessor = httpContextAccessor;
        }

        /// <inheritdoc/>
        public void Process(Microsoft.ApplicationInsights.Channel.ITelemetry item)
        {
            if (!string.Equals(this._httpContextAccessor.HttpContext?.Request?.Path.ToString(), Constants.HealthChecksEndpoint, StringComparison.OrdinalIgnoreCase))
            {
                this._next.Process(item);
            }
        }
    }
}

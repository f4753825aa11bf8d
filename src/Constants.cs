/*
 * Holds the request path the health check telemetry filter matches.
 */
namespace Daltatra.CaravanCore
{
	public static class Constants
	{
		public const string HealthChecksEndpoint = "/health";
	}
}

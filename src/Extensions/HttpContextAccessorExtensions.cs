using Microsoft.AspNetCore.Http;

namespace Daltatra.CaravanCore.Extensions
{
    public static class HttpContextAccessorExtensions
    {
        /// <summary>
        /// Gets the base URL from the request in the form of { scheme }://{ host }.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        /// <returns>Url from Request.</returns>
        public static string GetRequestBaseUrl(this IHttpContextAccessor httpContextAccessor)
        {
            var request = httpContextAccessor.HttpContext?.Request;
            if (request == null)
            {
                return null;
            }

            return $"{request.Scheme}://{request.Host}";
        }
    }
}

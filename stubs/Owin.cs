// Stand-in for Owin, Microsoft.AspNet.WebApi.Owin and Microsoft.Owin.Cors, which NuGet does not serve here.
// An app is a chain of HTTP message handlers that ends in Web API's own HttpServer.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Owin.Cors;

namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(DelegatingHandler handler);
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            return app.Use(new HttpServer(configuration));
        }

        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(new AllowAllCorsHandler());
        }
    }
}

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static CorsOptions AllowAll { get; } = new CorsOptions();
    }

    // Allows every origin, method and header: answers a preflight itself and marks each answer to a cross-origin request.
    internal class AllowAllCorsHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!request.Headers.TryGetValues("Origin", out IEnumerable<string> origin))
            {
                return await base.SendAsync(request, cancellationToken);
            }

            HttpResponseMessage response;
            if (request.Method == HttpMethod.Options && request.Headers.TryGetValues("Access-Control-Request-Method", out IEnumerable<string> method))
            {
                response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Headers.TryAddWithoutValidation("Access-Control-Allow-Methods", method);
                if (request.Headers.TryGetValues("Access-Control-Request-Headers", out IEnumerable<string> headers))
                {
                    response.Headers.TryAddWithoutValidation("Access-Control-Allow-Headers", headers);
                }
            }
            else
            {
                response = await base.SendAsync(request, cancellationToken);
            }

            response.Headers.TryAddWithoutValidation("Access-Control-Allow-Origin", origin.First());
            return response;
        }
    }
}

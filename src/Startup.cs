/*
 * Builds the Web API pipeline for the OWIN host. It chooses printer implementations in a Unity
 * container based on the app config and routes controllers by their attributes. It also drops the
 * XML formatters and sets camelCase JSON names. Program calls Configuration from WebApp.Start,
 * passing the config it built from the command line.
 */
using System.Linq;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Web.Http;
using Newtonsoft.Json.Serialization;
using Owin;
using Unity;
using Unity.AspNet.WebApi;
using ZebraPrintServer.PrinterConnector;
using ZebraPrintServer.Services;

namespace ZebraPrintServer
{
    public class Startup
    {
        // This code configures Web API.
        public void Configuration(IAppBuilder appBuilder, IAppConfig appConfig)
        {
            var httpConfig = new HttpConfiguration();

            var container = new UnityContainer();

            if(appConfig.UseDummyPrinter)
            {
                // Singleton registrations mean every request shares one connector instance; the
                // dummy needs no utils registration.
                container.RegisterSingleton<IPrinterConnector, DummyPrinterConnector>();
            }
            else
            {
                container.RegisterSingleton<IPrinterConnector, ZebraPrinterConnector>();
                container.RegisterSingleton<IZebraPrinterConnectorUtils, ZebraPrinterConnectorUtils>();
            }

            container.RegisterSingleton<IAppVersionService, AppVersionService>();

            httpConfig.DependencyResolver = new UnityDependencyResolver(container);

            httpConfig.MapHttpAttributeRoutes();

            // Matches are collected with ToList first because the formatter collection cannot be
            // changed while it is being enumerated. Afterwards, content negotiation picks only
            // among the formatters that remain.
            var xmlTypes = httpConfig.Formatters.Where(x => x.SupportedMediaTypes.Any(y => y.MediaType == "application/xml" || y.MediaType == "text/xml")).ToList();
            foreach (var type in xmlTypes)
            {
                httpConfig.Formatters.Remove(type);
            }
            // With camelCase, for example, ErrorMsg serializes as errorMsg and VersionInfo.Major
            // as major.
            httpConfig.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            // For testing, allow cross origin requests
            appBuilder.UseCors(Microsoft.Owin.Cors.CorsOptions.AllowAll);

            // Finishes route and service setup before the middleware begins serving requests.
            httpConfig.EnsureInitialized();
            appBuilder.UseWebApi(httpConfig);
        }
    }
}

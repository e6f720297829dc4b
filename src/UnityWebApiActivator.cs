using System.Web.Http;
using Unity.AspNet.WebApi;
using ZebraPrintServer;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(UnityWebApiActivator), "Start")]
[assembly: WebActivatorEx.ApplicationShutdownMethod(typeof(UnityWebApiActivator), "Shutdown")]

namespace ZebraPrintServer
{
    /// <summary>Provides the bootstrapping for integrating Unity with WebApi when it is hosted in ASP.NET</summary>
    public static class UnityWebApiActivator
    {
        /// <summary>Integrates Unity when the application starts.</summary>
        public static void Start() 
        {
            // Sets the resolver on GlobalConfiguration; the self-hosted Startup assigns its own
            // resolver to a separate HttpConfiguration.
            var resolver = new UnityDependencyResolver(UnityConfig.Container);
    
            GlobalConfiguration.Configuration.DependencyResolver = resolver;
        }
    
        /// <summary>Disposes the Unity container when the application is shut down.</summary>
        public static void Shutdown()
        {
            // Reading Container here builds the container if Start never ran.
            UnityConfig.Container.Dispose();
        }
    }
}

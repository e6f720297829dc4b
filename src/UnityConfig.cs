using System;
using Unity;

namespace ZebraPrintServer
{
    public static class UnityConfig
    {
        /// <summary>
        /// Built lazily on the first read of Container, then reused for the rest of the process.
        /// </summary>
        private static Lazy<IUnityContainer> container = new Lazy<IUnityContainer>(() =>
        {
            var container = new UnityContainer();
            RegisterTypes(container);
            return container;
        });

        // Exposes the container, so it can be used by the activators via dependency resolver.
        public static IUnityContainer Container => container.Value;

        /// <summary>
        /// Registrations added here apply to the lazily built container.
        /// </summary>
        public static void RegisterTypes(IUnityContainer container)
        {
        }
    }
}

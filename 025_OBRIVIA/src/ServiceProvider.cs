using System;

namespace OBRIVIA
{
    /// <summary>
    /// The program's service provider, published by the start (Program.cs) for the code that
    /// resolves services statically instead of by injection.
    /// </summary>
    public static class ServiceProvider
    {
        public static IServiceProvider Provider { get; private set; }

        public static void Initialize(IServiceProvider serviceProvider)
        {
            Provider = serviceProvider;
        }

        /// <summary>
        /// Null when the provider is not initialized or the service is not registered.
        /// </summary>
        public static object GetService(Type serviceType)
        {
            return Provider?.GetService(serviceType);
        }
    }
}

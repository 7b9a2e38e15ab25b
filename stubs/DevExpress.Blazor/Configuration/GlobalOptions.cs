// Stand-in for DevExpress Blazor (a commercial component library not served here): the options
// set at start-up and their registration.
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.Blazor.Configuration
{
    /// <summary>Options for all the components, set once in AddDevExpressBlazor.</summary>
    public class GlobalOptions
    {
        /// <summary>Bootstrap version the markup targets; the stand-in writes Bootstrap 5 markup.</summary>
        public BootstrapVersion BootstrapVersion { get; set; } = BootstrapVersion.v5;

        /// <summary>Size of the controls; the stand-in draws Bootstrap's normal size.</summary>
        public SizeMode SizeMode { get; set; } = SizeMode.Medium;
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the components' services: the GlobalOptions, configured by the given action,
        /// as a singleton that the components can inject.
        /// </summary>
        public static IServiceCollection AddDevExpressBlazor(this IServiceCollection services, Action<GlobalOptions> configure = null)
        {
            var options = new GlobalOptions();
            configure?.Invoke(options);
            services.AddSingleton(options);
            return services;
        }
    }
}

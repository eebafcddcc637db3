// Stand-in registration for the outside packages: AddTelerikBlazor (Telerik UI for Blazor) and AddStandInPackages,
// the one call that registers every stand-in service.
namespace Microsoft.Extensions.DependencyInjection
{
    public static class StandInPackagesServiceCollectionExtensions
    {
        /// <summary>The Telerik stand-ins need no services; kept so start-up reads as with the real package.</summary>
        public static IServiceCollection AddTelerikBlazor(this IServiceCollection services) => services;

        /// <summary>Telerik, the console analytics and the wallet. Fluxor is the app's own call: it must scan
        /// this assembly too, e.g. <c>o.ScanAssemblies(typeof(Program).Assembly, typeof(MediaQueryState).Assembly)</c>.</summary>
        public static IServiceCollection AddStandInPackages(this IServiceCollection services)
            => services.AddTelerikBlazor().AddStandInAnalytics().AddStandInWeb3Modal();
    }
}

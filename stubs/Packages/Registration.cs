// Stand-in registration for the outside packages: AddStandInPackages, the one call that registers every stand-in service.
namespace Microsoft.Extensions.DependencyInjection
{
    public static class StandInPackagesServiceCollectionExtensions
    {
        /// <summary>The console analytics and the wallet. Fluxor is the app's own call: it must scan
        /// this assembly too, e.g. <c>o.ScanAssemblies(typeof(Program).Assembly, typeof(MediaQueryState).Assembly)</c>.</summary>
        public static IServiceCollection AddStandInPackages(this IServiceCollection services)
            => services.AddStandInAnalytics().AddStandInWeb3Modal();
    }
}

using Blazored.LocalStorage;
using Blazor_Web3Modal;
using PinguApps.BlazorComponents.Stores;

namespace ZenmeLin.BlazorWasm;

/// <summary>
/// Everything the app's components and handlers are injected with; Program and the tests both call it.
/// </summary>
public static class AppServices
{
    public static IServiceCollection AddAppServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<IEthChainConfig>(configuration.GetSection("EthChainConfig").Get<EthChainConfig>()!);
        services.AddApiClients();
        services.AddScoped<ITransactionHandler, TransactionHandler>();
        services.AddScoped<IWalletHandler, WalletHandler>();
        services.AddBlazoredLocalStorage();
        services.AddStandInPackages();
        services.AddFluxor(options => options.ScanAssemblies(typeof(AppServices).Assembly, typeof(MediaQueryState).Assembly));
        return services;
    }
}

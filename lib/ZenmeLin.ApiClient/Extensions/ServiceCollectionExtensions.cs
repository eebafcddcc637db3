using Microsoft.Extensions.DependencyInjection;

namespace ZenmeLin.ApiClient.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>Registers the four API clients over the HttpClient registered in DI, sharing one ApiCredentials.</summary>
    public static IServiceCollection AddApiClients(this IServiceCollection services)
    {
        services.AddSingleton<ApiCredentials>();
        services.AddScoped<IApiClient, PublicApiClient>();
        services.AddScoped<IAuthenticatedApiClient, AuthenticatedApiClient>();
        services.AddScoped<IAdminUsersApiClient, AdminUsersApiClient>();
        services.AddScoped<IAdminContentApiClient, AdminContentApiClient>();
        return services;
    }
}

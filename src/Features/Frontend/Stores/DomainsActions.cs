/*
 * Actions that the domain reducers apply to DomainsState.
 */
namespace ZenmeLin.BlazorWasm.Features.Frontend.Stores.DomainsActions;

public record SetEnsApproved(bool EnsApproved);
public record SetList(List<DomainInfo> Domains);
public record ClearList();

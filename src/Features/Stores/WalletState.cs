/*
 * An immutable wallet snapshot that WalletReducers replace as a whole. Until set, its fields hold
 * their type defaults: false, null, 0 or the enum's zero value.
 */
using ZenmeLin.Common.Enums;

namespace ZenmeLin.BlazorWasm.Features.Stores;

public record WalletState
{
    public bool Enabled { get; init; }
    public bool Signed { get; init; }
    public string? SelectedAccount { get; init; }
    public string? SelectedAccountPrettyName { get; init; }
    public long SelectedChain { get; init; }
    public AccessLevel AccessLevel { get; init; }
    public AuthenticationInformation? AuthenticationInformation { get; init; }
}

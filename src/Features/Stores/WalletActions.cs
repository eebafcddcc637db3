/*
 * Immutable action records for the wallet store. Optional parameters default to null, so these
 * actions can be dispatched without them.
 */
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;

namespace ZenmeLin.BlazorWasm.Features.Stores.WalletActions;

public record SetEnabled(bool Enabled, string? SelectedAccount = null);
public record SetSelectedAccount(string? SelectedAccount);
public record SetSelectedAccountPrettyName(string? SelectedAccountPrettyName);
public record SetSigned(bool Signed, AuthenticationInformation? AuthenticationInformation = null);
public record SetAccessLevel(AccessLevel AccessLevel);
public record SetSelectedChain(long SelectedChain);
public record ClearAccount();
public record Authenticated();
public record FailedAuthentication(string Message);

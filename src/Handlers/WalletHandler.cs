/*
 * Connects the Web3Modal wallet interop to the Fluxor wallet store and to browser localStorage.
 * Interop events and query results become WalletActions, so the store follows account and chain
 * changes. Authentication has the wallet sign a timestamped challenge and recovers the signer's
 * address from the signature. The challenge and signature are cached in localStorage per account;
 * Authenticate reuses the pair while it is still valid, and Disconnect deletes it. Public
 * operations report exceptions as a failed Web3Result carrying the message, except SignChallenge,
 * which lets them propagate.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Blazor_Web3Modal;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.Common;
using ZenmeLin.Common.Constants;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Handlers;
using Fluxor;
using Microsoft.JSInterop;
using Nethereum.Signer;
using WalletActions = ZenmeLin.BlazorWasm.Features.Stores.WalletActions;

namespace ZenmeLin.BlazorWasm.Handlers;

public class WalletHandler : IWalletHandler
{
    private readonly IWeb3ModalInterop _web3ModalInterop;
    private readonly IDispatcher       _dispatcher;
    private readonly IState<WalletState> _walletState;
    private readonly IEthChainConfig   _ethChainConfig;
    private readonly IJSRuntime        _jsRuntime;

    public WalletHandler(IWeb3ModalInterop web3ModalInterop, IDispatcher dispatcher, IState<WalletState> walletState, IEthChainConfig ethChainConfig, IJSRuntime jSRuntime)
    {
        _web3ModalInterop =  web3ModalInterop;
        _dispatcher       =  dispatcher;
        _walletState      =  walletState;
        _ethChainConfig   =  ethChainConfig;
        _jsRuntime        =  jSRuntime;
        // These subscriptions turn account and network changes made in the wallet into store
        // actions.
        _web3ModalInterop.AccountChanged += OnAccountChanged;
        _web3ModalInterop.NetworkChanged += OnNetworkChanged;
        _web3ModalInterop.TransactionMined += OnTransactionMined;
    }

    private void OnTransactionMined(object? sender, TransactionMinedEventArgs e)
    {
    }

    private void OnNetworkChanged(object? sender, NetworkChangedEventArgs e)
    {
        if (e.NetworkState is not null) // Null when disconnected
        {
            _dispatcher.Dispatch(new WalletActions.SetSelectedChain(e.NetworkState.Id));
        }
    }

    private void OnAccountChanged(object? sender, AccountChangedEventArgs e)
    {
        // Enabled is true only when an account state exists and has a non-null address; otherwise
        // SetEnabled(false, null) is dispatched.
        _dispatcher.Dispatch(new WalletActions.SetEnabled(e.AccountState is {Address: not null}, e.AccountState?.Address));
    }

    public async Task<Web3Result> OpenModal()
    {
        try
        {
            await _web3ModalInterop.OpenModal();
            return new Web3Result(true);
        }
        catch (Exception e)
        {
            return new Web3Result(false) {ErrorMessage = e.Message};
        }
    }
    
    public async Task<Web3Result> Disconnect()
    {
        try
        {
            var account = _walletState.Value.SelectedAccount;
            // The cache keys include the account, so with no selected account there is nothing to
            // remove. Removing them makes the next Authenticate for this account request a new
            // signature.
            if (! string.IsNullOrEmpty(account))
            {
                await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", $"Auth-{account}-Challenge");
                await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", $"Auth-{account}-Signature");
            }
            await _web3ModalInterop.Disconnect();
            // ClearAccount is dispatched only after the wallet disconnect succeeds; if that call
            // throws, the store keeps the account.
            _dispatcher.Dispatch(new WalletActions.ClearAccount());
            return new Web3Result(true);
        }
        catch (Exception e)
        {
            return new Web3Result(false) {ErrorMessage = e.Message};
        }
    }

    /// <summary>
    /// Gets the currently selected address
    /// </summary>
    /// <returns>The current address or null if the wallet is not connected</returns>
    public async Task<Web3Result<string>> GetSelectedAddress()
    {
        try
        {
            var accountState = await _web3ModalInterop.GetAccountState();
            if (accountState.Success) {
                // The store receives the address before it is returned, which keeps WalletState in
                // step with the wallet.
                _dispatcher.Dispatch(new WalletActions.SetSelectedAccount(accountState.Result.Address));
                return new Web3Result<string>(true) {Result = accountState.Result.Address};
            }
            // Throwing lets the catch below turn the interop's error text into a failed result.
            throw new Exception(accountState.Error);
        }
        catch (Exception e)
        {
            return new Web3Result<string>(false) {ErrorMessage = e.Message};
        }
    }

    /// <summary>
    /// Returns the currently selected chain.
    /// </summary>
    /// <returns></returns>
    public async Task<Web3Result<long>> GetSelectedChain()
    {
        try
        {
            var networkState = await _web3ModalInterop.GetNetworkState();
            // A successful response with a null Result is not accepted; it falls through to the
            // error paths.
            if (networkState is {Success: true, Result: not null})
            {
                _dispatcher.Dispatch(new WalletActions.SetSelectedChain(networkState.Result.Id));
                return new Web3Result<long>(true) {Result = networkState.Result.Id};
            }
            
            if (networkState.IsErrored)
                throw new Exception(networkState.Error);
            
            throw new Exception("Unknown error getting selected chain");
        }
        catch (Exception e)
        {
            return new Web3Result<long>(false) {ErrorMessage = e.Message};
        }
    }

    public async Task<Web3Result> SwitchChain(int? chainId = null)
    {
        try
        {
            // A null chainId falls back to the configured chain, so SwitchChain() moves the wallet
            // to that network.
            await _web3ModalInterop.SwitchChain(chainId ?? _ethChainConfig.ChainId);
            return new Web3Result(true);
        }
        catch (Exception e)
        {
            return new Web3Result(false) {ErrorMessage = e.Message};
        }
    }

    public async Task<Web3Result<AuthenticationInformation>> Authenticate(string? overrideAccount)
    {
        try
        {
            // When overrideAccount is given, it takes precedence over the store's SelectedAccount.
            var currentAccount = overrideAccount ?? _walletState.Value.SelectedAccount;
            // Try to get an existing authorization response
            var challenge = await _jsRuntime.InvokeAsync<string?>("localStorage.getItem", $"Auth-{currentAccount}-Challenge");
            var signature = await _jsRuntime.InvokeAsync<string?>("localStorage.getItem", $"Auth-{currentAccount}-Signature");
            // The cached pair is reused only if both entries exist, the challenge contains
            // Authentication.Message, and the recovered signer matches the account, ignoring case.
            // RecoverAccount also rejects challenges that are older than ChallengeValidity, so an
            // expired pair falls through to a new signature request.
            if (challenge != null && signature != null)
            {
                if (challenge.Contains(Authentication.Message))
                {
                    if (string.Equals(RecoverAccount(challenge, signature), currentAccount, StringComparison.OrdinalIgnoreCase))
                    {
                        var cachedAuthInfo = new AuthenticationInformation(true, currentAccount, challenge, signature);
                        return new Web3Result<AuthenticationInformation>(true) { Result = cachedAuthInfo };
                    }
                }
            }
            
            // Request new sign and validate
            var authInfo = await SignChallenge(currentAccount);
            // A mismatch still produces a successful Web3Result. Callers must check
            // Result.IsAuthenticated, and in that case the store's account is cleared.
            if (authInfo.IsAuthenticated)
            {
                _jsRuntime.InvokeVoidAsync("localStorage.setItem", $"Auth-{currentAccount}-Challenge", authInfo.Challenge);
                _jsRuntime.InvokeVoidAsync("localStorage.setItem", $"Auth-{currentAccount}-Signature", authInfo.Signature);   
            }
            else
            {
                _dispatcher.Dispatch(new WalletActions.ClearAccount());
            }
            return new Web3Result<AuthenticationInformation>(true) { Result = authInfo };
        }
        catch (Exception e)
        {
            // Any exception, such as a signing error from SignChallenge or a cached challenge that
            // cannot be parsed, also clears the account.
            _dispatcher.Dispatch(new WalletActions.ClearAccount());
            return new Web3Result<AuthenticationInformation>(false) { ErrorMessage = e.Message };
        }
    }

    /// <summary>
    /// Returns an authenticated result with the checksummed address only when the recovered signer
    /// equals address, ignoring case; otherwise it returns an all-null result. A custom message
    /// that lacks Authentication.Message never authenticates, because RecoverAccount returns null
    /// for it.
    /// </summary>
    public async Task<AuthenticationInformation> SignChallenge(string address, string? message = null)
    {
        var challenge = GetNewChallenge(message);
        var signingResult = await _web3ModalInterop.SignMessage(challenge);
        if (signingResult.IsErrored)
            throw new Exception(signingResult.Error);
        var signature = signingResult.Result;
        var recoveredAccount = RecoverAccount(challenge, signature);
        if (string.Equals(recoveredAccount, address, StringComparison.OrdinalIgnoreCase))
        {
            return new AuthenticationInformation(true, Utils.ToChecksumAddress(recoveredAccount), challenge, signature);
        }
        return new AuthenticationInformation(false, null, null, null);
    }

    private string GetNewChallenge(string? message = null)
    {
        message ??= Authentication.Message;
        // The "u" format writes UTC time as yyyy-MM-dd HH:mm:ssZ, which is exactly 20 characters,
        // and RecoverAccount parses those 20 characters back.
        return $"{DateTime.UtcNow:u}\n{message}";
    }

    private string? RecoverAccount(string challenge, string signature)
    {
        if (! challenge.Contains(Authentication.Message))
            return null;
        // A challenge shorter than 20 characters, or one with a malformed prefix, makes this line
        // throw instead of returning null.
        var signTime = DateTime.Parse(challenge[..20], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        var delta = DateTime.UtcNow - signTime;
        // For example, if ChallengeValidity were one hour, a challenge signed 90 minutes ago would
        // be rejected. A delta exactly equal to the validity period also counts as expired.
        if (delta >= Authentication.ChallengeValidity)
            return null;
        var signer = new EthereumMessageSigner();
        // Recovers the address that signed the UTF-8 challenge as an Ethereum personal message;
        // callers compare this address with the expected account.
        return signer.EncodeUTF8AndEcRecover(challenge, signature);
    }
}

// Stand-in for Blazor_Web3Modal: the browser wallet and its connect modal, in C#, holding one key in localStorage
// and sending signed transactions to the API stand-in's chain endpoint (/chain/sendRawTransaction).
using System.Net.Http.Json;
using System.Numerics;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Signer;

namespace Blazor_Web3Modal
{
    public class AccountState
    {
        public string? Address { get; set; }
    }

    public class NetworkState
    {
        public long Id { get; set; }
    }

    public class AccountChangedEventArgs : EventArgs
    {
        /// <summary>Null when disconnected.</summary>
        public AccountState? AccountState { get; init; }
    }

    public class NetworkChangedEventArgs : EventArgs
    {
        /// <summary>Null when disconnected.</summary>
        public NetworkState? NetworkState { get; init; }
    }

    public class TransactionMinedEventArgs : EventArgs { }

    public class Web3ModalResult<T>
    {
        public bool Success { get; init; }
        public bool IsErrored => !Success;
        public string? Error { get; init; }
        public T Result { get; init; } = default!;

        internal static Web3ModalResult<T> Ok(T result) => new() { Success = true, Result = result };
        internal static Web3ModalResult<T> Fail(string error) => new() { Error = error };
    }

    public interface IWeb3ModalInterop
    {
        event EventHandler<AccountChangedEventArgs>? AccountChanged;
        event EventHandler<NetworkChangedEventArgs>? NetworkChanged;
        event EventHandler<TransactionMinedEventArgs>? TransactionMined;

        Task Configure();
        Task OpenModal();
        Task Disconnect();
        Task<Web3ModalResult<AccountState>> GetAccountState();
        Task<Web3ModalResult<NetworkState>> GetNetworkState();
        Task SwitchChain(long chainId);
        Task<Web3ModalResult<string>> SignMessage(string message);
        Task<Web3ModalResult<string>> SendTransaction(TransactionInput input);
    }

    /// <summary>The key is the localStorage item standin-wallet-key (a new random key is stored there when missing);
    /// the chain is standin-wallet-chain, else EthChainConfig:ChainId. OpenModal connects at once; a wallet still connected
    /// when the page was left (standin-wallet-connected) connects again on Configure, until Disconnect.</summary>
    public class Web3ModalInterop : IWeb3ModalInterop
    {
        internal const string KeyItem = "standin-wallet-key", ChainItem = "standin-wallet-chain", ConnectedItem = "standin-wallet-connected";
        private static readonly BigInteger DefaultGas = 3_000_000;

        private readonly IJSRuntime _js;
        private readonly HttpClient _http;
        private readonly IConfiguration _configuration;
        private EthECKey? _key;
        private long _chainId;
        private bool _connected;

        public Web3ModalInterop(IJSRuntime js, HttpClient http, IConfiguration configuration)
            => (_js, _http, _configuration) = (js, http, configuration);

        public event EventHandler<AccountChangedEventArgs>? AccountChanged;
        public event EventHandler<NetworkChangedEventArgs>? NetworkChanged;
        public event EventHandler<TransactionMinedEventArgs>? TransactionMined;

        private string Address => _key!.GetPublicAddress();

        private async Task<EthECKey> LoadAsync()
        {
            if (_key != null) return _key;
            var stored = await _js.InvokeAsync<string?>("localStorage.getItem", KeyItem);
            if (string.IsNullOrWhiteSpace(stored))
            {
                // Unlike the real library, where keys stay in the user's wallet, the private key
                // itself lives in this page's localStorage as hex.
                stored = EthECKey.GenerateKey().GetPrivateKeyAsBytes().ToHex(true);
                await _js.InvokeVoidAsync("localStorage.setItem", KeyItem, stored);
            }
            var chain = await _js.InvokeAsync<string?>("localStorage.getItem", ChainItem);
            _chainId = long.TryParse(chain, out var id) ? id : _configuration.GetValue<long>("EthChainConfig:ChainId");
            return _key = new EthECKey(stored.Trim());
        }

        public async Task Configure()
        {
            await LoadAsync();
            if (!_connected && await _js.InvokeAsync<string?>("localStorage.getItem", ConnectedItem) != null) await OpenModal();
        }

        public async Task OpenModal()
        {
            await LoadAsync();
            // No dialog opens and no user choice is awaited, unlike the real library's Web3Modal
            // dialog; both change events fire before this method returns.
            _connected = true;
            await _js.InvokeVoidAsync("localStorage.setItem", ConnectedItem, "true");
            AccountChanged?.Invoke(this, new AccountChangedEventArgs { AccountState = new AccountState { Address = Address } });
            NetworkChanged?.Invoke(this, new NetworkChangedEventArgs { NetworkState = new NetworkState { Id = _chainId } });
        }

        public async Task Disconnect()
        {
            // Already disconnected: no event, so the app's disconnect effects do not call back forever.
            if (!_connected) return;
            _connected = false;
            await _js.InvokeVoidAsync("localStorage.removeItem", ConnectedItem);
            AccountChanged?.Invoke(this, new AccountChangedEventArgs());
            NetworkChanged?.Invoke(this, new NetworkChangedEventArgs());
        }

        /// <summary>The connected account; its Address is null while disconnected.</summary>
        public async Task<Web3ModalResult<AccountState>> GetAccountState()
        {
            await LoadAsync();
            return Web3ModalResult<AccountState>.Ok(new AccountState { Address = _connected ? Address : null });
        }

        public async Task<Web3ModalResult<NetworkState>> GetNetworkState()
        {
            await LoadAsync();
            return _connected ? Web3ModalResult<NetworkState>.Ok(new NetworkState { Id = _chainId }) : Web3ModalResult<NetworkState>.Fail("Wallet not connected");
        }

        public async Task SwitchChain(long chainId)
        {
            await LoadAsync();
            _chainId = chainId;
            await _js.InvokeVoidAsync("localStorage.setItem", ChainItem, chainId.ToString());
            if (_connected) NetworkChanged?.Invoke(this, new NetworkChangedEventArgs { NetworkState = new NetworkState { Id = chainId } });
        }

        /// <summary>EIP-191 personal_sign of the UTF-8 message.</summary>
        public async Task<Web3ModalResult<string>> SignMessage(string message)
        {
            var key = await LoadAsync();
            if (!_connected) return Web3ModalResult<string>.Fail("Wallet not connected");
            // Signed here with the stored key and no prompt, where the real library asks the
            // connected wallet and the user must approve.
            return Web3ModalResult<string>.Ok(new EthereumMessageSigner().EncodeUTF8AndSign(message, key));
        }

        /// <summary>Signs a legacy transaction (nonce = unix ms, gas from the input or 3,000,000) and posts it to
        /// /chain/sendRawTransaction; the result is the hash the chain answers, or its error.</summary>
        public async Task<Web3ModalResult<string>> SendTransaction(TransactionInput input)
        {
            var key = await LoadAsync();
            if (!_connected) return Web3ModalResult<string>.Fail("Wallet not connected");
            if (input.From != null && !string.Equals(input.From, Address, StringComparison.OrdinalIgnoreCase))
                return Web3ModalResult<string>.Fail($"The wallet's account is {Address}, not {input.From}");

            // Signed locally without any prompt, unlike the real library, which hands the
            // transaction to the connected wallet for the user's approval.
            var signed = new LegacyTransactionSigner().SignTransaction(key.GetPrivateKeyAsBytes(), new BigInteger(_chainId), input.To,
                input.Value?.Value ?? 0, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), input.GasPrice?.Value ?? 0,
                input.Gas?.Value ?? DefaultGas, input.Data ?? "").EnsureHexPrefix();
            try
            {
                var response = await _http.PostAsJsonAsync("/chain/sendRawTransaction", new { signedTransaction = signed });
                var answer = await response.Content.ReadFromJsonAsync<ChainAnswer>();
                if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(answer?.Hash))
                    return Web3ModalResult<string>.Fail(answer?.Error ?? $"The chain refused the transaction ({(int)response.StatusCode})");
                TransactionMined?.Invoke(this, new TransactionMinedEventArgs());
                return Web3ModalResult<string>.Ok(answer.Hash);
            }
            catch (Exception e) when (e is HttpRequestException or System.Text.Json.JsonException or NotSupportedException)
            {
                return Web3ModalResult<string>.Fail(e.Message);
            }
        }

        private record ChainAnswer([property: JsonPropertyName("hash")] string? Hash, [property: JsonPropertyName("error")] string? Error);
    }

}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class Web3ModalServiceCollectionExtensions
    {
        /// <summary>One wallet for the app (the handlers and the layout share it); needs HttpClient and IConfiguration in DI.</summary>
        public static IServiceCollection AddStandInWeb3Modal(this IServiceCollection services)
            => services.AddScoped<Blazor_Web3Modal.IWeb3ModalInterop, Blazor_Web3Modal.Web3ModalInterop>();
    }
}

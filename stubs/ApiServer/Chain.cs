// Stand-in for the chain: takes the wallet's signed transactions, decodes the called function and applies it to the Store.
using System.Numerics;
using System.Reflection;
using Nethereum.ABI.FunctionEncoding.Attributes;
using Nethereum.Contracts;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Model;
using Nethereum.RLP;
using Nethereum.Signer;
using ZenmeLin.Common;
using ZenmeLin.Web3Lib;

namespace ApiServer;

/// <summary>A transaction as a handler sees it: checksum addresses, Value in wei.</summary>
public record ChainTx(string Hash, string Sender, string To, BigInteger Value);

/// <summary>
/// One class per area registers that area's handlers; every class implementing this in the assembly is found
/// and built with DI (Store, EthChainConfig, ...) at start.
/// </summary>
public interface IChainHandlers
{
    void Register(Chain chain);
}

public sealed class Chain
{
    private readonly Store _store;
    private readonly Dictionary<string, Type> _messages;
    private readonly Dictionary<Type, Func<string, ChainTx, string?>> _handlers = new();
    private readonly HashSet<string> _seen = new();

    public Chain(Store store, EthChainConfig config, IServiceProvider services)
    {
        _store = store;
        Config = config;
        // Every Web3Lib function message by its 4-byte selector; On<T> adds any other (e.g. Nethereum's RenewFunction).
        _messages = typeof(EthChainConfig).Assembly.GetTypes()
            .Where(t => typeof(FunctionMessage).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<FunctionAttribute>() != null)
            .GroupBy(Selector).ToDictionary(g => g.Key, g => g.First());
        foreach (var type in typeof(Chain).Assembly.GetTypes().Where(t => typeof(IChainHandlers).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            ((IChainHandlers)ActivatorUtilities.CreateInstance(services, type)).Register(this);
    }

    public EthChainConfig Config { get; }

    /// <summary>
    /// Registers what the contract at <paramref name="contract"/> does for a call of TMessage. The handler runs
    /// under the Store's lock and returns the contract's refusal, or null after applying the effect.
    /// </summary>
    public void On<TMessage>(string contract, Func<TMessage, ChainTx, string?> handler) where TMessage : FunctionMessage, new()
    {
        _messages[Selector(typeof(TMessage))] = typeof(TMessage);
        _handlers[typeof(TMessage)] = (data, tx) =>
        {
            if (!Store.SameAddress(tx.To, contract)) return $"{typeof(TMessage).Name} is not a function of {tx.To}";
            var message = new TMessage().DecodeInput(data);
            message.FromAddress = tx.Sender;
            message.AmountToSend = tx.Value;
            return handler(message, tx);
        };
    }

    /// <summary>Applies a signed legacy transaction: its hash, or the reason it was refused.</summary>
    public (string? Hash, string? Error) Send(string? signedTransaction)
    {
        LegacyTransactionChainId tx;
        string sender;
        try
        {
            if (TransactionFactory.CreateTransaction(signedTransaction) is not LegacyTransactionChainId legacy)
                return (null, "Only legacy transactions with a chain id are accepted");
            tx = legacy;
            sender = Utils.ToChecksumAddress(TransactionVerificationAndRecovery.GetSenderAddress(tx));
        }
        catch (Exception e) { return (null, $"Not a signed transaction: {e.Message}"); }

        if (tx.GetChainIdAsBigInteger() != Config.ChainId) return (null, $"Wrong chain {tx.GetChainIdAsBigInteger()}, expected {Config.ChainId}");
        if (tx.ReceiveAddress is not { Length: 20 }) return (null, "No contract called");
        var data = tx.Data?.ToHex(true) ?? "0x";
        if (data.Length < 10) return (null, "No function called");
        if (!_messages.TryGetValue(data[2..10], out var type)) return (null, $"Unknown function 0x{data[2..10]}");
        if (!_handlers.TryGetValue(type, out var handler)) return (null, $"The chain stand-in does not handle {type.Name}");

        var hash = Nethereum.Util.TransactionUtils.CalculateTransactionHash(signedTransaction).EnsureHexPrefix();
        var chainTx = new ChainTx(hash, sender, Utils.ToChecksumAddress(tx.ReceiveAddress.ToHex(true)), tx.Value.ToBigIntegerFromRLPDecoded());
        lock (_store.Sync)
        {
            if (_seen.Contains(hash)) return (null, "Transaction already sent");
            string? error;
            try { error = handler(data, chainTx); }
            catch (Exception e) { error = $"{type.Name} failed: {e.Message}"; }
            if (error != null) return (null, error);
            _seen.Add(hash);
            return (hash, null);
        }
    }

    private static string Selector(Type message) => ABITypedRegistry.GetFunctionABI(message).Sha3Signature.ToLowerInvariant();

    /// <summary>The chain id and contract addresses the app uses: section EthChainConfig of src/wwwroot/appsettings.json.</summary>
    public static EthChainConfig LoadConfig(IWebHostEnvironment env)
    {
        var served = env.WebRootFileProvider.GetFileInfo("appsettings.json");
        var path = served.Exists && served.PhysicalPath != null ? served.PhysicalPath
            : new[] { env.ContentRootPath, AppContext.BaseDirectory }
                .SelectMany(start => Ancestors(new DirectoryInfo(start)))
                .Select(dir => Path.Combine(dir.FullName, "src", "wwwroot", "appsettings.json")).FirstOrDefault(File.Exists)
              ?? throw new FileNotFoundException("src/wwwroot/appsettings.json not found");
        return new ConfigurationBuilder().AddJsonFile(path).Build().GetSection("EthChainConfig").Get<EthChainConfig>()
            ?? throw new InvalidOperationException($"No EthChainConfig in {path}");
    }

    private static IEnumerable<DirectoryInfo> Ancestors(DirectoryInfo? dir)
    {
        for (; dir != null; dir = dir.Parent) yield return dir;
    }
}

public static class ChainEndpoint
{
    /// <summary>POST /chain/sendRawTransaction {"signedTransaction":"0x..."}: 200 {"hash"} when applied, 400 {"error"} when refused.</summary>
    public static void MapChain(this IEndpointRouteBuilder app) => app.MapPost("/chain/sendRawTransaction", (RawTransaction body, Chain chain) =>
        chain.Send(body.SignedTransaction) switch
        {
            (var hash, null) => Results.Ok(new { hash }),
            (_, var error) => Results.BadRequest(new { error }),
        });
}

public record RawTransaction(string SignedTransaction);

using Nethereum.Contracts;
using Nethereum.RPC.Eth.DTOs;

// In the root namespace on purpose: Nethereum.Util (imported wherever ZenmeLin.Web3Lib is) has its own
// TransactionUtils, so a ZenmeLin.Web3Lib.TransactionUtils would be ambiguous in the app. Code in any
// ZenmeLin.* namespace finds this one before the imported namespaces.
namespace ZenmeLin;

public static class TransactionUtils
{
    /// <summary>The transaction that calls <paramref name="request"/> on <paramref name="contractAddress"/>:
    /// encoded call data, sent from <paramref name="from"/> with value AmountToSend (and Gas when set).</summary>
    public static TransactionInput SendContractTransactionInput<T>(T request, string from, string contractAddress) where T : FunctionMessage, new()
    {
        var input = request.CreateTransactionInput(contractAddress);
        input.From = from;
        return input;
    }
}

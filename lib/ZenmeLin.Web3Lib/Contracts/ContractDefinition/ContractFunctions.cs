using System.Reflection;
using Nethereum.ABI.FunctionEncoding;
using Nethereum.Contracts;
using Nethereum.Contracts.Standards.ENS.ETHRegistrarController.ContractDefinition;
using Nethereum.Hex.HexConvertors.Extensions;
using ZenmeLin.Web3Lib.Contracts.FunctionMessages;

namespace ZenmeLin.Web3Lib.Contracts.ContractDefinition;

/// <summary>Every function message the app sends, found by its 4-byte selector (for readers of signed transactions).</summary>
public static class ContractFunctions
{
    /// <summary>The messages of <c>Contracts.FunctionMessages</c>, plus Nethereum's ENS <see cref="RenewFunction"/>, which the app also sends.</summary>
    public static readonly IReadOnlyList<Type> MessageTypes = typeof(RegisterSubdomain).Assembly.GetTypes()
        .Where(t => t.Namespace == typeof(RegisterSubdomain).Namespace && t.IsSubclassOf(typeof(FunctionMessage)))
        .Append(typeof(RenewFunction)).ToList();

    private static readonly MethodInfo DecodeInput = typeof(FunctionCallDecoder).GetMethods()
        .Single(m => m.Name == nameof(FunctionCallDecoder.DecodeFunctionInput) && m.IsGenericMethod && m.GetParameters().Length == 3);

    /// <summary>Decodes call data (selector and arguments) into its message; null when no message has that selector.
    /// AmountToSend and FromAddress are not part of call data: take them from the transaction.</summary>
    public static FunctionMessage? Decode(string data)
    {
        var hex = (data ?? "").RemoveHexPrefix();
        foreach (var type in MessageTypes)
        {
            var selector = ABITypedRegistry.GetFunctionABI(type).Sha3Signature;
            if (hex.StartsWith(selector, StringComparison.OrdinalIgnoreCase))
                return (FunctionMessage)DecodeInput.MakeGenericMethod(type)
                    .Invoke(new FunctionCallDecoder(), [Activator.CreateInstance(type), selector, hex]);
        }
        return null;
    }
}

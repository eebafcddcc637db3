/*
 * Declares the wallet operations the client awaits: authenticating an account, reading the
 * selected address and chain, signing a challenge, switching chain, opening the modal and
 * disconnecting, all wrapped in Web3Result except SignChallenge.
 */
using System.Threading.Tasks;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Web3Lib.Handlers;

namespace ZenmeLin.BlazorWasm.Handlers;

public interface IWalletHandler
{
    Task<Web3Result<AuthenticationInformation>> Authenticate(string overrideAccount);
    Task<Web3Result> Disconnect();
    Task<Web3Result<string>> GetSelectedAddress();
    Task<Web3Result<long>> GetSelectedChain();
    Task<Web3Result> OpenModal();
    Task<AuthenticationInformation> SignChallenge(string address, string message = null);
    Task<Web3Result> SwitchChain(int? chainId = null);
}

// Stand-in for the chain: the whitelist registration rules contract's updateMintPriceMaxMintAndMerkleRoot.
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Web3;
using ZenmeLin.Common.Enums;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Contracts.FunctionMessages;

namespace ApiServer;

public class AllowlistChain(Store store, EthChainConfig config) : IChainHandlers
{
    public void Register(Chain chain) => chain.On<UpdateMintPriceMaxMintAndMerkleRoot>(config.WhitelistRegistrationRules, (m, tx) =>
    {
        var domain = store.Domains.FirstOrDefault(d => d.TokenId == m.TokenId && !d.Withdrawn);
        if (domain == null) return $"Domain {m.TokenId} is not wrapped";
        if (!Store.SameAddress(domain.Owner, tx.Sender)) return $"{tx.Sender} does not own {domain.Label}.eth";
        domain.MerkleRoot = m.MerkleRoot.ToHex(true);
        domain.WhitelistMintPrice = Web3.Convert.FromWei(m.Price);
        domain.MaxMint = (int)m.MaxMint;
        // The API server learns what was submitted: when it is the stored list of the chosen type, that list is now the finalised one.
        var storedRoot = domain.WhitelistType switch
        {
            WhitelistType.Labelled => AllowlistApi.Labelled.Root(store, domain.Id),
            WhitelistType.MaxQuantity => AllowlistApi.MaxQuantity.Root(store, domain.Id),
            _ => null,
        };
        if (storedRoot == domain.MerkleRoot)
        {
            AllowlistApi.Labelled.Finalise(store, domain.Id, domain.WhitelistType == WhitelistType.Labelled);
            AllowlistApi.MaxQuantity.Finalise(store, domain.Id, domain.WhitelistType == WhitelistType.MaxQuantity);
            domain.FinalisedWhitelistType = domain.WhitelistType;
        }
        return null;
    });
}

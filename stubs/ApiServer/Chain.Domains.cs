// Stand-in for the chain: subdomain mints on the main contract and the allowlist rules contract, and ENS renewals.
using Nethereum.Contracts.Standards.ENS.ETHRegistrarController.ContractDefinition;
using Nethereum.Hex.HexConvertors.Extensions;
using ZenmeLin.Common.Enums;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Contracts.FunctionMessages;

namespace ApiServer;

public class DomainsChain(Store store, EthChainConfig config) : IChainHandlers
{
    public void Register(Chain chain)
    {
        // Anyone mints on an open sale at the mint price; the domain's owner mints at any time.
        chain.On<RegisterSubdomain>(config.ContractAddress, (m, tx) =>
        {
            var d = store.Domains.FirstOrDefault(x => x.TokenId == m.TokenId && !x.Withdrawn);
            if (d is null) return $"Token {m.TokenId} is not wrapped";
            if (!Store.SameAddress(d.Owner, tx.Sender))
            {
                if (!Store.SameAddress(d.RegistrationRules, config.DefaultRegistrationRules) || d.MintPrice <= 0) return $"{d.Label}.eth is not for sale";
                if (tx.Value < Store.Wei(d.MintPrice)) return "The value sent does not cover the mint price";
            }
            if (store.SubdomainTaken($"{m.Label}.{d.Label}.eth")) return $"{m.Label}.{d.Label}.eth is taken";
            store.AddSubdomain(d, m.Label, tx.Sender, tx.Value);
            return null;
        });

        // Allowlist mints: the sender's leaf (address, or address and label) must prove against the domain's root;
        // max-quantity mints count per sender against MaxMint. The owner mints free, without a proof.
        chain.On<RegisterSubdomainWhitelist>(config.WhitelistRegistrationRules, (m, tx) =>
        {
            var d = store.Domains.FirstOrDefault(x => x.TokenId == m.DomainId && !x.Withdrawn);
            if (d is null) return $"Token {m.DomainId} is not wrapped";
            if (!Store.SameAddress(d.RegistrationRules, config.WhitelistRegistrationRules)) return $"{d.Label}.eth does not use the allowlist rules";
            if (store.SubdomainTaken($"{m.Label}.{d.Label}.eth")) return $"{m.Label}.{d.Label}.eth is taken";
            if (!Store.SameAddress(d.Owner, tx.Sender))
            {
                if (tx.Value < Store.Wei(d.WhitelistMintPrice)) return "The value sent does not cover the allowlist price";
                var maxQuantity = d.FinalisedWhitelistType == WhitelistType.MaxQuantity;
                var leaf = maxQuantity ? Merkle.MaxQuantityLeaf(tx.Sender) : Merkle.LabelledLeaf(tx.Sender, m.Label);
                if (!Merkle.Verify(m.Proofs ?? new(), d.MerkleRoot.HexToByteArray(), leaf)) return "Invalid allowlist proof";
                if (maxQuantity)
                {
                    if (store.WhitelistMintsOf(d.Id, tx.Sender) >= d.MaxMint) return "No allowlist mints left";
                    var count = store.WhitelistMints.FirstOrDefault(x => x.TopLevelDomainId == d.Id && Store.SameAddress(x.Address, tx.Sender));
                    if (count is null) store.WhitelistMints.Add(count = new WhitelistMintCount { TopLevelDomainId = d.Id, Address = tx.Sender });
                    count.Count++;
                }
            }
            store.AddSubdomain(d, m.Label, m.MintTo, tx.Value);
            return null;
        });

        chain.On<RenewFunction>(config.ENSEthRegistrar, (m, tx) =>
        {
            var name = store.EnsNameOf(m.Name);
            if (name is null) return $"{m.Name}.eth is not registered";
            // Value above the rent stays with the call in this stub and nothing is paid back,
            // unlike the ENS registrar controller's renew, which returns any value sent over the
            // price to the sender.
            if (tx.Value < Store.RentPrice(m.Name, (int)(m.Duration / 86400))) return "The value sent does not cover the rent";
            name.Expiry += (long)m.Duration;
            return null;
        });
    }
}

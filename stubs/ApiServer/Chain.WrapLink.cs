// Stand-in for the chain: the ENS registry's approval and controller, the main contract's deposit, and the generic mapper.
using Nethereum.Util;
using ZenmeLin.Common;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Contracts.FunctionMessages;

namespace ApiServer;

public class WrapLinkChain(Store store, EthChainConfig config) : IChainHandlers
{
    public void Register(Chain chain)
    {
        chain.On<SetApprovalForAll>(config.ENSAddress, (m, tx) =>
        {
            // The ENS registry records an approval for any operator the sender names, but this
            // stub refuses every operator except the main contract and keeps no other approvals.
            if (!Store.SameAddress(m.Operator, config.ContractAddress)) return "The stand-in registry only keeps approvals of the main contract";
            store.EnsApprovals.RemoveAll(a => Store.SameAddress(a, tx.Sender));
            if (m.Approved) store.EnsApprovals.Add(tx.Sender);
            return null;
        });

        chain.On<Reclaim>(config.ENSAddress, (m, tx) =>
        {
            if (store.FindEnsName(m.Id) is not { } name) return "Unknown domain";
            if (!Store.SameAddress(name.Owner, tx.Sender)) return $"{tx.Sender} does not own {name.Name}";
            name.Controller = Utils.ToChecksumAddress(m.Address);
            return null;
        });

        chain.On<DepositEns>(config.ContractAddress, (m, tx) => Deposit(tx, m.Label, m.Royalty, m.MintPrice, m.DefaultImageUri, config.DefaultRegistrationRules));
        chain.On<DepositEnsWithRegistrationRules>(config.ContractAddress, (m, tx) => Deposit(tx, m.Label, m.Royalty, m.MintPrice, m.DefaultImageUri, m.RegistrationStrategy));

        chain.On<AddEnsContractMapping>(config.GenericMapper, (m, tx) =>
        {
            var domain = string.Join(".", m.DomainArray);
            if (store.FindEnsName(domain) is not { } name || Store.LabelHash(name.Name[..^4]) != m.EnsId) return $"Unknown domain {domain}";
            if (!Store.SameAddress(name.Owner, tx.Sender)) return $"{tx.Sender} does not own {name.Name}";
            if (!Store.SameAddress(name.Controller, config.GenericMapper)) return "The mapper is not the domain's controller";
            if (m.NftContracts.Count == 0) return "No NFT contract given";
            var linked = store.LinkedDomainOf(name.Name);
            if (linked is null) store.LinkedDomains.Add(linked = new() { Id = Store.NextId(store.LinkedDomains), DomainName = name.Name, EnsId = m.EnsId, SubdomainCount = 0 });
            linked.NumericOnly = m.NumericOnly;
            linked.Contracts = m.NftContracts.Select(a => new LinkedDomainContract
            {
                Address = Utils.ToChecksumAddress(a),
                // The collection's name as other linked domains know it, else its short address.
                Name = store.LinkedDomains.SelectMany(l => l.Contracts).FirstOrDefault(x => Store.SameAddress(x.Address, a))?.Name ?? a.ToPrettyName(),
            }).ToList();
            return null;
        });

        chain.On<ClaimSubdomain>(config.GenericMapper, (m, tx) =>
        {
            if (store.LinkedDomains.FirstOrDefault(l => l.EnsId == m.EnsId) is not { } linked) return "The domain is not linked";
            if (!linked.Contracts.Any(c => Store.SameAddress(c.Address, m.NftContract))) return "The NFT's collection is not linked to the domain";
            if (!store.Nfts.Any(n => Store.SameAddress(n.Contract, m.NftContract) && n.TokenId == m.NftId && Store.SameAddress(n.Owner, tx.Sender)))
                return $"{tx.Sender} does not hold that NFT";
            if (linked.NumericOnly && m.Label != m.NftId.ToString()) return "This domain's subdomains are the NFTs' token ids";
            if (string.IsNullOrEmpty(m.Label)) return "No label given";
            var fullDomain = $"{m.Label}.{linked.DomainName}";
            if (store.SubdomainTaken(fullDomain)) return $"{fullDomain} is taken";
            // Top-level domain 0: a linked domain is not wrapped, so no wrapped domain's list or default image takes it.
            store.Subdomains.Add(new() { Id = Store.NextId(store.Subdomains), TokenId = Store.NameHash(fullDomain), Label = m.Label, FullDomain = fullDomain, Owner = tx.Sender, TopLevelDomainId = 0, Created = DateTime.UtcNow, Updated = DateTime.UtcNow });
            linked.SubdomainCount = (linked.SubdomainCount ?? 0) + 1;
            return null;
        });
    }

    /// <summary>The sender hands its approved .eth name to the main contract, paying the fee; the domain is wrapped on its terms.</summary>
    private string? Deposit(ChainTx tx, string label, System.Numerics.BigInteger royalty, System.Numerics.BigInteger mintPrice, string? image, string rules)
    {
        if (store.FindEnsName(label + ".eth") is not { } name) return $"Unknown domain {label}.eth";
        if (!Store.SameAddress(name.Owner, tx.Sender)) return $"{tx.Sender} does not own {name.Name}";
        if (!store.EnsApprovals.Any(a => Store.SameAddress(a, tx.Sender))) return "The main contract is not approved for the sender's names";
        if (tx.Value < store.DepositCost) return "The value does not cover the deposit cost";
        if (royalty > 10) return "The royalty is above 10%";

        name.Owner = config.ContractAddress;
        var domain = store.Domains.FirstOrDefault(d => d.Label.Equals(label, StringComparison.OrdinalIgnoreCase));
        if (domain is null) store.Domains.Add(domain = new() { Id = Store.NextId(store.Domains), TokenId = Store.LabelHash(label), Label = label, Created = DateTime.UtcNow });
        var price = UnitConversion.Convert.FromWei(mintPrice);
        domain.Owner = tx.Sender;
        domain.Withdrawn = false;
        domain.Locked = false;
        domain.MintPrice = price;
        domain.WhitelistMintPrice = Store.SameAddress(rules, config.WhitelistRegistrationRules) ? price : 0;
        // No allowlist type chosen and none on chain yet, under either rules: the owner picks one on the allowlist page.
        domain.WhitelistType = domain.FinalisedWhitelistType = WhitelistType.Undefined;
        domain.Royalty = (int)royalty;
        domain.DefaultImage = string.IsNullOrEmpty(image) ? null : image;
        domain.RegistrationRules = Utils.ToChecksumAddress(rules);
        domain.Updated = DateTime.UtcNow;
        return null;
    }
}

// Stand-in for the chain: what the main contract and the allowlist rules contract do for a wrapped domain's or a subdomain's owner.
using System.Numerics;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Util;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Contracts.FunctionMessages;

namespace ApiServer;

public class ManageChain(Store store, EthChainConfig config) : IChainHandlers
{
    public void Register(Chain chain)
    {
        var main = config.ContractAddress;
        chain.On<LockDomain>(main, (m, tx) => Owned(m.TokenId, tx, d => d.Locked = true));
        chain.On<SetTldAddr>(main, (m, tx) => Owned(m.DomainId, tx, d => Ens(d).ResolvedAddress = m.Address));
        chain.On<SetMintPrice>(main, (m, tx) => m.Price != 0 && m.Price < UnitConversion.Convert.ToWei(0.01m) ? "The mint price must be 0 or at least 0.01 ether"
            : Owned(m.Id, tx, d => d.MintPrice = UnitConversion.Convert.FromWei(m.Price)));
        chain.On<SetRoyaltyPercent>(main, (m, tx) => m.Percent > 10 ? "The royalty must be between 0 and 10 percent" : Owned(m.TokenId, tx, d => d.Royalty = (int)m.Percent));
        chain.On<SetSubdomainImageUri>(main, (m, tx) => Owned(m.TokenId, tx, d => d.DefaultImage = m.Uri));
        chain.On<WithdrawEns>(main, (m, tx) => store.FindByTokenId(m.TokenId) is { Locked: true, Withdrawn: false } ? "The domain is locked"
            : Owned(m.TokenId, tx, d => { d.Withdrawn = true; Ens(d).Owner = Ens(d).Controller = tx.Sender; }));
        chain.On<WithdrawPrimarySalesFunds>(main, (m, tx) =>
        {
            if (store.FundsOf(tx.Sender).IsZero) return "No funds to withdraw";
            foreach (var key in store.OwnerFunds.Keys.Where(k => Store.SameAddress(k, tx.Sender)).ToList()) store.OwnerFunds[key] = 0;
            return null;
        });
        chain.On<UpdateMintPrices>(config.WhitelistRegistrationRules, (m, tx) => Owned(m.TokenId, tx, d => d.WhitelistMintPrice = UnitConversion.Convert.FromWei(m.Price)));
        chain.On<SetRedirect>(main, (m, tx) =>
        {
            var sub = store.Subdomains.FirstOrDefault(s => s.TokenId == m.SubdomainId);
            if (sub is null) return $"Unknown subdomain {m.SubdomainId}";
            if (!Store.SameAddress(sub.Owner, tx.Sender)) return $"{tx.Sender} does not own {sub.FullDomain}";
            // The zero address resolves the subdomain to its owner again.
            sub.RedirectAddress = new BigInteger(m.Address.HexToByteArray()).IsZero ? null : m.Address;
            return null;
        });
        chain.On<SetText>(main, (m, tx) =>
        {
            var node = new BigInteger(m.Node, isUnsigned: true, isBigEndian: true);
            var name = store.Subdomains.Select(s => s.FullDomain).Concat(store.EnsNames.Select(e => e.Name)).FirstOrDefault(n => Store.NameHash(n) == node);
            if (name is null) return "Unknown name";
            if (!Store.SameAddress(store.OwnerOf(name), tx.Sender)) return $"{tx.Sender} does not own {name}";
            store.TextRecords.RemoveAll(t => t.Name == name && t.Key == m.Key);
            store.TextRecords.Add(new TextRecord { Name = name, Key = m.Key, Value = m.Value });
            return null;
        });
    }

    /// <summary>Applies the change to the wrapped domain of that token id when the sender owns it; else the refusal.</summary>
    private string? Owned(BigInteger tokenId, ChainTx tx, Action<DomainRow> change)
    {
        var domain = store.FindByTokenId(tokenId);
        if (domain is null || domain.Withdrawn) return $"Token {tokenId} is not wrapped";
        if (!Store.SameAddress(domain.Owner, tx.Sender)) return $"{tx.Sender} does not own {domain.Label}.eth";
        change(domain);
        return null;
    }

    private EnsName Ens(DomainRow d) => store.EnsNameOf(d.Label) ?? throw new InvalidOperationException($"{d.Label}.eth is not in the ENS registry");
}

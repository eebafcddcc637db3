// Stand-in for the chain: the ENS reverse registrar (an address's primary name).
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Contracts.FunctionMessages;

namespace ApiServer;

/// <summary>The pattern for an area's chain handlers: one class, built with DI, registering one handler per function message.</summary>
public class ReverseRegistrarChain(Store store, EthChainConfig config) : IChainHandlers
{
    public void Register(Chain chain) => chain.On<SetName>(config.ENSReverseRegistrar, (m, tx) =>
    {
        // An empty name clears the record; otherwise the sender must own the name (a domain or one of its subdomains).
        if (!string.IsNullOrEmpty(m.Name) && !Store.SameAddress(store.OwnerOf(m.Name), tx.Sender)) return $"{tx.Sender} does not own {m.Name}";
        store.ReverseRecords.RemoveAll(r => Store.SameAddress(r.Address, tx.Sender));
        if (!string.IsNullOrEmpty(m.Name)) store.ReverseRecords.Add(new ReverseRecord { Address = tx.Sender, Name = m.Name });
        return null;
    });
}

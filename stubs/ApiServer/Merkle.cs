// Stand-in for the chain and the API server: the allowlist Merkle trees (keccak256, pairs hashed in sorted order).
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Util;

namespace ApiServer;

/// <summary>
/// Leaves: a labelled entry is keccak256(address(20 bytes) ++ utf8(label)); a max-quantity entry is
/// keccak256(address). Each pair is hashed smaller first, so a proof is the list of siblings from the leaf up
/// and needs no left/right flags. An empty list has the zero root.
/// </summary>
public static class Merkle
{
    public static byte[] LabelledLeaf(string address, string label) => Keccak(address.HexToByteArray().Concat(System.Text.Encoding.UTF8.GetBytes(label)).ToArray());
    public static byte[] MaxQuantityLeaf(string address) => Keccak(address.HexToByteArray());

    public static byte[] Root(IEnumerable<byte[]> leaves)
    {
        var level = Sorted(leaves);
        if (level.Count == 0) return new byte[32];
        while (level.Count > 1) level = Up(level);
        return level[0];
    }

    /// <summary>The siblings from the leaf to the root; null when the leaf is not in the tree.</summary>
    public static List<byte[]>? Proof(IEnumerable<byte[]> leaves, byte[] leaf)
    {
        var level = Sorted(leaves);
        var index = level.FindIndex(l => l.SequenceEqual(leaf));
        if (index < 0) return null;
        var proof = new List<byte[]>();
        while (level.Count > 1)
        {
            var sibling = index ^ 1;
            if (sibling < level.Count) proof.Add(level[sibling]);
            level = Up(level);
            index /= 2;
        }
        return proof;
    }

    public static bool Verify(IEnumerable<byte[]> proof, byte[] root, byte[] leaf)
        => proof.Aggregate(leaf, HashPair).SequenceEqual(root);

    private static List<byte[]> Sorted(IEnumerable<byte[]> leaves) => leaves.OrderBy(l => l.ToHex()).ToList();

    // An odd node out goes up as it is.
    private static List<byte[]> Up(List<byte[]> level)
        => Enumerable.Range(0, (level.Count + 1) / 2).Select(i => 2 * i + 1 < level.Count ? HashPair(level[2 * i], level[2 * i + 1]) : level[2 * i]).ToList();

    private static byte[] HashPair(byte[] a, byte[] b)
        => string.CompareOrdinal(a.ToHex(), b.ToHex()) <= 0 ? Keccak(a.Concat(b).ToArray()) : Keccak(b.Concat(a).ToArray());

    private static byte[] Keccak(byte[] data) => Sha3Keccack.Current.CalculateHash(data);
}

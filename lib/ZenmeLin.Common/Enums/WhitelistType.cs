namespace ZenmeLin.Common.Enums;

public enum WhitelistType
{
    /// <summary>No allowlist chosen (as WhitelistType) or none in force on chain (as FinalisedWhitelistType).</summary>
    None = 0,
    Undefined = None,
    /// <summary>A type was chosen but its Merkle root was never put on chain.</summary>
    NotUploaded = 1,
    Labelled = 2,
    Label = Labelled,
    MaxQuantity = 3,
    /// <summary>The root on chain matches neither stored allowlist.</summary>
    Unknown = 4,
}

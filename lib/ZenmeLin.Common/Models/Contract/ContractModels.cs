using System.ComponentModel.DataAnnotations;
using System.Numerics;
using Nethereum.Contracts.Standards.ENS;
using Nethereum.Hex.HexTypes;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Validation;

namespace ZenmeLin.Common.Models.Contract;

/// <summary>A wrapped domain as the main contract reports it.</summary>
public class TokenInfo
{
    /// <summary>Token id = label hash of Domain.</summary>
    public BigInteger Id { get; set; }
    /// <summary>The bare label, without ".eth".</summary>
    public string Domain { get; set; } = "";
    public string Owner { get; set; } = "";
    /// <summary>Secondary royalty in percent.</summary>
    public BigInteger Royalty { get; set; }
    public bool Locked { get; set; }
    /// <summary>Subdomain mint price in wei; 0 = not for sale.</summary>
    public BigInteger Price { get; set; }
    public string? Image { get; set; }
    /// <summary>Namehash of the domain, 0x hex.</summary>
    public string? DomainHash { get; set; }
    /// <summary>Who holds the ENS token now (the main contract while wrapped).</summary>
    public string? CurrentAddress { get; set; }
    /// <summary>ENS registration expiry, unix seconds.</summary>
    public BigInteger Expiry { get; set; }
}

public class WrapDomainModel : IValidatableObject
{
    public WrapDomainModel(string label, BigInteger tokenId)
    {
        Label = label;
        TokenId = tokenId;
    }

    public string Label { get; set; }
    public BigInteger TokenId { get; set; }
    public RegistrationRules RegistrationRules { get; set; } = RegistrationRules.Open;
    public bool ForSale { get; set; } = true;

    private decimal _mintPrice = 0.01m;
    /// <summary>Default subdomain price in ether; reads 0 while not for sale, so the deposit then sets no price.</summary>
    public decimal MintPrice { get => ForSale ? _mintPrice : 0; set => _mintPrice = value; }

    [Range(0, 10)]
    public int Royalty { get; set; } = 5;

    [MaxLength(512)]
    public string? DefaultImageUri { get; set; } = "";

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (RegistrationRules == RegistrationRules.Open && ForSale && MintPrice < 0.01m)
            yield return new ValidationResult("The mint price must be at least Ξ 0.01.", new[] { nameof(MintPrice) });
    }
}

/// <summary>Form model for linking an ENS domain to NFT contracts through the generic mapper.</summary>
public class ConfigureOfferingModel : IValidatableObject
{
    public const int MaxContracts = 10;

    public ConfigureOfferingModel(string domain)
    {
        Domain = domain;
        Contracts = Enumerable.Range(0, MaxContracts).Select(_ => new AddressContainer()).ToList();
    }

    /// <summary>Full name, "name.eth".</summary>
    public string Domain { get; }
    /// <summary>The name's labels, e.g. ["name", "eth"].</summary>
    public List<string> DomainArray => Domain.Split('.').ToList();
    /// <summary>Label hash of the first label (the .eth token id).</summary>
    public BigInteger EnsId => new HexBigInteger(new EnsUtil().GetLabelHash(Domain.Split('.')[0])).Value;

    /// <summary>Fixed slots; empty ones are ignored.</summary>
    public List<AddressContainer> Contracts { get; set; }
    public bool NumericOnly { get; set; }
    public bool OverwriteUnusedSubdomains { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        var filled = Contracts.Where(x => !string.IsNullOrWhiteSpace(x.Address)).ToList();
        if (filled.Count == 0)
            yield return new ValidationResult("Enter at least one NFT contract address.", new[] { nameof(Contracts) });
        if (filled.Any(x => !AddressIsValidAttribute.IsValidAddress(x.Address)))
            yield return new ValidationResult("Every contract must be a valid Ethereum address.", new[] { nameof(Contracts) });
        if (filled.Select(x => x.Address!.ToLowerInvariant()).Distinct().Count() != filled.Count)
            yield return new ValidationResult("A contract is listed twice.", new[] { nameof(Contracts) });
        if (NumericOnly && filled.Count > 1)
            yield return new ValidationResult("Numeric only works with a single contract.", new[] { nameof(NumericOnly) });
    }
}

public class AddressContainer
{
    [AddressIsValid]
    public string? Address { get; set; }
}

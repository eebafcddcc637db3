/*
 * Data models exchanged between the client and the API through ApiJson. They also serve as edit
 * models, where data annotations validate input. JsonIgnore keeps the Blazor rendering helpers off
 * the wire.
 */
using System.ComponentModel.DataAnnotations;
using System.Numerics;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Interfaces;
using ZenmeLin.Common.Validation;

namespace ZenmeLin.Common.Models.Database;

/// <summary>A CMS text block; Value is HTML markup.</summary>
public class Content : IHasId
{
    public int Id { get; set; }
    [Required] public string Key { get; set; } = "";
    public string Value { get; set; } = "";
    /// <summary>
    /// Renders Value as raw HTML without encoding. A null Value, which can arrive from JSON, falls
    /// back to an empty string.
    /// </summary>
    [JsonIgnore] public MarkupString MarkupString => new(Value ?? "");
}

public class Faq : IHasId
{
    public int Id { get; set; }
    public int Order { get; set; }
    [Required] public string Question { get; set; } = "";
    /// <summary>HTML markup.</summary>
    [Required] public string Answer { get; set; } = "";
    /// <summary>
    /// Same raw HTML rendering as Content, applied to Answer.
    /// </summary>
    [JsonIgnore] public MarkupString MarkupString => new(Answer ?? "");
}

public class Wallet : IHasId
{
    public int Id { get; set; }
    public string Address { get; set; } = "";
    public string? Notes { get; set; }
    /// <summary>
    /// Whitespace-only notes count as none. Having no JsonIgnore, this computed value is also
    /// serialized.
    /// </summary>
    public bool HasNotes => !string.IsNullOrWhiteSpace(Notes);
    public AccessLevel AccessLevel { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
}

/// <summary>A wrapped .eth domain. Prices in ether; RegistrationRules is the rules contract address.</summary>
public class TopLevelDomain : IHasId
{
    public int Id { get; set; }
    /// <summary>
    /// Serialized as a decimal string by BigIntegerJsonConverter.
    /// </summary>
    public BigInteger TokenId { get; set; }
    public string Label { get; set; } = "";
    public string Owner { get; set; } = "";
    public bool Locked { get; set; }
    public decimal MintPrice { get; set; }
    public decimal WhitelistMintPrice { get; set; }
    public int Royalty { get; set; }
    public string? DefaultImage { get; set; }
    public bool Withdrawn { get; set; }
    public string RegistrationRules { get; set; } = "";
    public WhitelistType WhitelistType { get; set; }
    public WhitelistType FinalisedWhitelistType { get; set; }
    public int SubdomainsCount { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
}

public class Subdomain : IHasId
{
    public int Id { get; set; }
    /// <summary>
    /// Nullable, unlike TopLevelDomain.TokenId, so a subdomain can be stored without a token id.
    /// </summary>
    public BigInteger? TokenId { get; set; }
    public string Label { get; set; } = "";
    /// <summary>"label.domain.eth"</summary>
    public string FullDomain { get; set; } = "";
    public string? Owner { get; set; }
    public string? RedirectAddress { get; set; }
    /// <summary>
    /// Nullable, so a subdomain need not belong to a stored top-level domain.
    /// </summary>
    public int? TopLevelDomainId { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
}

public class LabelledWhitelistEntry : IHasId
{
    public int Id { get; set; }
    public int TopLevelDomainId { get; set; }
    [Required, AddressIsValid] public string Address { get; set; } = "";
    /// <summary>
    /// The + rejects an empty label, and hyphens, dots and non-ASCII letters fail the pattern.
    /// </summary>
    [Required, RegularExpression("^[a-zA-Z0-9]+$", ErrorMessage = "Labels must be alphanumeric only.")]
    public string Label { get; set; } = "";
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
}

public class MaxQuantityWhitelistEntry : IHasId
{
    public int Id { get; set; }
    public int TopLevelDomainId { get; set; }
    [Required, AddressIsValid] public string Address { get; set; } = "";
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
}

/// <summary>An ENS domain whose subdomains holders of the listed NFT contracts can claim.</summary>
public class LinkedDomain : IHasId
{
    public int Id { get; set; }
    /// <summary>"name.eth"</summary>
    public string DomainName { get; set; } = "";
    /// <summary>Label hash of the name, the id the generic mapper knows it by.</summary>
    public BigInteger EnsId { get; set; }
    public bool NumericOnly { get; set; }
    public int? SubdomainCount { get; set; }
    /// <summary>
    /// Starts as an empty list, so a domain read without contracts gives an empty list rather than
    /// null.
    /// </summary>
    public List<LinkedDomainContract> Contracts { get; set; } = new();
}

public class LinkedDomainContract
{
    public string Name { get; set; } = "";
    public string Address { get; set; } = "";
}

public class DataSourceResponse<T>
{
    /// <summary>
    /// Starts empty, so a response with no rows still gives a usable list.
    /// </summary>
    public List<T> Results { get; set; } = new();
    /// <summary>Row count before paging.</summary>
    public int Count { get; set; }
}

/*
 * Holds the address for a mint, which must be present and pass AddressIsValid.
 */
using ZenmeLin.Common.Validation;
using ZenmeLin.Web3Lib;
using System.ComponentModel.DataAnnotations;
using System.Numerics;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;

public class MintToModel
{
    [Required]
    [AddressIsValid]
    public string Address { get; set; }
}

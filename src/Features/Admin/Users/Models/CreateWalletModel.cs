using System.ComponentModel.DataAnnotations;
using ZenmeLin.Common.Validation;

namespace ZenmeLin.BlazorWasm.Features.Admin.Users.Models;

/// <summary>Form model of CreateWalletWindow: the new wallet's address.</summary>
public class CreateWalletModel
{
    [Required, AddressIsValid]
    public string Address { get; set; } = "";
}

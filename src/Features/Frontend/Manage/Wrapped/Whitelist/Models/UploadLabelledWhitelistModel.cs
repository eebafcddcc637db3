/*
 * Form model for the price of a labelled whitelist upload, validated to lie between 0 and 100
 * inclusive.
 */
using System.ComponentModel.DataAnnotations;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Models;

public class UploadLabelledWhitelistModel
{
    [Range(0, 100, ErrorMessage = "The price must be between Ξ 0 and Ξ 100")]
    public decimal Price { get; set; }
}

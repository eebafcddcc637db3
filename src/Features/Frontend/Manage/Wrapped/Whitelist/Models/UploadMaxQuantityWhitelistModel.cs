/*
 * Form model for a max-quantity whitelist upload: a price from 0 to 100 inclusive and a maximum
 * quantity of at least 1, defaulting to 1.
 */
using System.ComponentModel.DataAnnotations;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Models;

public class UploadMaxQuantityWhitelistModel
{
    [Range(0, 100, ErrorMessage = "The price must be between Ξ 0 and Ξ 100")]
    public decimal Price { get; set; }
    
    [Range(1, int.MaxValue, ErrorMessage = "The max quantity should be at least 1")]
    public int MaxQuantity { get; set; } = 1;
}

/*
 * Form model for a royalty as a whole-number percentage from 0 to 10, defaulting to 5.
 */
using System.ComponentModel.DataAnnotations;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;

public class RoyaltyModel
{
    [Range(0, 10, ErrorMessage = "The royalty must be a value between 0% and 10%")]
    public int Royalty { get; set; } = 5;
}

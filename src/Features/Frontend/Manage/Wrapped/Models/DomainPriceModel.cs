/*
 * Form model for a domain's mint price, defaulting to 0.05 and validated to be at least 0.01.
 */
using System.ComponentModel.DataAnnotations;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;

public class DomainPriceModel
{
	[Range(0.01, (double)decimal.MaxValue, ErrorMessage = "The mint price must be a minimum of 0.01 Ethereum.")]
	public decimal MintPrice { get; set; } = 0.05M;
}

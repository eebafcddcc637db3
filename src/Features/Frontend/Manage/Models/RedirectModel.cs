/*
 * Form model for choosing a redirect target, either the owner itself or a typed address.
 * ActualAddress returns a constant address whenever RedirectToSelf is true and otherwise passes
 * RedirectAddress through. A class-level attribute checks the typed address only when
 * self-redirect is off.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Models;

[ConditionalRegex(ErrorMessage = "The address provided must be a valid Ethereum address (starting with 0x).")]
public class RedirectModel
{
	public string ActualAddress
	{
		get
		{
			if (RedirectToSelf) return "0x0000000000000000000000000000000000000000";
			return RedirectAddress;
		}
	}

	public bool RedirectToSelf { get; set; } = true;
	public string RedirectAddress { get; set; } = string.Empty;
}

public class ConditionalRegex : ValidationAttribute
{
	public override bool IsValid(object? value)
	{
		// Applied at class level, so value is the whole model; any other type fails.
		if (value is not RedirectModel mModel) return false;
		// An empty or malformed RedirectAddress still passes while RedirectToSelf is set.
		if (mModel.RedirectToSelf) return true;
		
		// Requires exactly 42 characters: lowercase "0x" then 40 hex digits of either case, so
		// "0x" with 39 or 41 digits fails, as does "0X".
		var mRegex = new Regex("^0x[a-fA-F0-9]{40}$");
		return mRegex.IsMatch(mModel.RedirectAddress);
	}
}

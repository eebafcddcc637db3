using System.ComponentModel.DataAnnotations;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Models;

/// <summary>The label typed for a new subdomain; empty until typed (the forms check its length themselves).</summary>
public class RegisterSubdomainModel
{
    [MaxLength(ModelLimits.MaxLabelLength)]
    [RegularExpression("^[a-z0-9-]*$", ErrorMessage = "Use lowercase letters, digits and hyphens only.")]
    public string Prefix { get; set; } = "";
}

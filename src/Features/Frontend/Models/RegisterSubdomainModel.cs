using System.ComponentModel.DataAnnotations;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Models;

/// <summary>The label typed for a new subdomain, without the domain; starts empty (the forms read Prefix.Length).</summary>
public class RegisterSubdomainModel
{
    [MaxLength(63), RegularExpression("^[a-z0-9-]+$", ErrorMessage = "Use lowercase letters, digits and hyphens only.")]
    public string Prefix { get; set; } = "";
}

/*
 * Carries optional notes for editing and limits them to 1024 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace ZenmeLin.BlazorWasm.Features.Admin.Users.InspectUser.Models;

public class ModifyNotesModel
{
    public ModifyNotesModel(string? notes)
    {
        Notes = notes;
    }
    
    /// <summary>
    /// A null value passes this check, and only a longer non-null string fails.
    /// </summary>
    [StringLength(1024, ErrorMessage = "Maximum notes length is 1024 characters.")]
    public string? Notes { get; set; }
}

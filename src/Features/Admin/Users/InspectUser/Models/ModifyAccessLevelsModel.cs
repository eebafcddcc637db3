using System.ComponentModel.DataAnnotations;
using ZenmeLin.Common.Enums;

namespace ZenmeLin.BlazorWasm.Features.Admin.Users.InspectUser.Models;

/// <summary>
/// Form model for changing a wallet's flag-combined access levels, limited to the levels the
/// editing operator holds.
/// </summary>
public class ModifyAccessLevelsModel
{
    public ModifyAccessLevelsModel(AccessLevel accessLevelToModify, AccessLevel operatorAccessLevel)
    {
        AccessLevelToModify = accessLevelToModify;
        OperatorAccessLevel = operatorAccessLevel;
        // Preselects every non-None flag already set on the wallet, so an unchanged submit has no
        // changes.
        AccessLevels = new List<AccessLevel>(Enum.GetValues<AccessLevel>().Distinct().Where(x => x != AccessLevel.None && accessLevelToModify.HasFlag(x))); //Preselect the access levels the wallet already has
    }
    
    [Required]
    [MinLength(1, ErrorMessage = "At least one access level is required")]
    public List<AccessLevel> AccessLevels { get; set; } = null!;
    
    /// <summary>
    /// OR-combines the selected levels into one flag value, e.g. [1, 4] gives 5; an empty list
    /// gives None.
    /// </summary>
    public AccessLevel AccessLevel => AccessLevels.Any()
        ? AccessLevels.Aggregate((prev, next) => prev | next)
        : AccessLevel.None;
    
    private AccessLevel AccessLevelToModify { get; }
    public AccessLevel OperatorAccessLevel { get; }
    /// <summary>
    /// This is used for validation that you can only add or remove access levels which you're allowed to modify.
    /// Essentially, you can only add or remove access levels that you already have.
    /// </summary>
    [Compare(nameof(OperatorAccessLevel), ErrorMessage = "You can only add or remove access levels which you already own.")]
    public AccessLevel AccessLevelCheck =>
        (AccessLevelToModify ^ AccessLevel) //Get the changes
        | OperatorAccessLevel; //Merge with our own permissions - the result only equals them when every change is one we own

    /// <summary>
    /// The changed access levels that the operator doesn't own, or null when there are none
    /// </summary>
    public AccessLevel? LevelsWithIssues
    {
        get
        {
            // Keeps only the changed bits outside the operator's set, e.g. changes 6 with operator
            // 2 leaves 4.
            var levelsWithIssues = AccessLevelCheck & ~OperatorAccessLevel; //This gives out all access levels that the operator doesn't have (gets cut off by the AND operator)
            return levelsWithIssues == AccessLevel.None
                ? null
                : levelsWithIssues;
        }
    }
}

using ZenmeLin.Common.Enums;

namespace ZenmeLin.BlazorWasm.Features.Admin.Users.Models;

/// <summary>One access level as an option of the access-level multi-select: its value and its name.</summary>
public class AccessLevelDescriptor(AccessLevel accessLevel)
{
    public AccessLevel AccessLevel { get; } = accessLevel;
    public string Name => AccessLevel.ToString();
}

namespace ZenmeLin.Web3Lib.Contracts.SELTETECRoles;

/// <summary>Role ids of the site's access-controlled contracts (AccessControl style bytes32 ids).</summary>
public static class Roles
{
    /// <summary>The admin role: bytes32 zero.</summary>
    public static readonly byte[] DefaultAdminRole = new byte[32];
}

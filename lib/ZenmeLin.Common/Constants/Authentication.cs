namespace ZenmeLin.Common.Constants;

/// <summary>The sign-in challenge is "{UTC time:u}\n{Message}", valid for ChallengeValidity.</summary>
public static class Authentication
{
    public const string Message = "Sign this message to sign in to ZenmeLin. Signing is free: it sends no transaction and costs no gas.";

    public static readonly TimeSpan ChallengeValidity = TimeSpan.FromDays(1);
}

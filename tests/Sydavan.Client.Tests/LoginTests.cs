/*
 * Checks the login rules of an ApplicationNamespace. A second Login on one namespace is refused
 * until a Logout. Credential arrays of length 0 or over 1024 are refused by both Login and Logout
 * before anything reaches the store.
 */
using System;
using Sydavan.Client;
using Xunit;

public class LoginTests
{
    /// <summary>
    /// The GUID in the name gives each test a namespace of its own, so no login left by another
    /// test is in the way.
    /// </summary>
    private static ApplicationNamespace NewNamespace()
    {
        return ApplicationNamespace.GetNamespaceFor("login-" + Guid.NewGuid(), false);
    }

    [Fact]
    public void SecondLoginIsRefusedUntilLogout()
    {
        ApplicationNamespace ns = NewNamespace();
        byte[] creds = { 1, 2, 3 };
        ns.Login(creds);
        Assert.Throws<MultipleLoginException>(() => ns.Login(creds));
        ns.Logout(creds, LogoutScope.Local);
        // After the logout a new login goes through, and null credentials are accepted by both
        // Login and Logout.
        ns.Login(null);
        ns.Logout(null, LogoutScope.StoreWide);
    }

    [Fact]
    public void EmptyAndTooLongCredentialsAreRefused()
    {
        ApplicationNamespace ns = NewNamespace();
        Assert.Throws<ArgumentOutOfRangeException>(() => ns.Login(new byte[0]));
        Assert.Throws<ArgumentOutOfRangeException>(() => ns.Login(new byte[1025]));
        Assert.Throws<ArgumentOutOfRangeException>(() => ns.Logout(new byte[0], LogoutScope.Local));
        Assert.Throws<ArgumentOutOfRangeException>(() => ns.Logout(new byte[1025], LogoutScope.Local));
        // none of them reached the store: a login still goes through
        ns.Login(new byte[1024]);
        ns.Logout(new byte[1024], LogoutScope.Local);
    }
}

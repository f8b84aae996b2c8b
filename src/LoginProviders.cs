using System.Collections.Generic;

/// <summary>
/// The login providers the title offers.
/// </summary>
public static class LoginProviders
{
    private static readonly List<ILoginProvider> Registered = new();

    public static IReadOnlyList<ILoginProvider> All => Registered;

    /// <summary>
    /// Nothing checks for duplicates, so registering a provider twice lists it twice.
    /// </summary>
    public static void Register(ILoginProvider provider) => Registered.Add(provider);
}

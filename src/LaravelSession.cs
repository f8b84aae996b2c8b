using UnityEngine;

/// <summary>
/// Persists the Laravel session (Sanctum token + Nakama custom id) in
/// PlayerPrefs so the game can resume across launches.
/// </summary>
public static class LaravelSession
{
    // Every key the session reads or writes is scoped through NakamaConnection,
    // so values stored under one scope are never read under another.
    private const string TokenPref    = "laravel.token";
    private const string CustomIdPref = "laravel.customId";
    private const string UsernamePref = "laravel.username";
    private const string IsGuestPref  = "laravel.isGuest";

    /// <summary>
    /// An empty string means absent: Get defaults to it and Set stores null as it. A missing or
    /// null token therefore reads as logged out.
    /// </summary>
    public static bool   IsLoggedIn     => !string.IsNullOrEmpty(Token);
    public static string Token          => Get(TokenPref);
    public static string NakamaCustomId => Get(CustomIdPref);
    public static string Username       => Get(UsernamePref);
    /// <summary>
    /// Anything but "1", including a value never saved, reads as not a guest.
    /// </summary>
    public static bool   IsGuest        => Get(IsGuestPref) == "1";

    public static void Save(AuthResponse auth)
    {
        if (auth == null) return;
        Set(TokenPref, auth.Token);
        Set(CustomIdPref, auth.NakamaCustomId);
        Set(UsernamePref, auth.User?.Username);
        // A response without a User is stored as not a guest.
        Set(IsGuestPref, auth.User != null && auth.User.IsGuest ? "1" : "0");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Only the display fields change. The token and custom id stay as they are.
    /// </summary>
    public static void UpdateUser(UserDto user)
    {
        if (user == null) return;
        Set(UsernamePref, user.Username);
        Set(IsGuestPref, user.IsGuest ? "1" : "0");
        PlayerPrefs.Save();
    }

    public static void Clear()
    {
        PlayerPrefs.DeleteKey(Key(TokenPref));
        PlayerPrefs.DeleteKey(Key(CustomIdPref));
        PlayerPrefs.DeleteKey(Key(UsernamePref));
        PlayerPrefs.DeleteKey(Key(IsGuestPref));
        PlayerPrefs.Save();
        // Logging out also drops the wallet's server cache, so the cached balance does not outlive
        // the session.
        Wallet.ClearServerCache();
    }

    /// <summary>
    /// Every read, write and delete goes through NakamaConnection.Instance, so it must exist before
    /// any member here is used.
    /// </summary>
    private static string Key(string pref)             => NakamaConnection.Instance.Scoped(pref);
    private static string Get(string pref)             => PlayerPrefs.GetString(Key(pref), string.Empty);
    private static void   Set(string pref, string value) => PlayerPrefs.SetString(Key(pref), value ?? string.Empty);
}

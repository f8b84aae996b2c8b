/*
 * Plain data classes that the backend's JSON responses are deserialized into, covering login, the
 * current player, wallet, leaderboard pages, purchases, progression settings, match fees and the
 * social credential sent at login. They hold no logic, and responses nest them: MeResponse and
 * UserDto both carry StatsDto and ProgressionDto, and AuthResponse wraps a UserDto beside the
 * session token.
 */
using System;
using System.Collections.Generic;

// ---------------------------------------------------------------------------
// Response DTOs. These mirror the JSON shapes produced by the Laravel
// Api\* resources, so field names match the backend contract.
// ---------------------------------------------------------------------------

[Serializable]
public class AuthResponse
{
    /// <summary>
    /// LaravelSession.Save persists Token and NakamaCustomId along with the user's Username and
    /// IsGuest, and an empty or null Token leaves IsLoggedIn false.
    /// </summary>
    public string Token;
    public string NakamaCustomId;
    public UserDto User;
}

[Serializable]
public class UserDto
{
    public long Id;
    public string Username;
    public string Country;
    /// <summary>
    /// LaravelSession stores this as "1" or "0".
    /// </summary>
    public bool IsGuest;
    public string[] LinkedProviders;
    public StatsDto Stats;
    public ProgressionDto Progression;
}

[Serializable]
public class ProgressionDto
{
    public string Season;
    public long  Points;
    public string Tier;
    public long  Xp;
    public int   Level;
    public long? NextLevelXp;   // null at the top level — nothing left to earn
    public bool  Ranked;
}

[Serializable]
public class StatsDto
{
    public int Wins;
    public int Losses;
    public int CurrentStreak;
    public int BestStreak;
}

[Serializable]
public class WalletDto
{
    public long Coins;
    public long Diamonds;
}

[Serializable]
public class MeResponse
{
    public UserDto       User;
    public WalletDto     Wallet;
    public StatsDto      Stats;
    public ProgressionDto Progression;
}

[Serializable]
public class LeaderboardResponse
{
    public List<LeaderboardEntryDto> Entries;
    public int    Page;
    public int    PerPage;
    public bool   HasMore;
    public MyRankDto Me;
    public string Season;
    public string Window;
    public string Scope;
}

[Serializable]
public class MyRankDto
{
    /// <summary>
    /// Nullable, so a JSON null rank deserializes to null instead of failing or becoming 0.
    /// </summary>
    public int?  Rank;
    public long  Points;
    public string Tier;
    public bool   Ranked;
}

[Serializable]
public class LeaderboardEntryDto
{
    public int    Rank;
    public long   UserId;
    public string Username;
    public string Country;
    public string Tier;
    public long   Points;
    public int    CurrentStreak;
    public int    Wins;
    public int    Losses;
    public float  Ratio;
}

[Serializable]
public class PurchaseResponse
{
    public string Sku;
    public WalletDto Wallet;
}

[Serializable]
public class ProgressionConfigDto
{
    public SeasonDto Season;
    public List<TierDto> Tiers;
    public Dictionary<string, long> Points;
    public List<long> Levels;
    public int MaxLevel;
}

[Serializable]
public class SeasonDto
{
    public string Key;
    /// <summary>
    /// Kept as raw strings, and nothing here parses them into dates.
    /// </summary>
    public string StartsAt;
    public string EndsAt;
}

[Serializable]
public class TierDto
{
    public string Key;
    public string Label;
    public long   MinPoints;
}

/// <summary>What GET /match/fees returns — mode key → entry fee.</summary>
[Serializable]
public class MatchFeesDto
{
    /// <summary>
    /// Keys are the strings GameMode.ToModeKey returns. MatchFees.For answers 0 for a mode with no
    /// entry, and a null Fees becomes an empty table.
    /// </summary>
    public Dictionary<string, long> Fees;
}

/// <summary>A provider credential in the shape AuthController expects.</summary>
[Serializable]
public class SocialCredential
{
    public string Provider;
    public string Token;
}

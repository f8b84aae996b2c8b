using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// What a queue costs per mode, and whether the local player can pay it.
///
/// This exists so the player finds out before queueing that he cannot pay the
/// entry fee.
///
/// Cached, because the menu asks once per button and the fees do not change at runtime.
/// Fail-open: if the table cannot be read, <see cref="CheckAsync"/> lets the queue
/// through rather than blocking the menu behind a fee lookup.
/// </summary>
public static class MatchFees
{
    private static Dictionary<string, long> _fees;
    private static Task _inFlight;

    /// <summary>Raised once the table has arrived, so buttons showing a cost can redraw.</summary>
    public static event Action Loaded;

    public static bool IsLoaded => _fees != null;

    /// <summary>The entry fee for <paramref name="mode"/>, or 0 when none is known.</summary>
    public static long For(GameMode mode)
    {
        string key = mode.ToModeKey();
        if (key == null || _fees == null) return 0;
        return _fees.TryGetValue(key, out long fee) ? fee : 0;
    }

    public static Task EnsureLoadedAsync()
    {
        // A cached table wins, then a shared in-flight fetch, so concurrent callers share one
        // request.
        if (_fees != null) return Task.CompletedTask;
        if (_inFlight != null) return _inFlight;
        var fetch = FetchAsync();
        // A fetch that completed synchronously has already run its finally. Storing it would leave
        // _inFlight set for good and block every retry.
        if (!fetch.IsCompleted) _inFlight = fetch;
        return fetch;
    }

    private static async Task FetchAsync()
    {
        try
        {
            // Returns without caching, so a later call tries again. Meanwhile every fee reads 0
            // and queues pass.
            if (!LaravelSession.IsLoggedIn || !LaravelApi.IsConfigured) return;
            var response = await LaravelApi.GetAsync<MatchFeesDto>("/match/fees");
            // A null response caches an empty table. Every fee then reads 0, with no retry.
            _fees = response?.Fees ?? new Dictionary<string, long>();
            Loaded?.Invoke();
        }
        catch (Exception e)
        {
            // Not cached, so the next ask retries.
            Debug.LogWarning($"MatchFees: could not fetch entry fees ({e.Message}).");
        }
        finally
        {
            _inFlight = null;
        }
    }

    /// <summary>
    /// Whether the local player may queue for <paramref name="mode"/>, and what it says when he may not.
    /// </summary>
    public static async Task<EntryCheck> CheckAsync(GameMode mode)
    {
        await EnsureLoadedAsync();

        long fee = For(mode);
        // A fee of 0 covers both free modes and an unknown table, which keeps this fail-open.
        if (fee <= 0 || !LaravelSession.IsLoggedIn)
            return new EntryCheck { Fee = fee, CanQueue = true };

        // Checked against the local wallet balance. With fee 500 and 300 coins the message reads
        // "You need 500 coins … You have 300."
        if (Wallet.Coins < fee)
            return new EntryCheck
            {
                Fee = fee,
                CanQueue = false,
                Message = $"You need {fee:N0} coins to play {mode.DisplayName()}. You have {Wallet.Coins:N0}.",
            };

        return new EntryCheck { Fee = fee, CanQueue = true };
    }

    public struct EntryCheck
    {
        public long Fee;
        public bool CanQueue;
        /// <summary>Shown to the player when <see cref="CanQueue"/> is false.</summary>
        public string Message;
    }
}

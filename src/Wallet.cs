/// <summary>
/// The player's balance as the server last reported it.
/// </summary>
public static class Wallet
{
    /// <summary>Coins from the last server read; 0 when there is none.</summary>
    public static long Coins { get; private set; }

    public static void SetServerCache(WalletDto wallet) => Coins = wallet?.Coins ?? 0;

    public static void ClearServerCache() => Coins = 0;
}

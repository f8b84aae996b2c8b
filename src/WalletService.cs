using System.Threading.Tasks;

/// <summary>
/// Reads the player's account and wallet from the backend.
/// </summary>
public static class WalletService
{
    public static async Task RefreshAsync()
    {
        MeResponse me = await LaravelApi.GetAsync<MeResponse>("/me");
        LaravelSession.UpdateUser(me?.User);
        Wallet.SetServerCache(me?.Wallet);
    }
}

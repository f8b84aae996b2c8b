// Stand-in for a platform sign-in SDK (Google Play Games, Sign in with Apple, Facebook): it signs
// in as the account it was made with, and its credential's token is that account's name, which
// the stand-in backend reads as that account.
using System.Threading.Tasks;

public class StandInLoginProvider : ILoginProvider
{
    public StandInLoginProvider(string providerKey, string account, bool isAvailable = true)
    {
        ProviderKey = providerKey;
        Account = account;
        IsAvailable = isAvailable;
    }

    public string ProviderKey { get; }

    /// <summary>The account the next sign-in is made as.</summary>
    public string Account { get; set; }

    public bool IsAvailable { get; }

    public Task<SocialCredential> SignInAsync() =>
        Task.FromResult(new SocialCredential { Provider = ProviderKey, Token = Account });
}

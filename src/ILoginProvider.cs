using System.Threading.Tasks;

/// <summary>
/// A social sign-in the login panel can offer.
/// </summary>
public interface ILoginProvider
{
    /// <summary>The backend's name for the provider, e.g. "google_play".</summary>
    string ProviderKey { get; }

    bool IsAvailable { get; }

    Task<SocialCredential> SignInAsync();
}

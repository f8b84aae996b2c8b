using System;
using System.Linq;
using System.Threading.Tasks;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Login panel: social providers sign in and exchange their credential at the
/// backend; Guest uses a stable device id. Either way the game then connects
/// through <see cref="NakamaConnection.ConnectAsync"/> and raises
/// <see cref="OnAuthCompleted"/>.
/// </summary>
public class LoginScreen : MonoBehaviour
{
    [SerializeField] private Button googlePlayButton;
    [SerializeField] private Button appleButton;
    [SerializeField] private Button facebookButton;
    // Header over the social buttons only, so it hides when every provider is
    // switched off and the panel collapses to Guest-only.
    [SerializeField] private GameObject socialSeparator;
    [SerializeField] private Button guestButton;
    [SerializeField] private TMP_Text statusText;

    private bool _busy;

    private static OnlineConfig Config =>
        NetworkManager.singleton != null
            ? NetworkManager.singleton.GetComponent<MatchmakingService>()?.Config
            : null;

    /// <summary>Fired once this player holds a working session.</summary>
    public static event Action OnAuthCompleted;

    /// <summary>
    /// Listeners are added once here and never removed; re-enabling the panel does not stack
    /// duplicates.
    /// </summary>
    private void Awake()
    {
        if (guestButton != null)
            guestButton.onClick.AddListener(() => RunAsync(HandleGuestAsync));
        WireProvider(googlePlayButton, "google_play");
        WireProvider(appleButton, "apple");
        WireProvider(facebookButton, "facebook");
    }

    private void OnEnable()
    {
        SetStatus(string.Empty);
        ApplyRegistration(googlePlayButton, "google_play");
        ApplyRegistration(appleButton, "apple");
        ApplyRegistration(facebookButton, "facebook");
        if (socialSeparator != null)
        {
            // Checked after ApplyRegistration so the separator follows the buttons' final
            // visibility.
            bool anySocial = new[] { googlePlayButton, appleButton, facebookButton }
                .Any(b => b != null && b.gameObject.activeSelf);
            socialSeparator.SetActive(anySocial);
        }
    }

    private void WireProvider(Button button, string providerKey)
    {
        if (button == null) return;
        button.onClick.AddListener(() => RunAsync(() => HandleSocialAsync(providerKey)));
    }

    // A button stays up only if its provider is registered and available here.
    private void ApplyRegistration(Button button, string providerKey)
    {
        // Buttons already hidden stay hidden; the first matching provider key decides the rest.
        if (button == null || !button.gameObject.activeSelf) return;
        ILoginProvider provider = LoginProviders.All.FirstOrDefault(p => p.ProviderKey == providerKey);
        button.gameObject.SetActive(provider != null && provider.IsAvailable);
    }

    private async Task RunAsync(Func<Task> flow)
    {
        // Drops clicks while a flow runs, so a double tap cannot start two logins; _busy is
        // cleared in finally even on failure.
        if (_busy) return;
        _busy = true;
        SetStatus(string.Empty);
        try
        {
            await flow();
        }
        catch (LaravelApiException ex)
        {
            // Backend errors show their own message; anything else gets a generic text and goes to
            // the log.
            SetStatus(ex.Message);
        }
        catch (Exception ex)
        {
            SetStatus("Something went wrong. Please try again.");
            Debug.LogError($"LoginScreen: {ex}");
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task HandleGuestAsync()
    {
        LaravelApi.Configure(Config);
        string deviceId = NakamaConnection.Instance.GetOrCreateDeviceId();
        AuthResponse auth = await LaravelApi.PostAsync<object, AuthResponse>(
            "/auth/guest", new { device_id = deviceId });

        await CompleteAuthAsync(auth);
    }

    private async Task HandleSocialAsync(string providerKey)
    {
        ILoginProvider provider = LoginProviders.All.FirstOrDefault(p => p.ProviderKey == providerKey);
        // An unknown provider returns quietly with no status message.
        if (provider == null) return;

        SocialCredential credential = await provider.SignInAsync();

        LaravelApi.Configure(Config);
        AuthResponse auth = await LaravelApi.PostAsync<object, AuthResponse>(
            "/auth/social",
            new { provider = credential.Provider, token = credential.Token });

        await CompleteAuthAsync(auth);
    }

    private async Task CompleteAuthAsync(AuthResponse auth)
    {
        // Order matters: the backend session is saved, the old Nakama session dropped, then Nakama
        // connects and the wallet refreshes, all before the panel hides and OnAuthCompleted fires.
        LaravelSession.Save(auth);

        // Drop any earlier Nakama session before connecting with the new login.
        NakamaConnection.Instance.ClearSession();

        await NakamaConnection.Instance.ConnectAsync(Config);
        await WalletService.RefreshAsync();

        gameObject.SetActive(false);
        OnAuthCompleted?.Invoke();
    }

    private void SetStatus(string message)
    {
        if (statusText != null) statusText.text = message;
    }
}

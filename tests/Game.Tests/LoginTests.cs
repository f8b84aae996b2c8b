using System.Threading.Tasks;
using TMPro;
using UnityEngine.UI;
using Xunit;

public class LoginTests : SceneTest
{
    static LoginTests()
    {
        LoginProviders.Register(new StandInLoginProvider("google_play", "gus"));
        // An empty account gives an empty token, and the backend rejects it with the message
        // checked in BackendErrorShowsItsMessageAndKeepsThePanel.
        LoginProviders.Register(new StandInLoginProvider("facebook", ""));
    }

    [Fact]
    public void GuestLoginSavesTheSessionConnectsNakamaAndLoadsTheWallet()
    {
        Rig();
        LoginScreen login = LoginPanel();

        Assert.True(Click(login, "guestButton"));

        Assert.StartsWith("Guest-", LaravelSession.Username);
        Assert.True(LaravelSession.IsGuest);
        Assert.True(NakamaConnection.Instance.Socket.IsConnected);
        Assert.Equal(200, Wallet.Coins);
        Assert.False(login.gameObject.activeSelf);
    }

    [Fact]
    public void SocialLoginShowsOnlyRegisteredProvidersAndSignsInAsThatAccount()
    {
        Rig();
        LoginScreen login = LoginPanel();
        Assert.False(Field<Button>(login, "appleButton").gameObject.activeSelf);

        Assert.True(Click(login, "googlePlayButton"));

        Assert.Equal("gus", LaravelSession.Username);
        Assert.False(LaravelSession.IsGuest);
        Assert.True(NakamaConnection.Instance.Socket.IsConnected);
    }

    [Fact]
    public void BackendErrorShowsItsMessageAndKeepsThePanel()
    {
        Rig();
        LoginScreen login = LoginPanel();

        // Click returns false because the error reached the status text and no completion event
        // was raised.
        Assert.False(Click(login, "facebookButton"));

        Assert.Equal("The token field is required.", Field<TMP_Text>(login, "statusText").text);
        Assert.True(login.gameObject.activeSelf);
    }

    [Fact]
    public void EntryFeeCheckRefusesAModeTheWalletCannotPay()
    {
        Rig();
        Assert.True(Click(LoginPanel(), "guestButton"));
        // 2v2 is checked directly and can be queued. 5v5 goes through a MatchmakingScreen, whose
        // status compares the 250-coin fee with the wallet's 200.
        Task<MatchFees.EntryCheck> twoVsTwo = MatchFees.CheckAsync(GameMode.TwoVsTwo);
        var status = Add<TMP_Text>("Status5v5");
        Add<MatchmakingScreen>("Matchmaking5v5", "mode", GameMode.FiveVsFive, "statusText", status);

        // RunUntil keeps running frames until both the task and the screen's own check have
        // finished.
        UnityEngine.Engine.RunUntil(() => twoVsTwo.IsCompleted && status.text.StartsWith("You"));

        Assert.True(twoVsTwo.Result.CanQueue);
        Assert.Equal("You need 250 coins to play 5v5. You have 200.", status.text);
    }
}

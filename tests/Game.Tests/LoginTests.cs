using TMPro;
using UnityEngine.UI;
using Xunit;

public class LoginTests : SceneTest
{
    [Fact]
    public void GuestLoginSavesTheSessionConnectsNakamaAndLoadsTheWallet()
    {
        Rig();
        LoginScreen login = LoginPanel();

        Assert.True(Click(Field<Button>(login, "guestButton")));

        Assert.StartsWith("Guest-", LaravelSession.Username);
        Assert.True(LaravelSession.IsGuest);
        Assert.True(NakamaConnection.Instance.Socket.IsConnected);
        Assert.Equal(200, Wallet.Coins);
        Assert.False(login.gameObject.activeSelf);
    }
}

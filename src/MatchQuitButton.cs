/*
 * Leaves the current match. Solo play just loads the home scene, and a present matchmaking service
 * takes over the exit itself. Otherwise the local network role is shut down before home loads.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Leave-match button: hands off to the matchmaking service when present,
/// otherwise stops networking and loads the home scene.
/// </summary>
public class MatchQuitButton : MonoBehaviour
{
    public string homeSceneName = "Home";

    public void Quit()
    {
        if (GlobalScript.CurrentGameMode == GameMode.Solo)
        {
            SceneManager.LoadScene(homeSceneName);
            return;
        }
        NetworkManager manager = NetworkManager.singleton;
        if (manager != null)
        {
            MatchmakingService service = manager.GetComponent<MatchmakingService>();
            if (service != null)
            {
                service.QuitToHome();
                return;
            }
            else
            {
                bool hosting = NetworkServer.active && NetworkClient.isConnected;
                bool connected = NetworkClient.isConnected || NetworkClient.active;
                bool serverOnly = NetworkServer.active;

                // Host is tested first because a host also counts as connected and as
                // server-active; a plain client stops its client, and a server-only process stops
                // its server.
                if (hosting)
                    manager.StopHost();
                else if (connected)
                    manager.StopClient();
                else if (serverOnly)
                    manager.StopServer();
            }
        }

        SceneManager.LoadScene(homeSceneName);
    }
}

using System;
using System.Threading.Tasks;
using Mirror;
using Nakama;
using UnityEngine;

/// <summary>
/// The game's one Nakama session and socket, and the per-server scope of its saved keys.
/// </summary>
public class NakamaConnection
{
    private const string DeviceIdPref = "nakama.deviceId";

    public static NakamaConnection Instance { get; } = new NakamaConnection();

    private ISession _session;

    /// <summary>The open socket, or null before <see cref="ConnectAsync"/>.</summary>
    public ISocket Socket { get; private set; }

    /// <summary>
    /// <paramref name="pref"/> under the rig's Nakama server, so two servers never share keys.
    /// </summary>
    public string Scoped(string pref)
    {
        OnlineConfig config = NetworkManager.singleton != null
            ? NetworkManager.singleton.GetComponent<MatchmakingService>()?.Config
            : null;
        return config == null ? pref : $"{config.nakamaHost}:{config.nakamaPort}/{pref}";
    }

    /// <summary>A stable id for this device, made once and kept in PlayerPrefs.</summary>
    public string GetOrCreateDeviceId()
    {
        string key = Scoped(DeviceIdPref);
        string id = PlayerPrefs.GetString(key, string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString();
            PlayerPrefs.SetString(key, id);
            PlayerPrefs.Save();
        }
        return id;
    }

    public void ClearSession()
    {
        Socket?.CloseAsync();
        Socket = null;
        _session = null;
    }

    /// <summary>Authenticates as the Laravel session's custom id and opens the socket.</summary>
    public async Task ConnectAsync(OnlineConfig config)
    {
        var client = new Client(config.nakamaScheme, config.nakamaHost, config.nakamaPort, config.nakamaServerKey);
        _session = await client.AuthenticateCustomAsync(LaravelSession.NakamaCustomId, LaravelSession.Username);
        Socket = Nakama.Socket.From(client);
        await Socket.ConnectAsync(_session);
    }
}

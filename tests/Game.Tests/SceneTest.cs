using System;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene and builds the objects it needs, as a scene file holds them.
/// </summary>
public abstract class SceneTest
{
    private static BackendServer _backend;

    protected SceneTest()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        NetworkServer.connections.Clear();
        MirrorTicketAuthenticator.Authed.Clear();
        Engine.Frame();
    }

    /// <summary>The stand-in Laravel and Nakama servers, started once on free ports.</summary>
    protected static BackendServer Backend
    {
        get
        {
            if (_backend == null)
            {
                _backend = new BackendServer();
                _backend.Start();
            }
            return _backend;
        }
    }

    protected static T Add<T>(string name, params object[] fields) where T : Component, new() => Engine.Place<T>(name, true, fields);

    /// <summary>The network rig, its service pointed at the stand-in backend.</summary>
    protected static NetworkManager Rig()
    {
        var go = new GameObject("NetworkRig", false);
        NetworkManager manager = go.AddComponent<NetworkManager>();
        manager.transport = go.AddComponent<TelepathyTransport>();
        manager.authenticator = go.AddComponent<MirrorTicketAuthenticator>();
        OnlineConfig config = go.AddComponent<MatchmakingService>().Config;
        config.laravelBaseUrl = $"http://127.0.0.1:{Backend.ApiPort}/api";
        config.nakamaPort = Backend.NakamaPort;
        go.SetActive(true);
        return manager;
    }

    /// <summary>A login panel with every button; returns its status text.</summary>
    protected static LoginScreen LoginPanel()
    {
        return Add<LoginScreen>("LoginPanel",
            "googlePlayButton", Add<Button>("GooglePlayButton"),
            "appleButton", Add<Button>("AppleButton"),
            "facebookButton", Add<Button>("FacebookButton"),
            "guestButton", Add<Button>("GuestButton"),
            "statusText", Add<TMP_Text>("LoginStatus"));
    }

    /// <summary>Clicks a login button and runs frames until the login completes or fails.</summary>
    protected static bool Click(LoginScreen login, string button)
    {
        bool done = false;
        Action complete = () => done = true;
        LoginScreen.OnAuthCompleted += complete;
        Assert.True(Field<Button>(login, button).gameObject.activeSelf);
        Field<Button>(login, button).onClick.Invoke();
        Engine.RunUntil(() => done || Field<TMP_Text>(login, "statusText").text != string.Empty, 5);
        LoginScreen.OnAuthCompleted -= complete;
        return done;
    }

    protected static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
}

using System;

/// <summary>
/// Where the backend and the Nakama server are, and what the match allows.
/// </summary>
[Serializable]
public class OnlineConfig
{
    public string laravelBaseUrl = "http://127.0.0.1:8000/api";
    public string nakamaScheme = "http";
    public string nakamaHost = "127.0.0.1";
    public int nakamaPort = 7350;
    public string nakamaServerKey = "defaultkey";
    public bool enableTextChat = true;
}

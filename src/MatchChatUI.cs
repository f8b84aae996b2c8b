using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelvoDor.Customization;

/// <summary>
/// Match chat panel: a transcript of <see cref="MatchChat"/> messages plus an
/// input field. Optional and prefab-agnostic - wire only what the overlay
/// prefab has, everything else may stay empty. Team-coloured names, a
/// team-only toggle, received-while-closed badge, and a collapsible
/// panel toggle.
/// </summary>
public class MatchChatUI : MonoBehaviour
{
    [Header("Log")]
    [Tooltip("Text the transcript is appended to. Put it inside a ScrollRect for scrolling.")]
    [SerializeField] private TMP_Text logText;
    [Tooltip("Optional: scrolled to the bottom whenever a message arrives.")]
    [SerializeField] private ScrollRect scrollRect;
    [Tooltip("Lines kept before the oldest is dropped.")]
    [SerializeField] private int maxLines = 60;

    [Header("Input")]
    [Tooltip("Optional. Without one this panel is receive-only.")]
    [SerializeField] private TMP_InputField input;
    [SerializeField] private Button sendButton;
    [Tooltip("Optional: when on, messages go to the sender's team only.")]
    [SerializeField] private Toggle teamOnlyToggle;

    [Header("Appearance")]
    [Tooltip("Colour for team 0 / team 1 names, matching the player header materials.")]
    [SerializeField] private Color teamAColor = new Color(0.95f, 0.35f, 0.35f);
    [SerializeField] private Color teamBColor = new Color(0.35f, 0.6f, 0.95f);
    [Tooltip("Prefix on a team-only message so it is obviously not all-chat.")]
    [SerializeField] private string teamOnlyPrefix = "[TEAM] ";

    [Header("Panel")]
    [Tooltip("Optional: the collapsible chat body. Leave empty for an always-visible log.")]
    [SerializeField] private GameObject panel;
    [SerializeField] private Button toggleButton;
    [Tooltip("Optional: shown with the unread count while the panel is closed.")]
    [SerializeField] private GameObject unreadBadge;
    [SerializeField] private TMP_Text unreadText;

    private readonly List<string> _lines = new List<string>();
    private int _unread;

    private void Awake()
    {
        // Caps typed input at the length the server keeps.
        if (input != null) input.characterLimit = MatchChat.MaxLength;
    }

    private void OnEnable()
    {
        MatchChat.OnMessage += HandleMessage;
        if (sendButton != null) sendButton.onClick.AddListener(SubmitFromInput);
        if (toggleButton != null) toggleButton.onClick.AddListener(TogglePanel);
        // Enter in the field sends too.
        if (input != null) input.onSubmit.AddListener(_ => SubmitFromInput());

        // Outside a running client, or with text chat switched off, the panel
        // starts hidden.
        if (!NetworkClient.active || !TextChatEnabled)
        {
            if (panel != null) panel.SetActive(false);
        }
        Redraw();
        RefreshUnread();
    }

    private void OnDisable()
    {
        MatchChat.OnMessage -= HandleMessage;
        if (sendButton != null) sendButton.onClick.RemoveListener(SubmitFromInput);
        if (toggleButton != null) toggleButton.onClick.RemoveListener(TogglePanel);
        if (input != null) input.onSubmit.RemoveAllListeners();
    }

    /// <summary>Wired to the panel's send button; also runs on input submit.</summary>
    public void SubmitFromInput()
    {
        if (input == null) return;
        string text = input.text;
        // Blank or whitespace-only text is ignored and the field is left as it is.
        if (string.IsNullOrWhiteSpace(text)) return;
        bool teamOnly = teamOnlyToggle != null && teamOnlyToggle.isOn;
        // The field is cleared only when Send returns true, so text that was not sent stays for a
        // retry.
        if (MatchChat.Send(text, teamOnly))
        {
            input.text = string.Empty;
            input.ActivateInputField();
        }
    }

    /// <summary>Wired to the collapse button; also used by callers directly.</summary>
    public void TogglePanel()
    {
        if (panel == null) return;
        panel.SetActive(!panel.activeSelf);
        if (panel.activeSelf)
        {
            // Opening the panel counts everything as read; the badge hides once the count is zero.
            _unread = 0;
            RefreshUnread();
            ScrollToBottom();
        }
    }

    /// <summary>
    /// Raised for each message with the head variant and skin unpacked from the
    /// sender's avatar; both are -1 when the message carries no packed avatar.
    /// </summary>
    public event Action<string, int, int, int, string, bool> MessageWithAvatar;

    private void HandleMessage(string senderName, int team, int packedAvatar,
        string message, bool teamOnly)
    {
        // Any team other than 1 gets team A's colour.
        string color = ColorUtility.ToHtmlStringRGB(team == 1 ? teamBColor : teamAColor);
        string prefix = teamOnly ? teamOnlyPrefix : string.Empty;
        // noparse on both halves: chat text must never reach the rich-text
        // parser (styling someone else's message, or a malformed tag).
        _lines.Add($"{prefix}<color=#{color}><noparse>{senderName}</noparse></color>: <noparse>{message}</noparse>");

        // Head variant and skin index for avatar-aware subscribers; packed -1
        // leaves both at -1.
        int headVariant = -1;
        int skin = -1;
        if (packedAvatar != MatchChat.UnknownAvatar)
        {
            AvatarLoadout avatar = AvatarLoadout.Unpack(packedAvatar);
            // headVariant is the first variant, and stays -1 when the unpacked loadout has no
            // variants.
            if (avatar.variants != null && avatar.variants.Length > 0) headVariant = avatar.variants[0];
            skin = avatar.skin;
        }
        MessageWithAvatar?.Invoke(senderName, team, headVariant, skin, message, teamOnly);

        // Trims from the front so only the newest maxLines lines stay; e.g. 61 lines with maxLines
        // 60 drops the oldest one.
        if (_lines.Count > maxLines) _lines.RemoveRange(0, _lines.Count - maxLines);
        Redraw();

        // With no collapsible panel assigned, the log counts as always open: no unread count, just
        // a scroll.
        if (panel != null && !panel.activeSelf)
        {
            _unread++;
            RefreshUnread();
        }
        else
        {
            ScrollToBottom();
        }
    }

    // Text chat is on unless the server config switches it off.
    private static bool TextChatEnabled
    {
        get
        {
            NetworkManager manager = NetworkManager.singleton;
            // A missing manager, service or config all mean chat stays on; only an explicit false
            // in the config turns it off.
            if (manager == null) return true;
            MatchmakingService matchmaking = manager.GetComponent<MatchmakingService>();
            return matchmaking == null || matchmaking.Config == null || matchmaking.Config.enableTextChat;
        }
    }

    private void Redraw()
    {
        if (logText != null) logText.text = string.Join("\n", _lines);
    }

    private void RefreshUnread()
    {
        if (unreadBadge != null) unreadBadge.SetActive(_unread > 0);
        // Counts above 99 show as "99+", e.g. 150 unread reads "99+".
        if (unreadText != null) unreadText.text = _unread > 99 ? "99+" : _unread.ToString();
    }

    private void ScrollToBottom()
    {
        // StartCoroutine throws on an inactive object, so the scroll is skipped while disabled.
        if (scrollRect == null || !isActiveAndEnabled) return;
        StartCoroutine(ScrollNextFrame());
    }

    private IEnumerator ScrollNextFrame()
    {
        // Layout must rebuild the text's height first, or the jump lands short.
        yield return null;
        Canvas.ForceUpdateCanvases();
        scrollRect.verticalNormalizedPosition = 0f;
    }
}

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Admits a client to the match server only with a ticket the matchmaker signed, and records
/// who holds each admitted connection.
/// </summary>
public class MirrorTicketAuthenticator : NetworkAuthenticator
{
    [Tooltip("Shared with the matchmaker, which signs the tickets.")]
    [SerializeField] private string ticketSecret = "local-match-secret";

    /// <summary>Who each admitted connection is, by connection id. Server-side.</summary>
    public static readonly Dictionary<int, TicketInfo> Authed = new Dictionary<int, TicketInfo>();

    /// <summary>The ticket from this client's match assignment.</summary>
    public string Ticket { get; set; }

    [Serializable]
    public class TicketInfo
    {
        public string Username;
        public int Team;
    }

    public struct TicketMessage : NetworkMessage
    {
        public string ticket;
    }

    public struct TicketResultMessage : NetworkMessage
    {
        public bool accepted;
    }

    public override void OnStartServer()
    {
        Authed.Clear();
        NetworkServer.RegisterHandler<TicketMessage>(OnTicketMessage, false);
    }

    public override void OnStopServer()
    {
        Authed.Clear();
        NetworkServer.UnregisterHandler<TicketMessage>();
    }

    public override void OnStartClient() => NetworkClient.RegisterHandler<TicketResultMessage>(OnResultMessage, false);

    public override void OnStopClient() => NetworkClient.UnregisterHandler<TicketResultMessage>();

    public override void OnClientAuthenticate() => NetworkClient.Send(new TicketMessage { ticket = Ticket });

    private void OnTicketMessage(NetworkConnectionToClient conn, TicketMessage msg)
    {
        TicketInfo info = Verify(msg.ticket);
        if (info == null)
        {
            conn.Send(new TicketResultMessage { accepted = false });
            ServerReject(conn);
            return;
        }
        Authed[conn.connectionId] = info;
        ServerAccept(conn);
        conn.Send(new TicketResultMessage { accepted = true });
    }

    private void OnResultMessage(TicketResultMessage msg)
    {
        if (msg.accepted) ClientAccept();
        else ClientReject();
    }

    /// <summary>
    /// A ticket is "payload.signature": Base64 JSON, and its HMAC-SHA256 under the secret.
    /// Null when the signature does not match.
    /// </summary>
    private TicketInfo Verify(string ticket)
    {
        int dot = ticket?.IndexOf('.') ?? -1;
        if (dot <= 0) return null;
        string payload = ticket.Substring(0, dot);
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(ticketSecret)))
        {
            string expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(payload)));
            if (expected != ticket.Substring(dot + 1)) return null;
        }
        try
        {
            return JsonConvert.DeserializeObject<TicketInfo>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        }
        catch (Exception)
        {
            return null;
        }
    }
}

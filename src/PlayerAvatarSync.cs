using Mirror;

/// <summary>
/// The player's packed avatar loadout, synced to every client.
/// </summary>
public class PlayerAvatarSync : NetworkBehaviour
{
    [SyncVar] public int PackedLoadout = MatchChat.UnknownAvatar;
}

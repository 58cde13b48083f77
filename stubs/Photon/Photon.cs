/*
 * Stand-in for the Photon network service: the room state that the host's part sets, and the
 * types that the game's spawners and run settings hand around.
 */
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool InRoom;
        public static bool IsMasterClient;
    }

    /// <summary>
    /// Sits on each networked object that a spawner creates.
    /// </summary>
    public class PhotonView : MonoBehaviour
    {
    }
}

namespace Photon.Realtime
{
    public class Player
    {
    }
}

// Stand-in for Photon, the game's network: room properties, players and RPCs. No other client lives
// in this process, so an RPC only prints what it would send.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; }
        public Player(int actorNumber) { ActorNumber = actorNumber; }
    }

    public class Room
    {
        public ExitGames.Client.Photon.Hashtable CustomProperties { get; } = new ExitGames.Client.Photon.Hashtable();

        // Merged into the properties, as the server does for everyone in the room.
        public bool SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet)
        {
            foreach (var pair in propertiesToSet) CustomProperties[pair.Key] = pair.Value;
            return true;
        }
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget { All, Others }

    public static class PhotonNetwork
    {
        public static bool OfflineMode;
        public static Room CurrentRoom;
        public static Player LocalPlayer;
        public static Player MasterClient;

        public static bool InRoom { get { return CurrentRoom != null; } }
        public static bool IsMasterClient { get { return OfflineMode || (LocalPlayer != null && LocalPlayer == MasterClient); } }
    }

    public class PhotonView : MonoBehaviour
    {
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            Console.WriteLine("RPC " + methodName + " to " + target + ": " +
                string.Join(", ", parameters.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture))));
        }
    }
}

using FairHazards.Logic;
using Photon.Pun;
using UnityEngine;

namespace FairHazards
{
    // The host writes its hazard settings into one room property, and every client reads them back
    // from the current master client.
    internal static class HostFlag
    {
        /// <summary>
        /// Every player's copy reads and writes this same key, so all of them must use one value
        /// for it.
        /// </summary>
        internal const string RoomKey = "quadero.fairhazards";
        private const float WriteIntervalSeconds = 2f;
        private static float nextWrite;
        private static bool wasWriter;
        private static bool lastActive;

        // Written when this client becomes host, when the switch changes, and otherwise at most every
        // two seconds; a value already in the room is not sent again.
        internal static void Tick()
        {
            if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient)
            {
                wasWriter = false;
                return;
            }

            var active = Plugin.Active;
            // A write is skipped only when this client already wrote last tick, the switch is
            // unchanged and two seconds have not passed. Losing host clears wasWriter, so
            // regaining host writes at once.
            if (wasWriter && active == lastActive && Time.unscaledTime < nextWrite) return;

            wasWriter = true;
            lastActive = active;
            nextWrite = Time.unscaledTime + WriteIntervalSeconds;

            // An empty value tells the clients that the host has the mod switched off.
            var encoded = active ? HazardConfig.LocalHostInfo(PhotonNetwork.LocalPlayer.ActorNumber).Encode() : string.Empty;
            var room = PhotonNetwork.CurrentRoom;
            // Compared as strings. A value that is not a string never matches, so it is
            // overwritten.
            if (room.CustomProperties.TryGetValue(RoomKey, out var existing) && existing as string == encoded) return;

            room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { RoomKey, encoded } });
        }

        // Offline or as host we use our own settings. In a room we believe only the current master
        // client's value, and only when it names their own actor number, so a value left behind by an
        // earlier host is ignored. Resolved once per frame.
        private static int resolvedFrame = -1;
        private static HostInfo resolvedInfo;
        private static bool resolvedActive;

        internal static bool TryGetActive(out HostInfo info)
        {
            // Resolve runs at most once per frame however many patches ask; later calls in the
            // same frame reuse its result.
            if (resolvedFrame != Time.frameCount)
            {
                resolvedFrame = Time.frameCount;
                resolvedActive = Resolve(out resolvedInfo);
            }
            info = resolvedInfo;
            return resolvedActive;
        }

        private static bool Resolve(out HostInfo info)
        {
            info = null;
            if (!Plugin.Active) return false;

            if (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)
            {
                // Offline there may be no local player; actor 0 is used then.
                var local = PhotonNetwork.LocalPlayer != null ? PhotonNetwork.LocalPlayer.ActorNumber : 0;
                info = HazardConfig.LocalHostInfo(local);
                return true;
            }

            var room = PhotonNetwork.CurrentRoom;
            var master = PhotonNetwork.MasterClient;
            if (room == null || master == null) return false;
            if (!room.CustomProperties.TryGetValue(RoomKey, out var value)) return false;

            // An empty value, a foreign actor number or any bad field counts as not active.
            return HostInfo.TryDecode(value as string, master.ActorNumber, out info);
        }
    }
}

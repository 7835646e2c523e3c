using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;
using FairHazards.Logic;

namespace FairHazards {
  internal static class FogClearForReturning {
    // A player who reconnects while the fog is already moving appears inside it. Pull the fog
    // back once, to the usual margin past them, instead of leaving them standing in it.
    //
    // A character that dies before the settle time has passed is not cleared for.
    private static readonly AccessTools.FieldRef<OrbFogHandler, FogSphere> SphereRef =
      AccessTools.FieldRefAccess<OrbFogHandler, FogSphere>("sphere");
    private static readonly AccessTools.FieldRef<OrbFogHandler, FogSphereOrigin[]> OriginsRef =
      AccessTools.FieldRefAccess<OrbFogHandler, FogSphereOrigin[]>("origins");
    private static readonly AccessTools.FieldRef<OrbFogHandler, PhotonView> ViewRef =
      AccessTools.FieldRefAccess<OrbFogHandler, PhotonView>("photonView");

    private static readonly HashSet<int> Seen = new HashSet<int>();
    private static readonly HashSet<int> Present = new HashSet<int>();
    private static readonly Dictionary<int, float> DueAt = new Dictionary<int, float>();
    private static readonly List<int> Gone = new List<int>();

    internal const string Part = "fog clear for returning";
    internal const float SettleSeconds = 2f;

    // False until a full scan has been taken while this is on. It is cleared whenever the
    // feature is turned off, so turning it on in a room does not treat everyone already in it
    // as if they had just arrived.
    private static bool primed;

    /// <summary>
    /// Runs on the host only. Whenever this is off, the player is not the host, or the plugin is
    /// inactive, everything is forgotten, so the next scan only primes again.
    /// </summary>
    internal static void Tick() {
      if (!Plugin.Active || !HazardConfig.ClearForReturningPlayers.Value || !PhotonNetwork.IsMasterClient) {
        Forget();
        return;
      }

      float now = Time.unscaledTime;
      Present.Clear();

      foreach (Character character in Character.AllCharacters) {
        if (character == null || character.data == null || !character.IsPlayerControlled) continue;
        int id = character.GetInstanceID();
        Present.Add(id);

        if (Seen.Add(id)) {
          // The first scan only counts the people already in the room.
          if (primed) DueAt[id] = now + SettleSeconds;
          continue;
        }

        float due;
        // No entry means the player was already present when priming happened, or was already
        // handled. This gives one attempt per arrival.
        if (!DueAt.TryGetValue(id, out due) || now < due) continue;

        // The entry is removed before trying, so the clear is tried only once, even when it
        // relocates nothing. A dead character loses its entry without a clear.
        DueAt.Remove(id);
        if (!character.data.dead) TryClear(character, out _, out _);
      }

      // This is set only after the whole loop, so everyone in the first scan is counted without
      // being given a due time.
      primed = true;

      // An id that stops appearing has gone for good.
      Gone.Clear();
      // Collected into Gone first, because Seen cannot be changed while it is being enumerated.
      foreach (int id in Seen) if (!Present.Contains(id)) Gone.Add(id);
      foreach (int id in Gone) { Seen.Remove(id); DueAt.Remove(id); }
    }

    // One relocation, or nothing when the fog is not one that can be pulled back.
    internal static bool TryClear(Character character, out float before, out float after) {
      before = after = 0f;

      OrbFogHandler fog = Singleton<OrbFogHandler>.Instance;
      if (fog == null || !fog.isMoving || fog.hasArrived) return false;

      FogSphere sphere = SphereRef(fog);
      FogSphereOrigin[] origins = OriginsRef(fog);
      int id = fog.currentID;
      // currentID indexes origins. A value outside it means there is nothing to relocate against.
      if (sphere == null || origins == null || id < 0 || id >= origins.Length || origins[id] == null) return false;

      float distance = Vector3.Distance(sphere.fogPoint, character.Center);
      float? size = FogMath.ClearSize(
        fog.currentSize, distance, FogMath.MetersToUnits(HazardConfig.FogStopMarginMeters()), origins[id].size);
      if (size == null) return false;

      PhotonView view = ViewRef(fog);
      // Checked before any change, so the size is never altered locally when it cannot be sent.
      if (view == null || !PhotonNetwork.InRoom) return false;

      before = fog.currentSize;
      after = size.Value;

      // The new size is set before the RPC so that the RPC carries it. Only the others are sent
      // it, because the host already has the value.
      fog.currentSize = after;
      try {
        view.RPC("RPCA_SyncFog", RpcTarget.Others, fog.currentSize, fog.isMoving);
      } catch {
        // Restored on failure so that the host does not keep a size the clients never got.
        fog.currentSize = before;
        throw;
      }

      Plugin.Log.LogInfo("FairHazards: the fog was pulled back for a player who appeared inside it (" +
        before.ToString("0.0", CultureInfo.InvariantCulture) + " -> " +
        after.ToString("0.0", CultureInfo.InvariantCulture) + ").");
      return true;
    }

    private static void Forget() {
      Seen.Clear();
      DueAt.Clear();
      primed = false;
    }
  }
}

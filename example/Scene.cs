using System;
using System.Collections.Generic;
using System.Globalization;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace FairHazards.Example
{
    // The game's part: one scene of a hosted room in the Caldera, played 50 frames a game second.
    public sealed class Scene
    {
        public const int FramesPerSecond = 50;
        public const float EndSeconds = 90f;
        private const float MovedOnSeconds = 30f;
        private const float ReturningSeconds = 60f;
        private const float ReturningDistance = 200f;

        public readonly Plugin Plugin;
        public readonly OrbFogHandler Fog;
        public readonly LavaRising Lava;
        public readonly Campfire Fire;
        public readonly List<Character> Climbers = new List<Character>();
        public Character Returning;
        public int Frame { get; private set; }

        public float Seconds { get { return Frame / (float)FramesPerSecond; } }

        // The loader's part: the plug-in created as BepInEx creates it.
        public static Plugin Load()
        {
            var plugin = new Plugin();
            plugin.SendMessage("Awake");
            return plugin;
        }

        public Scene(Plugin plugin, float[] distances)
        {
            Plugin = plugin;
            // What the last scene left is gone, as on a scene load.
            Character.AllCharacters.Clear();
            LavaRising.ALL_LAVA.Clear();
            foreach (var old in UnityEngine.Object.FindObjectsByType<Campfire>(FindObjectsSortMode.None)) UnityEngine.Object.Destroy(old);

            var local = new Player(1);
            PhotonNetwork.OfflineMode = false;
            PhotonNetwork.LocalPlayer = local;
            PhotonNetwork.MasterClient = local;
            PhotonNetwork.CurrentRoom = new Room();
            Ascents.currentAscent = 0;
            Ascents.fogEnabled = true;
            LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.English;
            GUIManager.InPauseMenu = false;
            new GUIManager();
            new MapHandler().currentSegment = Segment.Caldera;

            var origins = new FogSphereOrigin[6];
            for (var i = 0; i < origins.Length; i++) origins[i] = new FogSphereOrigin { size = 250f };
            Fog = new OrbFogHandler(new FogSphere(), origins, new PhotonView())
            {
                currentID = (int)Segment.Caldera,
                currentSize = origins[(int)Segment.Caldera].size,
                speed = 5f,
                maxWaitTime = 20f,
            };

            foreach (var distance in distances) Climbers.Add(Climber(distance));
            Character.localCharacter = Climbers[0];
            Character.observedCharacter = null;

            Lava = new LavaRising(new Transform { position = new Vector3(0f, -100f, 0f) })
            {
                risingFieldType = LavaRising.RisingFieldType.Lava,
                requiredSegment = Segment.Caldera,
                topTransform = new Transform { position = new Vector3(0f, 50f, 0f) },
                initialWaitTime = 10f,
                travelTime = 120f,
            };
            Lava.StartWaiting();

            Fire = new Campfire { state = Campfire.FireState.Burning, burnsFor = 60f };
            Fire.transform.position = new Vector3(distances[0] - 2f, 0f, 0f);
        }

        // A climber on the fog's x axis, this far from its centre.
        private static Character Climber(float distance)
        {
            var climber = new Character();
            climber.transform.position = new Vector3(distance, 0f, 0f);
            return climber;
        }

        public void RunUntil(float seconds)
        {
            while (Seconds < seconds - 0.001f) Step();
        }

        public void Step()
        {
            Frame++;
            Time.deltaTime = 1f / FramesPerSecond;
            Time.unscaledTime += Time.deltaTime;
            Time.frameCount++;

            Plugin.SendMessage("Update");
            Fog.Update();
            Lava.Update();
            Fire.Update();

            // Everyone has moved on by now, so the fog sets off if it has not yet.
            if (Frame == MovedOnSeconds * FramesPerSecond && !Fog.isMoving && !Fog.hasArrived) Fog.isMoving = true;
            // A player comes back and appears inside the moving fog.
            if (Frame == ReturningSeconds * FramesPerSecond) Returning = Climber(ReturningDistance);

            if (Frame % (5 * FramesPerSecond) != 0) return;
            Plugin.SendMessage("OnGUI");
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:0.0} s: fog size {1:0.00}, moving {2}, arrived {3}",
                Seconds, Fog.currentSize, Fog.isMoving, Fog.hasArrived));
        }
    }
}

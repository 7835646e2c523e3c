// Stand-in for the game itself: its segments, climbers, fog, rising hazards, campfires and menus,
// each doing the plain work its name says, so the plug-in's patches have something to act on.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public enum Segment { Beach, Tropics, Alpine, Caldera, TheKiln, Peak }

public static class Ascents
{
    public static int currentAscent = 0;
    public static bool fogEnabled = true;
}

public class CharacterData
{
    public bool dead;
}

public class Character : MonoBehaviour
{
    public static List<Character> AllCharacters = new List<Character>();
    public static Character localCharacter;
    public static Character observedCharacter;

    public CharacterData data = new CharacterData();
    public bool IsPlayerControlled = true;
    public Vector3 Center { get { return transform.position; } }

    public Character() { AllCharacters.Add(this); }
}

public class FogSphere : MonoBehaviour
{
    public Vector3 fogPoint;
    public float ENABLE;
}

public class FogSphereOrigin : MonoBehaviour
{
    public float size;
}

public class OrbFogHandler : Singleton<OrbFogHandler>
{
    private FogSphere sphere;
    private FogSphereOrigin[] origins;
    private PhotonView photonView;
    private float syncCounter;

    public int currentID;
    public float currentSize;
    public float speed;
    public float maxWaitTime;
    public float currentWaitTime;
    public bool isMoving;
    public bool hasArrived;
    public bool PlayersAreResting;

    public OrbFogHandler(FogSphere sphere, FogSphereOrigin[] origins, PhotonView photonView)
    {
        this.sphere = sphere; this.origins = origins; this.photonView = photonView;
    }

    public void Update()
    {
        if (!isMoving && !hasArrived)
        {
            currentWaitTime += Time.deltaTime;
            if (TimeToMove()) isMoving = true;
        }
        if (isMoving) Move();
        Sync();
        if (Character.localCharacter != null)
            sphere.ENABLE = Vector3.Distance(sphere.fogPoint, Character.localCharacter.Center) > currentSize ? 1f : 0f;
    }

    private void Move()
    {
        currentSize -= speed * Time.deltaTime;
        if (currentSize <= 30f) { hasArrived = true; isMoving = false; }
    }

    private bool TimeToMove() { return currentWaitTime > maxWaitTime; }

    private void Sync()
    {
        if (!PhotonNetwork.IsMasterClient) return;
        syncCounter += Time.deltaTime;
        if (syncCounter <= 5f) return;
        syncCounter = 0f;
        photonView.RPC("RPCA_SyncFog", RpcTarget.Others, currentSize, isMoving);
    }
}

public class LavaRising : MonoBehaviour
{
    public enum RisingFieldType { Lava, Water, BurningOil }

    public static List<LavaRising> ALL_LAVA = new List<LavaRising>();

    public RisingFieldType risingFieldType;
    public Segment requiredSegment;
    public Transform lava;
    public Transform topTransform;
    public float travelTime;
    public float initialWaitTime;
    public float secondsWaitedToStart;
    public float timeTraveled;
    public bool started;
    public bool ended;

    private float startHeight;
    private float syncTime;
    private bool waiting;
    private readonly PhotonView photonView = new PhotonView();

    public LavaRising(Transform lava)
    {
        this.lava = lava;
        startHeight = lava.position.y;
        ALL_LAVA.Add(this);
    }

    // The game calls this when the climbers reach the hazard's segment.
    public void StartWaiting() { waiting = true; }

    private bool ReadyToStart() { return waiting; }

    public void Update()
    {
        if (!started && ReadyToStart())
        {
            secondsWaitedToStart += Time.deltaTime;
            if (secondsWaitedToStart > initialWaitTime) started = true;
        }
        else if (started && !ended)
        {
            timeTraveled += Time.deltaTime;
            var part = System.Math.Min(1f, timeTraveled / travelTime);
            lava.position = new Vector3(lava.position.x, startHeight + (topTransform.position.y - startHeight) * part, lava.position.z);
            ended = part >= 1f;
        }
        if (!PhotonNetwork.IsMasterClient) return;
        syncTime += Time.deltaTime;
        if (syncTime <= 15f) return;
        syncTime = 0f;
        photonView.RPC("RPCA_SyncRising", RpcTarget.Others, timeTraveled, started, ended);
    }
}

public class MapHandler : Singleton<MapHandler>
{
    public Segment currentSegment;
    public Segment GetCurrentSegment() { return currentSegment; }
}

public class Campfire : MonoBehaviour
{
    public enum FireState { Off, Burning, Spent }

    public FireState state;
    public bool CanBurnOut = true;
    public float burnsFor;
    public float beenBurningFor;

    public void Update()
    {
        if (state != FireState.Burning || !CanBurnOut) return;
        beenBurningFor += Time.deltaTime;
        if (beenBurningFor >= burnsFor) state = FireState.Spent;
    }
}

public class GUIManager : MonoBehaviour
{
    public static GUIManager instance;
    public static bool InPauseMenu;
    public bool windowBlockingInput;

    public GUIManager() { instance = this; }
}

public static class LocalizedText
{
    public enum Language { English, Japanese }
    public static Language CURRENT_LANGUAGE = Language.English;
}

/*
 * Builds the escape room as a scene of objects and scripts, then plays text commands against it.
 * The constructor makes each object through Add, which keeps it inactive, records it by name and
 * queues it if shown. Once every script field is set, the queued objects are activated in the
 * order they were made and one frame is stepped. Do splits a command and resolves its names
 * through Named and Find, which throw ArgumentException on a missing word, unknown name, absent
 * object or wrong component. It then acts through XRInteractionManager, a transform or
 * SendMessage, and steps frames. Show and Describe print state through Say.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

/// <summary>
/// The host's part: the escape room as its scene holds it (the objects, the src/ scripts on them and
/// their inspector wiring) and the player's commands, one a line, each followed by one frame.
/// </summary>
public class Room
{
    /// <summary>
    /// Layer indices, not masks: where a script needs a mask the constructor shifts them, so
    /// handsLayer gives 1 &lt;&lt; 6 = 64 and runeLayer gives 1 &lt;&lt; 7 = 128.
    /// </summary>
    public const int handsLayer = 6;
    public const int runeLayer = 7;

    /// <summary>
    /// Every object made through Add, keyed by its name; commands can reach only objects in here.
    /// Effect objects are never added, and a second Add with the same name replaces the entry for
    /// the first.
    /// </summary>
    private readonly Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();
    /// <summary>
    /// Activation order for the constructor; objects added with shown false stay inactive until a
    /// script activates them, and Find rejects them until then.
    /// </summary>
    private readonly List<GameObject> shownAtLoad = new List<GameObject>();
    /// <summary>
    /// The interactors that grab, release and teleport act through, and the button that click
    /// presses.
    /// </summary>
    private readonly XRBaseInputInteractor hand;
    private readonly XRBaseInputInteractor teleportRay;
    private readonly Button startButton;

    /// <summary>
    /// Objects are built inactive and wired, then those the scene shows are activated in order, so
    /// each Awake sees its wiring; one frame then runs the Starts.
    /// </summary>
    public Room()
    {
        // Clears the static object, coroutine, invoke and destroy lists and sets the frame back to
        // 0. It must come before any GameObject is made, since the GameObject constructor
        // registers itself with Host.
        Host.Reset();
        RenderSettings.skybox = new Material("sky");

        var camera = Add("camera", 0f, 1.6f, 0f).AddComponent<Camera>();
        GameObject rightHand = Add("right-hand", 0.3f, 1.2f, 0.3f);
        rightHand.layer = handsLayer;
        hand = rightHand.AddComponent<XRBaseInputInteractor>();
        hand.xrController = rightHand.AddComponent<XRBaseController>();
        teleportRay = Add("teleport-ray", 0.3f, 1.2f, 0.3f).AddComponent<XRBaseInputInteractor>();
        startButton = Add("title").AddComponent<Button>();

        // Both start scripts sit on one object and are handed the same camera, Start button object
        // and teleport ray, each with its own volume object.
        GameObject start = Add("start");
        var fade = start.AddComponent<StartFadeVolume>();
        fade.startDarkVolume = AddVolume("dark-volume");
        fade.mainCamera = camera;
        fade.startCanvas = startButton.gameObject;
        fade.locomotionToEnable = new Behaviour[] { teleportRay };
        var game = start.AddComponent<GameStartManager>();
        game.startButton = startButton;
        game.startCanvas = startButton.gameObject;
        game.mainCamera = camera;
        game.handsLayerMask = 1 << handsLayer;
        game.startVolume = AddVolume("start-volume");
        game.locomotionComponents = new Behaviour[] { teleportRay };

        GameObject musicObject = Add("music");
        musicObject.AddComponent<AudioSource>();
        var music = musicObject.AddComponent<AlternatingLoopAudio>();
        music.clipA = new AudioClip("music-a", 8f);
        music.clipB = new AudioClip("music-b", 6f);

        GameObject lamp = Add("lamp", 2f, 0f, 2f);
        lamp.AddComponent<TeleportationAnchor>();
        // This overload puts the volume on the lamp itself rather than on a new named object, so
        // show lamp lists it.
        lamp.AddComponent<TeleportFadeVolume>().fadeVolume = AddVolume(lamp);

        var sword = AddItem("sword", 1f, 1f, 3f);
        var skull = AddItem("skull", -1f, 1f, 3f);
        var unlock = sword.AddComponent<SwordUnlockSkullPhysics>();
        // The field names must match the script's private fields exactly: GetField returns null
        // for an unknown name, and the SetValue call then throws while the room is being built.
        Inspector(unlock, "swordGrab", sword.GetComponent<XRGrabInteractable>());
        Inspector(unlock, "swordRb", sword.GetComponent<Rigidbody>());
        Inspector(unlock, "skullRb", skull.GetComponent<Rigidbody>());
        Inspector(unlock, "skullGrab", skull.GetComponent<XRGrabInteractable>());
        AddItem("crystal", 0f, 1f, 4f);
        AddItem("torch", -2f, 1f, 2f);

        GameObject spawn = Add("torch-spawn", 0f, 1f, 5f);
        // Built hidden at the spawn point's position, so it is not in the room until a script
        // activates it.
        GameObject magicTorch = AddItem("magic-torch", 0f, 1f, 5f, false);
        magicTorch.AddComponent<MagicTorch>();
        magicTorch.AddComponent<MagicTorchAura>().runeLayer = 1 << runeLayer;
        magicTorch.AddComponent<GrabHaptics>();
        var respawn = magicTorch.AddComponent<RespawnIfOutOfBounds>();
        respawn.respawnPoint = spawn.transform;
        respawn.impactClip = new AudioClip("impact", 0.5f);

        GameObject cauldronObject = Add("cauldron", 0f, 0f, 5f);
        var cauldron = cauldronObject.AddComponent<CauldronCraftTorch>();
        // Each socket is its own named object, so put can address it by name, as in put crystal
        // crystal-socket.
        cauldron.socketCrystal = Add("crystal-socket", 0.3f, 0.8f, 5f).AddComponent<XRSocketInteractor>();
        cauldron.socketSkull = Add("skull-socket", -0.3f, 0.8f, 5f).AddComponent<XRSocketInteractor>();
        cauldron.socketTorch = Add("torch-socket", 0f, 0.8f, 5.3f).AddComponent<XRSocketInteractor>();
        cauldron.rewardTorch = magicTorch;
        cauldron.spawnPoint = spawn.transform;
        cauldron.mixingFxPoint = cauldronObject.transform;
        // Effect objects are made active with the one-argument constructor and are kept out of
        // named, so no command reaches them.
        cauldron.insert1FxPrefab = Effect("insert1-fx");
        cauldron.insert2FxPrefab = Effect("insert2-fx");
        cauldron.mixingFxPrefab = Effect("mixing-fx");
        cauldron.spawnBurstFxPrefab = Effect("burst-fx");
        cauldron.audioSource3D = cauldronObject.AddComponent<AudioSource>();
        cauldron.insertClip1 = new AudioClip("insert-1", 1f);
        cauldron.insertClip2 = new AudioClip("insert-2", 1f);
        cauldron.insertClip3 = new AudioClip("insert-3", 1f);
        cauldron.finalClip = new AudioClip("craft", 2f);

        // Blue at x 4 and red at x -4, both at height 1 and z 8; the array keeps that order.
        var runes = new[] { AddRune("blue-rune", 4f), AddRune("red-rune", -4f) };

        GameObject gravestone = Add("gravestone", 0f, 0f, 9f);
        var complete = gravestone.AddComponent<RuneSetComplete>();
        complete.runes = runes;
        complete.finalDecal = Add("grave-decal", 0f, 1f, 9f, false);
        complete.finalLight = gravestone.AddComponent<Light>();
        complete.completeFxPrefab = Effect("complete-fx");
        complete.audioSource = gravestone.AddComponent<AudioSource>();
        complete.completeClip = new AudioClip("complete", 2f);
        // The key is a hidden item, so it cannot be grabbed until a script shows it.
        complete.keyObject = AddItem("key", 0f, 1f, 9f, false);

        GameObject lockObject = Add("lock", 0f, 1f, 12f);
        // One socket is shared: the door script and the vanish script both watch it.
        var lockSocket = lockObject.AddComponent<XRSocketInteractor>();
        GameObject doorObject = Add("door", 0f, 0f, 12f);
        var door = doorObject.AddComponent<DoorRotateOnKey>();
        door.keySocket = lockSocket;
        door.audioSource = doorObject.AddComponent<AudioSource>();
        door.openClip = new AudioClip("door-open", 2f);
        // The door's volume and the final canvas start hidden.
        door.fadeVolume = AddVolume("door-volume", false);
        door.canvasToActivate = Add("final", 0f, 1.6f, 1f, false);
        var vanish = lockObject.AddComponent<LockVanishOnKey>();
        vanish.keySocket = lockSocket;
        vanish.doorOpener = door;

        // Each SetActive runs Awake and then OnEnable for that object's components in the order
        // they were added, before the next object. Hidden objects get neither.
        foreach (GameObject go in shownAtLoad) go.SetActive(true);
        // The Start button's OnClick as the inspector sets it, behind GameStartManager's own listener.
        startButton.onClick.AddListener(fade.StartGame);
        // No Update has run before this frame; after it the clock reads 1 × 0.02 = 0.02 s.
        Host.Step();
    }

    /// <summary>
    /// Unlike Named, an unknown name throws KeyNotFoundException here.
    /// </summary>
    public GameObject this[string name] => named[name];

    private GameObject Add(string name, float x = 0f, float y = 0f, float z = 0f, bool shown = true)
    {
        // Made inactive, so components added next do not Awake until the object is shown.
        var go = new GameObject(name, false);
        go.transform.position = new Vector3(x, y, z);
        // A duplicate name only replaces the map entry; the earlier object stays in Host's list
        // and in shownAtLoad.
        named[name] = go;
        if (shown) shownAtLoad.Add(go);
        return go;
    }

    private GameObject AddItem(string name, float x, float y, float z, bool shown = true)
    {
        GameObject item = Add(name, x, y, z, shown);
        // Every item gets a body and a grab interactable; grab, release and put find the item
        // through the interactable.
        item.AddComponent<Rigidbody>();
        item.AddComponent<XRGrabInteractable>();
        return item;
    }

    /// <summary>
    /// This overload makes a new named object to hold the volume, shown unless told otherwise.
    /// </summary>
    private Volume AddVolume(string name, bool shown = true) => AddVolume(Add(name, shown: shown));

    private static Volume AddVolume(GameObject owner)
    {
        var volume = owner.AddComponent<Volume>();
        // Every volume's profile holds a ColorAdjustments, which Describe reads for the exposure;
        // a profile without one would show 0.00.
        volume.profile = new VolumeProfile();
        volume.profile.Add<ColorAdjustments>();
        return volume;
    }

    private RuneReveal AddRune(string name, float x)
    {
        GameObject go = Add(name, x, 1f, 8f);
        // Layer 7 is the bit set in the aura's mask of 128.
        go.layer = runeLayer;
        go.AddComponent<Collider>();
        var rune = go.AddComponent<RuneReveal>();
        rune.decal = go.AddComponent<DecalProjector>();
        rune.runeLight = go.AddComponent<Light>();
        rune.audioSource = go.AddComponent<AudioSource>();
        rune.revealDoneClip = new AudioClip(name + "-done", 1f);
        rune.revealFxPrefab = Effect(name + "-fx");
        // The glow is a separate hidden object named after the rune, for example blue-rune-glow.
        rune.glowDecal = Add(name + "-glow", x, 1f, 8f, false);
        return rune;
    }

    /// <summary>A blank placeholder for a particle prefab.</summary>
    private static ParticleSystem Effect(string name) => new GameObject(name).AddComponent<ParticleSystem>();

    /// <summary>Fills a serialized private field, as the scene file does.</summary>
    private static void Inspector(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);

    /// <summary>Plays one command; a wrong command or name prints one line and the room goes on.</summary>
    public void Do(string line)
    {
        // RemoveEmptyEntries drops repeated spaces, so "grab  sword" gives two words; a blank line
        // returns without stepping a frame.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // Every command that gets this far steps at least one frame, even a rejected one, because
        // the frame loop follows the catch.
        int frames = 1;
        try
        {
            switch (words[0])
            {
                case "click":
                    // A hidden or disabled button cannot be clicked; Invoke runs all its
                    // listeners.
                    if (startButton.isActiveAndEnabled) startButton.onClick.Invoke();
                    else Say($"the Start button is not shown");
                    break;
                case "grab":
                    Select(hand, Find<XRBaseInteractable>(words, 1));
                    break;
                case "release":
                    // SelectExit gives false when the item is not held by the hand.
                    if (!XRInteractionManager.SelectExit(hand, Find<XRBaseInteractable>(words, 1)))
                        Say($"{words[1]} is not in the hand");
                    break;
                case "put":
                    // The item is word 2 and the socket word 3, as in put skull skull-socket.
                    Select(Find<XRSocketInteractor>(words, 2), Find<XRBaseInteractable>(words, 1));
                    break;
                case "teleport":
                    var anchor = Find<TeleportationAnchor>(words, 1);
                    // The ray selects the anchor and lets go at once, and only if the selection
                    // succeeded.
                    if (Select(teleportRay, anchor)) XRInteractionManager.SelectExit(teleportRay, anchor);
                    break;
                case "move":
                    // Sets the world position directly, with no physics involved; move sword 0 1 2
                    // puts the sword at (0, 1, 2).
                    Find<Transform>(words, 1).position = new Vector3(Number(words, 2), Number(words, 3), Number(words, 4));
                    break;
                case "hit":
                    // The speed scales straight up, so hit magic-torch 3 sends a Collision built
                    // from (0, 3, 0) to each script on the object.
                    Find<Transform>(words, 1).gameObject.SendMessage("OnCollisionEnter", new Collision(Vector3.up * Number(words, 2)));
                    break;
                case "wait":
                    // Seconds become 0.02 s frames, rounded, with at least one: wait 1 gives 50
                    // frames, and wait 0 or any negative value gives 1.
                    frames = Math.Max(1, (int)Math.Round(Number(words, 1) / Host.frameTime));
                    break;
                case "show":
                    // Uses Named rather than Find, so inactive and destroyed objects can still be
                    // shown.
                    Show(Named(words, 1), words[1]);
                    break;
                default:
                    Say($"unknown command: {words[0]} (click, grab, release, put, teleport, move, hit, wait, show)");
                    break;
            }
        }
        catch (ArgumentException e)
        {
            // Only ArgumentException is caught here. Any other exception goes up to Program, and
            // this command's frames are then not stepped.
            Say($"{e.Message}");
        }
        for (int i = 0; i < frames; i++) Host.Step();
    }

    private bool Select(XRBaseInteractor interactor, XRBaseInteractable interactable)
    {
        // The result is returned so teleport can release only what it took.
        bool selected = XRInteractionManager.SelectEnter(interactor, interactable);
        if (!selected) Say($"{interactor.name} cannot take {interactable.name}");
        return selected;
    }

    private GameObject Named(string[] words, int index)
    {
        // A command missing the word it needs, such as grab alone, lands here.
        if (words.Length <= index) throw new ArgumentException($"{words[0]} needs more words");
        if (!named.TryGetValue(words[index], out GameObject go)) throw new ArgumentException($"no object named {words[index]}");
        return go;
    }

    private T Find<T>(string[] words, int index) where T : Component
    {
        GameObject go = Named(words, index);
        // Rejects destroyed objects and hidden ones such as the key before a script shows them.
        if (!go || !go.activeSelf) throw new ArgumentException($"{go.name} is not in the room");
        // Every object holds a Transform from its constructor, so Find<Transform> succeeds on any
        // object that passes the check above.
        return go.GetComponent<T>() ?? throw new ArgumentException($"{words[0]} does not work on {go.name}");
    }

    private static float Number(string[] words, int index)
    {
        // The invariant culture makes "1.5" parse in any locale. The error counts words from 1, so
        // move sword 1 x 2 reports word 4.
        if (words.Length > index && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            return value;
        throw new ArgumentException($"{words[0]} needs a number at word {index + 1}");
    }

    private static void Show(GameObject go, string name)
    {
        // True for a destroyed object as well as for null.
        if (!go)
        {
            Say($"{name}: destroyed");
            return;
        }
        Say($"{name}: {(go.activeSelf ? "active" : "inactive")}, position {go.transform.position}, rotation {go.transform.rotation}");
        // Components are listed in the order they were added.
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is Transform) continue;
            // Only Behaviours have an enabled state to print.
            string state = c is Behaviour b ? (b.enabled ? " enabled" : " disabled") : "";
            Say($"  {c.GetType().Name}{state}{Describe(c)}");
        }
    }

    /// <summary>
    /// Arms are tried top to bottom, so a component matching several patterns takes the first, and
    /// any other type prints nothing. Returning a FormattableString lets the invariant culture in
    /// Say reach these numbers too.
    /// </summary>
    private static FormattableString Describe(Component c) => c switch
    {
        Rigidbody r => $": kinematic {r.isKinematic}, gravity {r.useGravity}, velocity {r.linearVelocity}, {r.collisionDetectionMode}, {r.interpolation}",
        Volume v => $": weight {v.weight}, exposure {(v.profile.TryGet(out ColorAdjustments color) ? color.postExposure.value : 0f):0.00}",
        Camera cam => $": culling mask {cam.cullingMask}, clear {cam.clearFlags}, skybox {(RenderSettings.skybox ? RenderSettings.skybox.name : "none")}, audio {(AudioListener.pause ? "paused" : "on")}",
        Light l => $": intensity {l.intensity:0.00}",
        DecalProjector d => $": fade {d.fadeFactor:0.00}",
        XRSocketInteractor s => $": socket active {s.socketActive}, holds {(s.hasSelection ? s.firstInteractableSelected.name : "nothing")}",
        XRBaseInteractable i => $": {(i.isSelected ? "held by " + i.firstInteractorSelecting.name : "not held")}",
        _ => $"",
    };

    /// <summary>
    /// Unlike Host.Log, prints with no time prefix.
    /// </summary>
    private static void Say(FormattableString text) => Console.WriteLine(FormattableString.Invariant(text));
}

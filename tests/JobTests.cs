/*
 * Each test plays one job by sending text commands through RoomTest's Do, which returns what those
 * commands printed, and then reads component state through Get, Exposure and Near. xUnit makes a
 * new instance for each test, so the RoomTest constructor builds a new Room every time. Time
 * passes only through the wait commands, and each printed sound line carries the game time. Later
 * jobs reach their starting point through Craft and ShowKey, so they rely on crafting and the
 * runes still working.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using Xunit;

/// <summary>One test a job, each played through the example's room and commands.</summary>
public class JobTests : RoomTest
{
    [Fact]
    public void TitleScreenHoldsUntilStartThenGivesTheWorldBack()
    {
        // Before the click, the camera draws only layer 5 and the hands layer on a solid colour
        // with no skybox, teleporting is off and audio is paused.
        var camera = Get<Camera>("camera");
        Assert.Equal((1 << 5) | (1 << Room.handsLayer), camera.cullingMask);
        Assert.Equal(CameraClearFlags.SolidColor, camera.clearFlags);
        Assert.False(RenderSettings.skybox);
        Assert.True(room["title"].activeSelf);
        Assert.False(Get<Behaviour>("teleport-ray").enabled);
        Assert.True(AudioListener.pause);

        Do("click");
        Assert.False(room["title"].activeSelf);
        // At 0.7 s the exposure lies strictly between its end points, so the fade is gradual; by
        // 1.5 s it has settled at -15.
        Do("wait 0.7");
        Assert.InRange(Exposure("start-volume"), -14f, -1f);
        Do("wait 0.8");
        Near(-15f, Exposure("start-volume"));
        Assert.Equal("sky", RenderSettings.skybox.name);
        Assert.Equal(CameraClearFlags.Skybox, camera.clearFlags);
        // ~0 sets every bit, so the camera draws all layers again.
        Assert.Equal(~0, camera.cullingMask);
        Assert.False(room["start-volume"].activeSelf);
        Assert.True(Get<Behaviour>("teleport-ray").enabled);
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void StartFadeRaisesTheDarkVolume()
    {
        // The dark volume runs the other way from the start volume: it goes from -15 up to 0 and
        // is then deactivated.
        Near(-15f, Exposure("dark-volume"));
        Do("click", "wait 0.7");
        Assert.InRange(Exposure("dark-volume"), -14f, -1f);
        Assert.True(room["dark-volume"].activeSelf);
        Do("wait 0.8");
        Near(0f, Exposure("dark-volume"));
        Assert.False(room["dark-volume"].activeSelf);
        Assert.False(room["title"].activeSelf);
    }

    [Fact]
    public void MusicAlternatesTheTwoClips()
    {
        Assert.Equal("music-a", Get<AudioSource>("music").clip.name);
        // The waits add up to 7.9, then 8.1, then 14.1 s, so the output brackets the switch to
        // music-b at 8.00 and the switch back at 14.00; (.|\n)* lets the match span lines.
        Assert.DoesNotContain("music-b", Do("wait 7.9"));
        string played = Do("wait 0.2", "wait 6");
        Assert.Matches(@"\[  8\.00\] sound: music plays music-b(.|\n)*\[ 14\.00\] sound: music plays music-a", played);
    }

    [Fact]
    public void GrabbingTheSwordFreesSwordAndSkull()
    {
        Assert.True(Get<Rigidbody>("sword").isKinematic);
        Assert.False(Get<Rigidbody>("skull").useGravity);
        Assert.False(Get<XRGrabInteractable>("skull").enabled);
        Do("grab sword");
        foreach (string item in new[] { "sword", "skull" })
        {
            Assert.False(Get<Rigidbody>(item).isKinematic);
            Assert.True(Get<Rigidbody>(item).useGravity);
        }
        Assert.True(Get<XRGrabInteractable>("skull").enabled);
    }

    [Fact]
    public void CauldronConsumesTheThreeItemsAndRaisesTheMagicTorch()
    {
        string crafted = Craft();
        // The expected order is each insert with its effect, the mixing effect started after the
        // first insert and stopped at the third, then the craft sound and the burst.
        Assert.Matches("insert-1 (.|\n)*insert1-fx(.|\n)*mixing-fx\\(Clone\\) plays(.|\n)*insert-2 (.|\n)*insert2-fx(.|\n)*"
            + "insert-3 (.|\n)*mixing-fx\\(Clone\\) stops(.|\n)*cauldron plays craft(.|\n)*burst-fx", crafted);
        foreach (string item in new[] { "crystal", "skull", "torch" })
        {
            // The assertion on the object itself passes once the item is gone.
            Assert.False(room[item]);
            Assert.False(Get<XRSocketInteractor>(item + "-socket").socketActive);
        }
        Assert.True(room["magic-torch"].activeSelf);
        Near(1f, room["magic-torch"].transform.position.y);

        Do("wait 1.5");
        Transform torch = room["magic-torch"].transform;
        // The torch appears at height 1 and is still rising 1.5 s later; while it is held, its
        // pose stays fixed and its body is not kinematic.
        Assert.InRange(torch.position.y, 1.34f, 1.46f);
        Do("grab magic-torch");
        Vector3 held = torch.position;
        Quaternion turned = torch.rotation;
        Do("wait 0.5");
        Assert.Equal(held, torch.position);
        Assert.Equal(turned, torch.rotation);
        Assert.False(Get<Rigidbody>("magic-torch").isKinematic);
    }

    [Fact]
    public void MagicTorchFallsOnceLetGo()
    {
        Craft();
        Assert.True(Get<Rigidbody>("magic-torch").isKinematic);
        Do("grab magic-torch", "release magic-torch");
        var body = Get<Rigidbody>("magic-torch");
        Assert.False(body.isKinematic);
        Assert.True(body.useGravity);
        Assert.Equal(CollisionDetectionMode.ContinuousDynamic, body.collisionDetectionMode);
        Assert.Equal(RigidbodyInterpolation.Interpolate, body.interpolation);
    }

    [Fact]
    public void AuraLightsOnlyTheRunesNearIt()
    {
        Craft();
        Do("grab magic-torch", "move magic-torch 4 1 6", "wait 0.5");
        // At (4, 1, 6), half a second of light gives between 0.2 and 0.3. At the origin the blue
        // rune keeps that value and the red one stays at 0.
        float lit = Get<DecalProjector>("blue-rune").fadeFactor;
        Assert.InRange(lit, 0.2f, 0.3f);
        Do("move magic-torch 0 1 0", "wait 0.5");
        Assert.Equal(lit, Get<DecalProjector>("blue-rune").fadeFactor);
        Assert.Equal(0f, Get<DecalProjector>("red-rune").fadeFactor);
    }

    [Fact]
    public void LitRuneFadesInAndStays()
    {
        Craft();
        Do("grab magic-torch", "move magic-torch 4 1 7", "wait 1");
        // Both readings fit an intensity of 1.2 times the fade factor: 0.5 gives 0.6 and 1 gives
        // 1.2.
        Near(0.5f, Get<DecalProjector>("blue-rune").fadeFactor);
        Near(0.6f, Get<Light>("blue-rune").intensity);
        string revealed = Do("wait 1.1");
        Near(1f, Get<DecalProjector>("blue-rune").fadeFactor);
        Near(1.2f, Get<Light>("blue-rune").intensity);
        Assert.True(room["blue-rune-glow"].activeSelf);
        Assert.Contains("blue-rune plays blue-rune-done", revealed);
        Assert.Contains("blue-rune-fx(Clone) plays", revealed);
    }

    [Fact]
    public void GravestoneCompletesWhenBothRunesAreRevealedAndShowsTheKeyLater()
    {
        Craft();
        Do("grab magic-torch", "move magic-torch 4 1 7", "wait 2.1", "move magic-torch -4 1 7");
        // Each rune gets 2.1 s of light; the key stays hidden for 2.8 s after this wait and
        // appears within the following 0.2 s.
        string done = Do("wait 2.1");
        Assert.True(room["grave-decal"].activeSelf);
        Assert.True(Get<Light>("gravestone").enabled);
        Assert.Contains("gravestone plays complete", done);
        Assert.Contains("complete-fx(Clone) plays", done);
        Do("wait 2.8");
        Assert.False(room["key"].activeSelf);
        Do("wait 0.2");
        Assert.True(room["key"].activeSelf);
    }

    [Fact]
    public void KeyInTheLockRemovesKeyAndLockAndOpensTheDoor()
    {
        ShowKey();
        Do("put key lock", "wait 0.5");
        Assert.False(room["key"]);
        Assert.False(room["lock"]);
        Assert.InRange(room["door"].transform.localRotation.eulerAngles.y, 20f, 40f);
    }

    [Fact]
    public void DoorSwingsOpenThenFadesToTheFinalUi()
    {
        ShowKey();
        // The door sound is printed by the put itself. After 3.1 s the door is at 95 degrees and
        // the screen ends as it began: black, showing only layer 5.
        Assert.Contains("door plays door-open", Do("put key lock"));
        Do("wait 3.1");
        Near(95f, room["door"].transform.localRotation.eulerAngles.y);
        Near(-15f, Exposure("door-volume"));
        Assert.False(room["door-volume"].activeSelf);
        Assert.False(RenderSettings.skybox);
        var camera = Get<Camera>("camera");
        Assert.Equal(CameraClearFlags.SolidColor, camera.clearFlags);
        Assert.Equal(Color.black, camera.backgroundColor);
        Assert.Equal(1 << 5, camera.cullingMask);
        Assert.True(room["final"].activeSelf);
    }

    [Fact]
    public void TeleportDipsTheLampVolume()
    {
        Do("click", "wait 1.5", "teleport lamp", "wait 0.12");
        // Exact equality shows that the lamp fade stops at its end points: -15 at 0.12 s and 0
        // again by 0.42 s.
        Assert.Equal(-15f, Exposure("lamp"));
        Do("wait 0.3");
        Assert.Equal(0f, Exposure("lamp"));
    }

    [Fact]
    public void GrabAndReleasePulseTheHand()
    {
        Craft();
        Assert.Contains("haptic: right-hand pulses 0.35 for 0.06 s", Do("grab magic-torch"));
        Assert.Contains("haptic: right-hand pulses 0.15 for 0.03 s", Do("release magic-torch"));
    }

    [Fact]
    public void FallenItemComesBackAndHardHitsSound()
    {
        Craft();
        Do("grab magic-torch", "release magic-torch", "wait 0.3");
        // A fall to y -10.5 puts the torch back at torch-spawn with its velocity cleared, and a
        // hit of 3 then sounds at half volume.
        Get<Rigidbody>("magic-torch").linearVelocity = new Vector3(0f, -20f, 0f);
        Do("move magic-torch 3 -10.5 3");
        Assert.Equal(room["torch-spawn"].transform.position, room["magic-torch"].transform.position);
        Assert.Equal(Vector3.zero, Get<Rigidbody>("magic-torch").linearVelocity);
        Assert.Contains("magic-torch plays impact once at volume 0.50", Do("hit magic-torch 3"));
    }
}

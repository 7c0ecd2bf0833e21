/*
 * Checks the guards that the jobs rely on: repeated or incomplete cauldron input, a locked item,
 * silent sockets, the limits on impact sounds, teleport gating and overlap, rune progress kept in
 * the dark, and the order of the door's steps.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using Xunit;

/// <summary>The rules and branches the jobs rest on, played through the example's room and commands.</summary>
public class RuleTests : RoomTest
{
    [Fact]
    public void CauldronCountsOnlyNewHighsAndCraftsOnlyWithAllThreeSockets()
    {
        Do("grab sword", "put crystal crystal-socket");
        // Putting a crystal back after removing it prints no insert and starts no effect.
        string again = Do("grab crystal", "put crystal crystal-socket");
        Assert.DoesNotContain("insert", again);
        Assert.DoesNotContain("effect", again);

        // At this point all three items have been inserted at some time, but the crystal socket is
        // empty, so nothing is crafted and the torch remains.
        Do("put skull skull-socket", "grab crystal", "put torch torch-socket", "wait 0.3");
        Assert.False(room["magic-torch"].activeSelf);
        Assert.True(room["torch"]);

        Assert.Contains("cauldron plays craft", Do("put crystal crystal-socket", "wait 0.2"));
        Assert.True(room["magic-torch"].activeSelf);
    }

    [Fact]
    public void LockedSkullIsNotTakenAndSocketsDoNotVibrate()
    {
        Assert.Contains("right-hand cannot take skull", Do("grab skull"));
        Assert.False(Get<XRGrabInteractable>("skull").isSelected);

        Craft();
        // The torch is gone after the put, yet no haptic pulse is printed.
        Assert.DoesNotContain("haptic", Do("put magic-torch lock"));
        Assert.False(room["magic-torch"]);
    }

    [Fact]
    public void ImpactSoundsOnlyForHardFreeHitsOutsideTheCooldown()
    {
        Craft();
        // A held hit and a free hit of 1.9 are silent and a hit of 3 sounds. A second hit 0.5 s
        // later is silent, but one at 0.6 s sounds at full volume.
        Assert.DoesNotContain("impact", Do("grab magic-torch", "wait 0.6", "hit magic-torch 5"));
        Assert.DoesNotContain("impact", Do("release magic-torch", "hit magic-torch 1.9"));
        Assert.Contains("impact once at volume 0.50", Do("hit magic-torch 3"));
        Assert.DoesNotContain("impact", Do("wait 0.5", "hit magic-torch 3"));
        Assert.Contains("impact once at volume 1.00", Do("wait 0.1", "hit magic-torch 9"));
    }

    [Fact]
    public void TeleportNeedsLocomotionAndFadesOnceAtATime()
    {
        Do("teleport lamp", "wait 0.1");
        Assert.Equal(0f, Exposure("lamp"));

        // The second teleport, 0.1 s into the first fade, does not restart it: the lamp is back at
        // 0 by 0.38 s.
        Do("click", "wait 1.5", "teleport lamp", "wait 0.1", "teleport lamp", "wait 0.28");
        Assert.Equal(0f, Exposure("lamp"));
    }

    [Fact]
    public void RuneKeepsProgressWhileUnlitAndStaysRevealed()
    {
        Craft();
        Do("grab magic-torch", "move magic-torch 4 1 7", "wait 1", "move magic-torch 0 1 0", "wait 1");
        Near(0.5f, Get<DecalProjector>("blue-rune").fadeFactor);
        // Progress stops at 0.5 while the rune is unlit, and 1.1 s more light completes it; with
        // only one rune revealed, nothing follows.
        Do("move magic-torch 4 1 7", "wait 1.1", "move magic-torch 0 1 0", "wait 1");
        Assert.Equal(1f, Get<DecalProjector>("blue-rune").fadeFactor);
        Assert.True(room["blue-rune-glow"].activeSelf);

        Do("wait 3");
        Assert.False(room["grave-decal"].activeSelf);
        Assert.False(room["key"].activeSelf);
    }

    [Fact]
    public void DoorWaitsForTheKeyAndFadesOnlyOnceOpen()
    {
        Do("wait 2");
        Assert.Equal(Quaternion.identity, room["door"].transform.localRotation);

        ShowKey();
        Do("put key lock", "wait 1.5");
        // The door volume turns on only after the door reaches its open angle.
        Assert.InRange(room["door"].transform.localRotation.eulerAngles.y, 85f, 94.9f);
        Assert.False(room["door-volume"].activeSelf);
        Do("wait 0.1");
        Assert.True(room["door-volume"].activeSelf);
    }
}

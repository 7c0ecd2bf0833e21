using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

// The engine's state is global: one room at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds the example's room and plays the example's commands, reading what they print.</summary>
public abstract class RoomTest : IDisposable
{
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter output = new StringWriter();
    protected readonly Room room;

    protected RoomTest()
    {
        Console.SetOut(output);
        room = new Room();
    }

    public void Dispose() => Console.SetOut(console);

    /// <summary>Plays the commands and returns what they printed.</summary>
    protected string Do(params string[] commands)
    {
        output.GetStringBuilder().Clear();
        foreach (string command in commands) room.Do(command);
        return output.ToString();
    }

    protected T Get<T>(string name) => room[name].GetComponent<T>();

    protected float Exposure(string volume)
    {
        Get<Volume>(volume).profile.TryGet(out ColorAdjustments color);
        return color.postExposure.value;
    }

    protected static void Near(float expected, float actual) => Assert.InRange(actual, expected - 0.02f, expected + 0.02f);

    /// <summary>Unlocks the skull, fills the cauldron and waits for the magic torch to appear.</summary>
    protected string Craft() => Do("grab sword", "put crystal crystal-socket", "put skull skull-socket", "put torch torch-socket", "wait 0.2");

    /// <summary>Crafts, carries the magic torch past both runes and waits for the key.</summary>
    protected void ShowKey()
    {
        Craft();
        Do("grab magic-torch", "move magic-torch 4 1 7", "wait 2.1", "move magic-torch -4 1 7", "wait 2.1", "wait 3");
    }
}

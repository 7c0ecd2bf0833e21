using System;

/// <summary>
/// The start: loads the escape room and plays the player's commands, one a line, until the input ends.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Console.WriteLine("Escape room loaded. Commands: click, grab ITEM, release ITEM, put ITEM SOCKET, teleport ANCHOR,");
        Console.WriteLine("move ITEM X Y Z, hit ITEM SPEED, wait SECONDS, show NAME.");
        var room = new Room();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                room.Do(line);
            }
            catch (Exception e)
            {
                // A script's error is reported, as the engine's console would, and the room goes on.
                Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
            }
        }
    }
}

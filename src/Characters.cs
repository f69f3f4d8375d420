/*
 * Keeps the fixed character list. It looks characters up by exact name and counts how many of the
 * listed names the save marks as owned. Instance carries the default, double coin and instant
 * arrival names.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The list of characters; a disabled one is special and only given by a push.
/// </summary>
public class Characters
{
    public static readonly Characters Instance = new Characters();

    /// <summary>
    /// These names must match entries of List, since lookups compare names exactly.
    /// </summary>
    public string DefaultCharacter = "Max";
    public string DoubleCoinCharacter = "Goldie";
    public string InstantArrivalCharacter = "Flash";

    /// <summary>
    /// The order of the list is fixed. World names double as scene names, and each SceneName falls
    /// back to "Character" plus the name when Scene is empty.
    /// </summary>
    public static readonly List<Character> List = new List<Character>
    {
        new Character { Name = "Max", World = "WorldMars" },
        new Character { Name = "Luna", World = "WorldMoon" },
        new Character { Name = "Rex", World = "WorldMars" },
        new Character { Name = "Zoe", World = "WorldMars" },
        new Character { Name = "Kai", World = "WorldMoon" },
        new Character { Name = "Ivy", World = "WorldMoon" },
        new Character { Name = "Goldie", World = "WorldMars", MinPreviousCharacters = 3 },
        new Character { Name = "Bolt", World = "WorldMars", MinPreviousCharacters = 3 },
        new Character { Name = "Flash", World = "WorldMoon", MinPreviousCharacters = 6 },
        new Character { Name = "Nova", World = "WorldMoon", MinPreviousCharacters = 6 },
        new Character { Name = "Yuki", World = "WorldMars", Enabled = false }
    };

    public static Character ByName(string name)
    {
        // Returns null when no name matches; the match is exact and case-sensitive.
        return List.Find(c => c.Name == name);
    }

    public static bool IsSpecial(string name)
    {
        Character character = ByName(name);
        // An unknown name is not special; in this list, only Yuki is disabled.
        return character != null && !character.Enabled;
    }

    public static int OwnedCount
    {
        // Only listed names count, so an owned name missing from List adds nothing.
        get { return List.Count(c => SaveGame.Instance.CharacterOwned(c.Name)); }
    }

    public static int Total
    {
        get { return List.Count; }
    }
}

// Stands in for the game's TaleWorlds.Core: only the members that the mod and the host call.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.Core
{
    /// <summary>
    /// The running game, handed to the modules when a game is loaded.
    /// </summary>
    public class Game
    {
    }

    public enum BattleSideEnum
    {
        None = -1,
        Defender = 0,
        Attacker = 1,
        NumSides = 2
    }

    public class InformationMessage
    {
        public InformationMessage(string information)
        {
            Information = information;
        }

        public InformationMessage(string information, Color color)
        {
            Information = information;
            Color = color;
        }

        public string Information { get; }
        public Color Color { get; }
    }

    public static class InformationManager
    {
        /// <summary>
        /// Shows the message's text as one line on the console.
        /// </summary>
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }
    }

    public class BasicCharacterObject
    {
        public virtual bool IsHero => false;
    }

    /// <summary>
    /// A character trait, such as a persona.
    /// </summary>
    public class TraitObject
    {
        public TraitObject(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class Extensions
    {
        private static readonly Random random = new Random();

        public static T GetRandomElement<T>(this IReadOnlyList<T> list)
        {
            return list[random.Next(list.Count)];
        }
    }
}

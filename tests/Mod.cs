using System;
using System.IO;
using Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

// The mod's patches and the campaign's events are process-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Loads the mod once for the whole run, as the example does, and runs the game's load.
    /// </summary>
    public static class Mod
    {
        public static readonly string LoadOutput;

        static Mod()
        {
            MBSubModuleBase module = null;
            LoadOutput = Play("", () => module = Program.LoadModule(AppDomain.CurrentDomain.BaseDirectory));
            module.OnGameLoaded(new Game(), null);
        }

        /// <summary>
        /// A new campaign of the example's, its session launched.
        /// </summary>
        public static World NewWorld()
        {
            World world = new World();
            world.LaunchSession();
            return world;
        }

        /// <summary>
        /// Runs the action with the input on standard input and returns what it printed.
        /// </summary>
        public static string Play(string input, Action action)
        {
            TextWriter output = Console.Out;
            TextReader reader = Console.In;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            Console.SetIn(new StringReader(input));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(output);
                Console.SetIn(reader);
            }
            return printed.ToString();
        }

        public static int Relation(Hero hero1, Hero hero2)
        {
            return CharacterRelationManager.GetHeroRelation(hero1, hero2);
        }
    }
}

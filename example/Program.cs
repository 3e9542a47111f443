using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.CampaignSystem.SandBox.Source.TournamentGames;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Example
{
    /// <summary>
    /// Plays the game's part once: loads the mod from its SubModule.xml, sets up a small campaign
    /// and drives it through every job of the mod. The confrontation's choices are read from
    /// standard input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            MBSubModuleBase module = LoadModule(AppDomain.CurrentDomain.BaseDirectory);
            World world = new World();
            module.OnGameLoaded(new Game(), null);
            world.LaunchSession();

            Report(world, "The player and Lord Ulric beat Lord Garret in a field battle",
                () => CampaignEvents.MapEventEnded.Invoke(world.GarretsDefeat(MapEvent.BattleTypes.FieldBattle, world.AllyParty.Party)));
            Report(world, "The player defeats looters near Millbrook", () => CampaignEvents.MapEventEnded.Invoke(world.LootersDefeat(25)));

            Report(world, "The player wins the tournament at Harbourton", () => new TournamentCampaignBehavior().OnTournamentWon(world.Player.CharacterObject, world.Town));

            CharacterRelationManager.SetHeroRelation(world.Player, world.Borrus, -100);
            Report(world, "An hour passes with Borrus at -100", () => new CompanionGrievanceBehavior().OnHourlyTick());
            Console.WriteLine("Afterwards: Borrus's relation " + CharacterRelationManager.GetHeroRelation(world.Player, world.Borrus)
                + ", the player's gold " + world.Player.Gold + ", Borrus " + (world.Player.CompanionsInParty.Contains(world.Borrus) ? "is still" : "is no longer") + " in the party.");
        }

        /// <summary>
        /// Loads the module as the game does: the DLL and the class that its SubModule.xml names,
        /// then the call that comes before the first screen.
        /// </summary>
        public static MBSubModuleBase LoadModule(string folder)
        {
            XElement subModule = XDocument.Load(Path.Combine(folder, "SubModule.xml")).Root.Element("SubModules").Element("SubModule");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, subModule.Element("DLLName").Attribute("value").Value));
            MBSubModuleBase module = (MBSubModuleBase)assembly.CreateInstance(subModule.Element("SubModuleClassType").Attribute("value").Value);
            module.OnBeforeInitialModuleScreenSetAsRoot();
            return module;
        }

        /// <summary>
        /// Runs one step of the campaign and prints the relations and gold that it changed.
        /// </summary>
        private static void Report(World world, string title, Action step)
        {
            Hero[] heroes = world.Heroes.ToArray();
            int[,] relations = Relations(heroes);
            int[] gold = heroes.Select(hero => hero.Gold).ToArray();

            Console.WriteLine();
            Console.WriteLine("== " + title);
            step();
            int[,] after = Relations(heroes);
            for (int i = 0; i < heroes.Length; i++)
            {
                for (int j = i + 1; j < heroes.Length; j++)
                {
                    if (after[i, j] != relations[i, j])
                    {
                        Console.WriteLine("   relation " + heroes[i].Name + " - " + heroes[j].Name + ": " + relations[i, j] + " -> " + after[i, j]);
                    }
                }
                if (heroes[i].Gold != gold[i])
                {
                    Console.WriteLine("   gold of " + heroes[i].Name + ": " + gold[i] + " -> " + heroes[i].Gold);
                }
            }
        }

        private static int[,] Relations(Hero[] heroes)
        {
            int[,] relations = new int[heroes.Length, heroes.Length];
            for (int i = 0; i < heroes.Length; i++)
            {
                for (int j = 0; j < heroes.Length; j++)
                {
                    relations[i, j] = CharacterRelationManager.GetHeroRelation(heroes[i], heroes[j]);
                }
            }
            return relations;
        }
    }
}

/*
 * Tests the mod's listener on CampaignEvents.MapEventEnded. Each test takes a fresh World from
 * NewWorld, raises the event with a finished MapEvent, and reads the results back through
 * Relation. The cases cover a win with allies, a lost defence, a battle without casualties,
 * companions' traits and wounds, bandits beaten near settlements, a raid, and an exception thrown
 * inside the listener.
 */
using System.Linq;
using Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using Xunit;
using static Tests.Mod;

namespace Tests
{
    public class BattleTests
    {
        private static void EndBattle(MapEvent.BattleTypes type, Vec2 position, MapEventSide attackers, MapEventSide defenders, BattleSideEnum defeated)
        {
            // Invoke runs every listener in turn, so the relations have changed by the time this
            // returns.
            CampaignEvents.MapEventEnded.Invoke(new MapEvent(type, position, attackers, defenders) { DefeatedSide = defeated });
        }

        /// <summary>
        /// The example's field battle: 100 enemy and 25 allied casualties give a multiplier of 3.2.
        /// </summary>
        private static void WinFieldBattle(World world, params PartyBase[] allies)
        {
            CampaignEvents.MapEventEnded.Invoke(world.GarretsDefeat(MapEvent.BattleTypes.FieldBattle, allies));
        }

        /// <summary>
        /// Lord Garret beats the defending player and Lord Ulric: 200 to 50 casualties, multiplier 5.
        /// </summary>
        private static void LoseDefence(World world)
        {
            // The player's party is listed first among the defenders, so PlayerSide is Defender
            // and the defeated side is the player's.
            MapEventSide defenders = new MapEventSide(world.PlayerParty.Party, world.AllyParty.Party) { Casualties = 50 };
            EndBattle(MapEvent.BattleTypes.FieldBattle, new Vec2(0, 20), new MapEventSide(world.EnemyParty.Party) { Casualties = 200 }, defenders, BattleSideEnum.Defender);
        }

        [Fact]
        public void WonFieldBattleChangesLeadersAlliesEnemiesAndCompanions()
        {
            World world = NewWorld();
            Hero second = new Hero("Lord Second");
            // The second lord's party belongs to the player's kingdom, so it joins the win as a
            // second ally.
            MobileParty secondParty = new MobileParty(second.CharacterObject, world.Kingdom);

            WinFieldBattle(world, world.AllyParty.Party, secondParty.Party);

            // Both allied lords end at 2 with the player and 2 with each other. The enemy lord
            // ends at -4 with the player and only -1 with each ally.
            Assert.Equal(2, Relation(world.Player, world.Ally));
            Assert.Equal(2, Relation(world.Player, second));
            Assert.Equal(-4, Relation(world.Player, world.Enemy));
            // With multiplier 3.2 the companions end up apart: Ira (honour 1, valour 1) at 5,
            // Borrus (honour -1) at 2, and Tesa (valour -2) at 1.
            Assert.Equal(5, Relation(world.Player, world.Ira));
            Assert.Equal(2, Relation(world.Player, world.Borrus));
            Assert.Equal(1, Relation(world.Player, world.Tesa));
            Assert.Equal(2, Relation(world.Ally, second));
            Assert.Equal(-1, Relation(world.Ally, world.Enemy));
            Assert.Equal(-1, Relation(second, world.Enemy));
        }

        [Fact]
        public void PlayersDefeatScalesAllyAndEnemyChangesDown()
        {
            World world = NewWorld();

            LoseDefence(world);

            // On a loss the ally ends at 3, while the enemy and Ira each end at only -1.
            Assert.Equal(3, Relation(world.Player, world.Ally));
            Assert.Equal(-1, Relation(world.Player, world.Enemy));
            Assert.Equal(-1, Relation(world.Player, world.Ira));
            Assert.Equal(-1, Relation(world.Ally, world.Enemy));
        }

        [Fact]
        public void BattleWithoutCasualtiesGivesTheUnscaledChanges()
        {
            World world = NewWorld();
            MapEvent surrender = world.GarretsDefeat(MapEvent.BattleTypes.FieldBattle, world.AllyParty.Party);
            // Zeroing both sides' casualties leaves the base values this test pins down: ally 0,
            // enemy -1 and Ira 3.
            surrender.AttackerSide.Casualties = 0;
            surrender.DefenderSide.Casualties = 0;

            CampaignEvents.MapEventEnded.Invoke(surrender);

            Assert.Equal(0, Relation(world.Player, world.Ally));
            Assert.Equal(-1, Relation(world.Player, world.Enemy));
            Assert.Equal(3, Relation(world.Player, world.Ira));
        }

        [Fact]
        public void WoundsAndNegativeTraitsCostCompanionsAndTheDeadAreLeftOut()
        {
            World world = NewWorld();
            // Borrus is given worse traits and a wound while Ira is dead, so one battle covers
            // both the penalty and the exclusion.
            world.Borrus.GetHeroTraits().Honor = -2;
            world.Borrus.GetHeroTraits().Valor = -3;
            world.Borrus.IsWounded = true;
            world.Ira.IsAlive = false;

            WinFieldBattle(world);
            // The -6 after the win and the -9 after the loss add up, because relations carry over
            // between events in the same World.
            Assert.Equal(-6, Relation(world.Player, world.Borrus));
            Assert.Equal(0, Relation(world.Player, world.Ira));

            // Ira is brought back wounded, so the lost defence alone takes Ira from 0 to -2.
            world.Ira.IsAlive = true;
            world.Ira.IsWounded = true;
            LoseDefence(world);
            Assert.Equal(-9, Relation(world.Player, world.Borrus));
            Assert.Equal(-2, Relation(world.Player, world.Ira));
        }

        [Fact]
        public void BanditDefeatRaisesOneNotableOfEachSettlementInTheRadius()
        {
            World world = NewWorld();

            // Only the first event runs inside Play, so the output holds only its message. The
            // second event, with 9 casualties, still adds to the relations that are summed below.
            string output = Play("", () => CampaignEvents.MapEventEnded.Invoke(world.LootersDefeat(25)));
            CampaignEvents.MapEventEnded.Invoke(world.LootersDefeat(9));

            Assert.Contains("Your relation has increased with nearby notables.", output);
            // Millbrook's two notables sum to 2 with the player, while all three Harbourton
            // notables, about 51 units away, stay at 0.
            Assert.Equal(2, world.Village.Notables.Sum(notable => Relation(world.Player, notable)));
            Assert.All(world.Town.Settlement.Notables, notable => Assert.Equal(0, Relation(world.Player, notable)));
        }

        [Fact]
        public void RaidChangesNothing()
        {
            World world = NewWorld();

            // The same win as the field-battle test, but of type Raid, leaves every hero in
            // World.Heroes and the ally-enemy pair at 0.
            CampaignEvents.MapEventEnded.Invoke(world.GarretsDefeat(MapEvent.BattleTypes.Raid, world.AllyParty.Party));

            Assert.All(world.Heroes, hero => Assert.Equal(0, Relation(world.Player, hero)));
            Assert.Equal(0, Relation(world.Ally, world.Enemy));
        }

        [Fact]
        public void FailureInsideTheListenerIsShownWithItsCause()
        {
            World world = NewWorld();
            // This party's MapFaction is null. The test expects the resulting
            // NullReferenceException to be shown with the mod's name, not to escape from Play.
            MobileParty factionless = new MobileParty(new CharacterObject(), null);

            string output = Play("", () => EndBattle(MapEvent.BattleTypes.FieldBattle, new Vec2(50, 10), new MapEventSide(world.PlayerParty.Party), new MapEventSide(factionless.Party) { Casualties = 25 }, BattleSideEnum.Defender));

            Assert.Contains("Mod failure - Relationship Control", output);
            Assert.Contains("Cause: System.NullReferenceException", output);
        }
    }
}

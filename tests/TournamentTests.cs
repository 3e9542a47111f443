/*
 * Tests the postfix on TournamentCampaignBehavior.OnTournamentWon, calling it directly with
 * World's Harbourton as the town. Owner and notable gains are random, so those tests check ranges,
 * and one test repeats the win ten times per trait setting. Companion gains and the gift of gold
 * are checked exactly where the traits fix them.
 */
using System.Linq;
using Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.Source.TournamentGames;
using Xunit;
using static Tests.Mod;

namespace Tests
{
    public class TournamentTests
    {
        private static void WinTournament(World world, Hero winner)
        {
            // Runs the game method with its postfix, so the mod's changes apply before this
            // returns.
            new TournamentCampaignBehavior().OnTournamentWon(winner.CharacterObject, world.Town);
        }

        [Fact]
        public void PlayersWinRaisesOwnerNotablesAndCompanions()
        {
            World world = NewWorld();

            WinTournament(world, world.Player);

            Assert.InRange(Relation(world.Player, world.Owner), 1, 3);
            // The three Harbourton notables together gain 3 to 6.
            Assert.InRange(world.Town.Settlement.Notables.Sum(notable => Relation(world.Player, notable)), 3, 6);
            Assert.All(new[] { world.Ira, world.Borrus, world.Tesa }, companion => Assert.True(Relation(world.Player, companion) > 0));
        }

        [Fact]
        public void HonourAndValourShiftTheOwnersGain()
        {
            World world = NewWorld();
            world.Owner.GetHeroTraits().Valor = 1;
            for (int i = 0; i < 10; i++)
            {
                int before = Relation(world.Player, world.Owner);
                WinTournament(world, world.Player);
                // With valour 1 the owner's gain per win is 2 to 4. Adding honour 1 below moves it
                // to 3 to 5, and ten wins per case check the range against repeated draws.
                Assert.InRange(Relation(world.Player, world.Owner) - before, 2, 4);
            }
            world.Owner.GetHeroTraits().Honor = 1;
            for (int i = 0; i < 10; i++)
            {
                int before = Relation(world.Player, world.Owner);
                WinTournament(world, world.Player);
                Assert.InRange(Relation(world.Player, world.Owner) - before, 3, 5);
            }
        }

        [Fact]
        public void GenerousOwnerSendsGoldOnlyWhenHoldingThreeTimesTheGift()
        {
            World world = NewWorld();
            world.Owner.Gold = 3000;

            WinTournament(world, world.Player);
            int gift = world.Player.Gold - 15000;
            // Lady Meira has generosity 1 and 3000 gold, so she sends 100 to 999 and loses exactly
            // what the player gains.
            Assert.InRange(gift, 100, 999);
            Assert.Equal(3000 - gift, world.Owner.Gold);

            world.Owner.Gold = 300;
            WinTournament(world, world.Player);
            // With only 300 gold she sends nothing, and with generosity 0 she sends nothing even
            // from 3000.
            Assert.Equal(300, world.Owner.Gold);
            world.Owner.GetHeroTraits().Generosity = 0;
            world.Owner.Gold = 3000;
            WinTournament(world, world.Player);
            Assert.Equal(3000, world.Owner.Gold);
        }

        [Fact]
        public void WinnerOtherThanThePlayerChangesNothing()
        {
            World world = NewWorld();

            // Ira wins instead of the player, so no relation and no gold may change.
            WinTournament(world, world.Ira);

            Assert.All(world.Heroes, hero => Assert.Equal(0, Relation(world.Player, hero)));
            Assert.Equal(15000, world.Player.Gold);
        }

        [Fact]
        public void CompanionsGainOneAndOneMoreForEachOfHonourAndValour()
        {
            World world = NewWorld();
            world.Tesa.GetHeroTraits().Honor = 1;

            WinTournament(world, world.Player);

            // Each companion starts at 1 and gains one more for positive honour and one for
            // positive valour; negative traits take nothing. Ira (1, 1) ends at 3, Borrus (-1, 0)
            // at 1, and Tesa with honour raised to 1 and valour -2 at 2.
            Assert.Equal(3, Relation(world.Player, world.Ira));
            Assert.Equal(1, Relation(world.Player, world.Borrus));
            Assert.Equal(2, Relation(world.Player, world.Tesa));
        }
    }
}

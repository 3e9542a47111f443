/*
 * Tests the postfix on CompanionGrievanceBehavior.OnHourlyTick, which opens a confrontation with
 * an unhappy companion. Each test sets relations through CharacterRelationManager, runs one tick
 * through Play with the player's menu choices as lines of standard input, and gets back the shown
 * conversation text. It then checks the text, gold, relations, and whether the companion is still
 * in PlayerParty's roster.
 */
using Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using Xunit;
using static Tests.Mod;

namespace Tests
{
    public class GrievanceTests
    {
        /// <summary>
        /// One hourly tick, with the player's choices on standard input; returns what was shown.
        /// </summary>
        private static string Tick(string choices)
        {
            // A new behaviour object for each tick, so each call is one tick on its own.
            return Play(choices, () => new CompanionGrievanceBehavior().OnHourlyTick());
        }

        private static bool InParty(World world, Hero companion)
        {
            // Checks the roster, not PartyBelongedTo, because leaving the company removes the
            // companion's troop from that list.
            return world.PlayerParty.MemberRoster.Contains(companion.CharacterObject);
        }

        [Fact]
        public void CompanionAtMinusHundredConfrontsThePlayerAndCanBeSentAway()
        {
            World world = NewWorld();
            CharacterRelationManager.SetHeroRelation(world.Player, world.Borrus, -100);

            // The first choice opens the exchange and the third choice at the next prompt sends
            // Borrus away.
            string output = Tick("1\n3\n");

            Assert.StartsWith("Borrus: ", output);
            Assert.Contains("Player: Off with you then!", output);
            Assert.Contains("Borrus has left your company.", output);
            Assert.False(InParty(world, world.Borrus));
        }

        [Fact]
        public void ThresholdsOpenAtMostOneConfrontationATick()
        {
            World world = NewWorld();
            CharacterRelationManager.SetHeroRelation(world.Player, world.Borrus, -60);
            // At -60 Borrus starts a confrontation, so the shown text begins with his line.
            Assert.StartsWith("Borrus: ", Tick(""));

            CharacterRelationManager.SetHeroRelation(world.Player, world.Borrus, -59);
            CharacterRelationManager.SetHeroRelation(world.Player, world.Ira, -60);
            // At -59 for Borrus and -60 for Ira the tick shows nothing.
            Assert.Equal("", Tick(""));

            CharacterRelationManager.SetHeroRelation(world.Player, world.Ira, -100);
            CharacterRelationManager.SetHeroRelation(world.Player, world.Tesa, -100);
            // Ira and Tesa are both at -100, yet only Ira speaks. Ira was added to the roster
            // before Tesa.
            string output = Tick("");
            Assert.StartsWith("Ira: ", output);
            Assert.DoesNotContain("Tesa: ", output);
        }

        [Fact]
        public void BribeIsPricedFromLevelHonourAndGenerosity()
        {
            World world = NewWorld();
            CharacterRelationManager.SetHeroRelation(world.Player, world.Borrus, -100);
            world.Borrus.GetHeroTraits().Honor = -2;
            world.Borrus.GetHeroTraits().Generosity = 1;
            // Borrus is level 6 with honour -2. Generosity 1 gives a price of 9000, and generosity
            // -2 gives 36000, four times as much.
            Assert.Contains(" I reckon 9000 denars is a fair price.", Tick("1\n1\n"));

            world.Borrus.GetHeroTraits().Generosity = -2;
            Assert.Contains(" I reckon 36000 denars is a fair price.", Tick("1\n1\n"));
        }

        [Fact]
        public void PaidBribeResetsTheRelationAndMovesTheGold()
        {
            World world = NewWorld();
            CharacterRelationManager.SetHeroRelation(world.Player, world.Borrus, -100);

            // Three choices of 1 take the bribe and pay it.
            string output = Tick("1\n1\n1\n");

            Assert.Contains("Player: Very well then", output);
            Assert.Equal(0, Relation(world.Player, world.Borrus));
            // With his default traits Borrus asks 12000: the player goes from 15000 to 3000,
            // Borrus from 0 to 12000, and the relation resets to 0.
            Assert.Equal(3000, world.Player.Gold);
            Assert.Equal(12000, world.Borrus.Gold);
            Assert.True(InParty(world, world.Borrus));
        }

        [Fact]
        public void UnaffordableBribeLosesTheCompanion()
        {
            World world = NewWorld();
            CharacterRelationManager.SetHeroRelation(world.Player, world.Borrus, -100);
            world.Player.Gold = 100;

            string output = Tick("1\n1\n1\n");

            Assert.Contains("Player: I'm afraid i cannot afford such a purse", output);
            // The player's 100 gold is left untouched when the price can't be paid, and Borrus
            // leaves anyway.
            Assert.Equal(100, world.Player.Gold);
            Assert.False(InParty(world, world.Borrus));
        }

        [Fact]
        public void HonourableCompanionStaysOnlyForAnOath()
        {
            World world = NewWorld();
            CharacterRelationManager.SetHeroRelation(world.Player, world.Ira, -100);

            Assert.Contains("Player: I swear to you that i shall do better", Tick("1\n1\n1\n"));
            // Ira has honour 1. The oath raises the relation from -100 to -80 and keeps Ira in the
            // party, while the second choice makes Ira leave.
            Assert.Equal(-80, Relation(world.Player, world.Ira));
            Assert.True(InParty(world, world.Ira));

            CharacterRelationManager.SetHeroRelation(world.Player, world.Ira, -100);
            Assert.Contains("Player: Your words are meaningless", Tick("1\n1\n2\n"));
            Assert.False(InParty(world, world.Ira));
        }

        [Fact]
        public void HonourableCompanionOfADishonouredPlayerLeavesWithoutReply()
        {
            World world = NewWorld();
            CharacterRelationManager.SetHeroRelation(world.Player, world.Ira, -100);
            world.Player.GetHeroTraits().Honor = -1;

            // A player with honour -1 gets no reply: the output ends with Ira leaving.
            string output = Tick("1\n1\n");

            Assert.EndsWith("Ira has left your company.\n", output);
            Assert.False(InParty(world, world.Ira));
        }

        [Fact]
        public void ConversationOpenedOtherwiseDoesNotTakeTheConfrontation()
        {
            World world = NewWorld();
            CharacterRelationManager.SetHeroRelation(world.Player, world.Borrus, -100);
            // The "{=x}" id is dropped from the shown text, as the expected output below shows.
            new CampaignGameStarter(world.Campaign).AddDialogLine("greeting", "start", "close_window", "{=x}Hello there.", null, null);

            // Opening a conversation by another route must show only the greeting, even though
            // Borrus is at -100.
            string output = Play("", () => CampaignMapConversation.OpenConversation(new ConversationCharacterData(world.Player.CharacterObject), new ConversationCharacterData(world.Borrus.CharacterObject)));

            Assert.Equal("Borrus: Hello there.\n", output);
            Assert.True(InParty(world, world.Borrus));
        }
    }
}

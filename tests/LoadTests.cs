/*
 * Loads the mod through NewWorld and checks, after loading, that it printed its loaded message and
 * that its Harmony postfixes, owned by "LORVILOR.RelationshipControl", sit on OnTournamentWon and
 * OnHourlyTick. It also checks that PostBattleRelationships listens on MapEventEnded and that the
 * confrontation dialogue line was added to the campaign.
 */
using System.Reflection;
using Example;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.CampaignSystem.SandBox.Source.TournamentGames;
using Xunit;

namespace Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadedModPatchesBothMethodsAndRegistersItsListenerAndDialogue()
        {
            World world = Mod.NewWorld();

            Assert.Contains("Relationship Control Loaded", Mod.LoadOutput);
            foreach (MethodBase method in new[] { AccessTools.Method(typeof(TournamentCampaignBehavior), "OnTournamentWon"), AccessTools.Method(typeof(CompanionGrievanceBehavior), "OnHourlyTick") })
            {
                // Harmony.GetPatchInfo reads the patches recorded for the method, so this checks
                // the patch owner, not the patch's effect.
                Assert.Contains(Harmony.GetPatchInfo(method).Postfixes, patch => patch.owner == "LORVILOR.RelationshipControl");
            }
            Assert.Contains(CampaignEvents.MapEventEnded.Listeners, listener => listener.Method.Name == "PostBattleRelationships");
            Assert.Contains(world.Campaign.ConversationLines, line => line.Id == "hlc_companion_start_confrontation");
        }
    }
}

// Stands in for the game's campaign behaviours that the mod patches: their bodies stay plain, and
// they are not inlined, so that Harmony's postfixes run after them whenever the host calls them.
using System.Runtime.CompilerServices;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.SandBox.Source.TournamentGames
{
    public class TournamentCampaignBehavior
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnTournamentWon(CharacterObject winner, Town town)
        {
            string winnerName = winner.IsHero ? winner.HeroObject.Name : "A fighter";
            InformationManager.DisplayMessage(new InformationMessage(winnerName + " has won the tournament at " + town.Settlement.Name + "."));
        }
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    public class CompanionGrievanceBehavior
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnHourlyTick()
        {
        }
    }
}

// Stands in for the game's TaleWorlds.CampaignSystem.Actions: only the members that the mod calls.
using TaleWorlds.Library;

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class GiveGoldAction
    {
        public static void ApplyBetweenCharacters(Hero giverHero, Hero recipientHero, int amount, bool disableNotification = false)
        {
            giverHero.Gold -= amount;
            recipientHero.Gold += amount;
        }
    }

    public static class ChangeRelationAction
    {
        /// <summary>
        /// Changes the main hero's relation with the hero by the amount, kept within -100..100.
        /// </summary>
        public static void ApplyPlayerRelation(Hero gainedRelationWith, int relation, bool affectRelatives = true, bool showQuickNotification = true)
        {
            int value = CharacterRelationManager.GetHeroRelation(Hero.MainHero, gainedRelationWith) + relation;
            CharacterRelationManager.SetHeroRelation(Hero.MainHero, gainedRelationWith, (int)MathF.Clamp(value, -100, 100));
        }
    }
}

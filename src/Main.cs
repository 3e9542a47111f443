/*
 * Raises the player hero's relations with other heroes in a Mount & Blade II: Bannerlord campaign.
 * SubModule applies the Harmony patches at startup and registers campaign event listeners when a
 * game loads. It also provides helpers for clamped relation changes, finding a party's hero and
 * showing messages. TournamentEndRelations runs after the tournament win handler. When the player
 * wins, it raises relations with the town's owner, a few notables and the companions in the party,
 * with larger gains for heroes who have positive traits.
 */
using HarmonyLib;
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace RelationshipControl
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            base.OnBeforeInitialModuleScreenSetAsRoot();
            var harmony = new Harmony("LORVILOR.RelationshipControl");
            // PatchAll finds the HarmonyPatch classes in this assembly, such as
            // TournamentEndRelations. Without this call the tournament postfix never runs.
            harmony.PatchAll();
            LogMessage("Relationship Control Loaded");
        }

        public override void OnGameLoaded(Game game, object initializerObject)
        {
            BattleEndEventListener battleEndListener = new BattleEndEventListener();
            // Non-serialized listeners are not kept in the save, which is why they are registered
            // again each time a game is loaded.
            CampaignEvents.MapEventEnded.AddNonSerializedListener(battleEndListener, battleEndListener.PostBattleRelationships);
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, CompanionConfrontation.AddressPlayer);
        }

        public static void ChangeRelation(Hero hero1, Hero hero2, int change)
        {
            // Adds the change to the current relation and clamps the result to the range -100 to
            // 100. For example, 98 plus 5 is stored as 100.
            int relation = CharacterRelationManager.GetHeroRelation(hero1, hero2) + change;
            if (relation > 100)
            {
                relation = 100;
            }
            else if (relation < -100)
            {
                relation = -100;
            }
            CharacterRelationManager.SetHeroRelation(hero1, hero2, relation);
        }

        /// <summary>
        /// Returns the first non-null of party.Owner, the leader's HeroObject and LeaderHero, or
        /// null if there is none. The party itself must not be null.
        /// </summary>
        public static Hero FindHero(PartyBase party)
        {
            bool found = false;
            Hero foundHero = null;
            if (party.Owner != null)
            {
                foundHero = party.Owner;
                found = true;
            }
            if (!found)
            {
                if (party.Leader != null)
                {
                    if (party.Leader.HeroObject != null)
                    {
                        foundHero = party.Leader.HeroObject;
                        found = true;
                    }
                }
            }
            if (!found)
            {
                if (party.LeaderHero != null)
                {
                    foundHero = party.LeaderHero;
                    found = true;
                }
            }
            return foundHero;
        }

        public static void FriendlyNotice(string message)
        {
            // Uses a fixed colour, unlike LogMessage, so the player can tell these notices apart.
            InformationManager.DisplayMessage(new InformationMessage(message, Color.FromUint(0xFF42D472)));
        }

        public static void LogMessage(string message)
        {
            InformationManager.DisplayMessage(new InformationMessage(message));
        }
    }

    [HarmonyPatch(typeof(TaleWorlds.CampaignSystem.SandBox.Source.TournamentGames.TournamentCampaignBehavior), "OnTournamentWon")]
    class TournamentEndRelations
    {
        /// <summary>
        /// Runs after OnTournamentWon and acts only when the winner is the player's own hero.
        /// </summary>
        static public void Postfix(CharacterObject winner, Town town)
        {
            if (winner.IsHero && winner.HeroObject == Hero.MainHero)
            {
                Random random = new Random();
                // Random.Next excludes its upper bound, so the base gain is 1 to 3. Positive Honor
                // and positive Valor each shift both bounds up by one, so an owner with both gives
                // 3 to 5.
                int changeAmountLow = 1;
                int changeAmountHigh = 4;

                if (town.Owner != null)
                {
                    Hero townOwner = SubModule.FindHero(town.Owner);
                    if (townOwner != null)
                    {
                        if (townOwner.GetHeroTraits().Honor > 0)
                        {
                            changeAmountLow += 1;
                            changeAmountHigh += 1;
                        }
                        if (townOwner.GetHeroTraits().Valor > 0)
                        {
                            changeAmountLow += 1;
                            changeAmountHigh += 1;
                        }
                        if (townOwner.GetHeroTraits().Generosity > 0)
                        {
                            // The amount is 100 to 999. It is sent only if the owner holds more
                            // than three times that much, so 500 needs over 1500 gold.
                            int amount = random.Next(100, 1000);
                            if (townOwner.Gold > amount*3)
                            {
                                GiveGoldAction.ApplyBetweenCharacters(townOwner, Hero.MainHero, amount, false);
                                SubModule.FriendlyNotice(townOwner.Name + " has sent you a pouch of gold to congratulate you on your triumph.");
                            }

                        }
                        SubModule.ChangeRelation(Hero.MainHero, townOwner, random.Next(changeAmountLow, changeAmountHigh));
                    }
                }
                if (town.Settlement != null)
                {
                    if (town.Settlement.Notables.Any())
                    {
                        // The three random picks can land on the same notable, who then gains more
                        // than once. Each pick adds 1 or 2.
                        for (int i = 0; i < 3; i++)
                        {
                            ChangeRelationAction.ApplyPlayerRelation(town.Settlement.Notables.GetRandomElement(), random.Next(1, 3), true, false);
                        }
                    }
                }
                for (int i = 0; i < Hero.MainHero.CompanionsInParty.Count(); i++)
                {
                    Hero companion = Hero.MainHero.CompanionsInParty.ElementAt(i);
                    // The bounds are reset for each companion. The base Next(1, 2) always gives 1,
                    // and each positive trait adds one, up to a gain of 3.
                    changeAmountLow = 1;
                    changeAmountHigh = 2;
                    if (companion.GetHeroTraits().Honor > 0)
                    {
                        changeAmountLow += 1;
                        changeAmountHigh += 1;
                    }
                    if (companion.GetHeroTraits().Valor > 0)
                    {
                        changeAmountLow += 1;
                        changeAmountHigh += 1;
                    }
                    SubModule.ChangeRelation(Hero.MainHero, companion, random.Next(changeAmountLow, changeAmountHigh));
                }
            }
        }
    }
}

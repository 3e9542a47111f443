/*
 * Adjusts hero relationships after a map battle ends, starting from one entry point that receives
 * the finished MapEvent. It first changes relations among non-player leaders: each winning leader
 * loses a point with each losing leader and gains one with each fellow winner. If the player took
 * part and is alive, it derives amounts from casualties and contribution and applies them to the
 * player's relations with allied leaders, enemy leaders and companions. After a win against
 * bandits, it also raises the player's relation with notables in nearby villages and towns.
 * Leaders are found through SubModule.FindHero, and changes go through SubModule.ChangeRelation or
 * ChangeRelationAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Localization;
using HarmonyLib;


namespace RelationshipControl
{
    /// <summary>
    /// Has no state of its own; all data comes from the MapEvent passed to PostBattleRelationships.
    /// </summary>
    class BattleEndEventListener
    {
        public BattleEndEventListener()
        {
        }

        public void PostBattleRelationships(MapEvent mapEvent)
        {
            try
            {
                // Only field battles, siege assaults and outside sieges that have a Winner and
                // both sides set are processed; any other event leaves relations untouched.
                if ((mapEvent.IsFieldBattle || mapEvent.IsSiegeAssault || mapEvent.IsSiegeOutside) && mapEvent.Winner != null && mapEvent.AttackerSide != null && mapEvent.DefenderSide != null)
                {
                    MapEventSide winner = mapEvent.Winner;
                    MapEventSide loser;
                    // Any DefeatedSide value other than Attacker, including None, selects
                    // DefenderSide as the loser.
                    if (mapEvent.DefeatedSide == BattleSideEnum.Attacker) loser = mapEvent.AttackerSide;
                    else loser = mapEvent.DefenderSide;

                    // Both sides are copied into lists so the index-based loops below work over a
                    // fixed snapshot of the parties.
                    List<PartyBase> parties = new List<PartyBase>(winner.PartiesOnThisSide.ToList());
                    List<PartyBase> opponents = new List<PartyBase>(loser.PartiesOnThisSide.ToList());

                    PartyBase currentParty;
                    PartyBase otherParty,opponentParty;
                    Hero leader, otherLeader, opponentLeader;


                    int change = 1;
                    // Set only when the player's hero turns up as a leader in these loops, so a
                    // player on the losing side is noticed only if at least one non-player winner
                    // has a leader.
                    bool playerParticipant = false;
                    for (int i = 0; i < parties.Count; i++)
                    {
                        currentParty = parties.ElementAt(i);
                        leader = SubModule.FindHero(currentParty);
                        if (leader != null)
                        {
                            if (!leader.IsHumanPlayerCharacter)//do not include player in relation changes
                            {
                                //decrease relation with defeated opponents
                                for (int j = 0; j < opponents.Count; j++)
                                {
                                    opponentParty = opponents.ElementAt(j);
                                    opponentLeader = SubModule.FindHero(opponentParty);
                                    if (opponentLeader != null)
                                    {
                                        // Every non-player winning leader runs this loop, so a
                                        // losing leader receives one -1 call from each of them.
                                        if (!opponentLeader.IsHumanPlayerCharacter) SubModule.ChangeRelation(leader, opponentLeader, -change);
                                        else playerParticipant = true;
                                    }
                                }

                                //increase relation with other heroes in the faction of the victor
                                for (int j = 0; j < parties.Count; j++)
                                {
                                    // Skipping the party's own index avoids self-relation; each
                                    // pair of winning leaders still gets two calls, one from each
                                    // side's pass.
                                    if (j == i) continue;
                                    otherParty = parties.ElementAt(j);
                                    otherLeader = SubModule.FindHero(otherParty);
                                    if (otherLeader != null)
                                    {
                                        if (!otherLeader.IsHumanPlayerCharacter) SubModule.ChangeRelation(leader, otherLeader, change);
                                        else playerParticipant = true;
                                    }
                                }
                            }
                            else playerParticipant = true;
                        }
                    }

                    if(playerParticipant)
                    {
                        if (Hero.MainHero != null && Hero.MainHero.IsAlive)
                        {
                            MapEventSide defeated;
                            // Kept apart from winner and loser, which are reassigned below; it is
                            // used only by the bandit check at the end.
                            if (mapEvent.DefeatedSide != BattleSideEnum.Attacker) defeated = mapEvent.DefenderSide;
                            else defeated = mapEvent.AttackerSide;

                            bool victory = false, playerDefeat = false;
                            // From here winner means the player's side and loser the opposite
                            // side, whatever the outcome. victory is true exactly when the player
                            // defended, while playerDefeat records whether the player's side lost.
                            if (mapEvent.PlayerSide == BattleSideEnum.Attacker)
                            {
                                winner = mapEvent.AttackerSide;
                                loser = mapEvent.DefenderSide;
                                if (mapEvent.DefeatedSide == BattleSideEnum.Attacker) playerDefeat = true;
                            }
                            else
                            {
                                winner = mapEvent.DefenderSide;
                                loser = mapEvent.AttackerSide;
                                victory = true;
                                if (mapEvent.DefeatedSide == BattleSideEnum.Defender) playerDefeat = true;
                            }


                            parties = new List<PartyBase>(winner.PartiesOnThisSide.ToList());
                            opponents = new List<PartyBase>(loser.PartiesOnThisSide.ToList());


                            change = 1;
                            float multiplier = 1f;

                            // Casualties from the player's side and the other side drive both the
                            // multiplier and, on a defeat, the contribution value.
                            float alliesLosses = winner.Casualties;
                            float opponentsLosses = loser.Casualties;
                            float totalLosses = alliesLosses + opponentsLosses;

                            float opponentsLossRatio = 0f;
                            float winnerContribution = 0;
                            Hero otherHero = null;
                            // With no casualties on either side the ratio stays 0.
                            if (totalLosses > 0) opponentsLossRatio = opponentsLosses / totalLosses;


                            // Example: the other side loses 100 and the player's side 25, so the
                            // ratio is 0.8 and 100 / 50 * 1.6 = 3.2, which stays inside the 1 to 5
                            // clamp.
                            multiplier = MathF.Clamp(opponentsLosses / 50f * (opponentsLossRatio * 2f), 1f, 5f);

                            // On a defeat the player's contribution is replaced by the enemy's
                            // share of the losses.
                            if (playerDefeat) winnerContribution = opponentsLossRatio;
                            else winnerContribution = winner.GetPlayerPartyContributionRate();

                            // Truncated toward zero, so contribution 0.5 with multiplier 3.2 gives
                            // 1.
                            change = (int)(winnerContribution * multiplier);

                            // Attacker defeat scales by 0.5, defender defeat by 0.8, defender win
                            // by 1.5, and an attacker win stays unscaled.
                            if (playerDefeat)
                            {
                                if (!victory) change = (int)(change * 0.5);
                                else
                                {
                                    if (victory) change = (int)(change * 0.8);
                                }
                            }
                            else
                            {
                                if (victory) change = (int)(change * 1.5);
                            }

                            // The player's own hero is skipped by the IsHumanPlayerCharacter
                            // check; other leaders on the player's side get the same change.
                            for (int i = 0; i < parties.Count; i++)
                            {
                                currentParty = parties.ElementAt(i);
                                otherHero = SubModule.FindHero(currentParty);
                                if (otherHero != null)
                                {
                                    if (!otherHero.IsHumanPlayerCharacter) SubModule.ChangeRelation(Hero.MainHero, otherHero, change);
                                }
                            }
                            // The notice needs more than one party on the player's side, since one
                            // of them is normally the player's own.
                            if (change > 0 && parties.Count > 1) SubModule.FriendlyNotice("Your relation has improved with your allies in battle.");

                            // Example: contribution 0.5 and multiplier 3.2 give 0.5 * 4.2 = 2.1,
                            // truncated to 2, before the side and outcome scaling.
                            change = (int)(winnerContribution*(1f+ multiplier));
                            // Defender defeat scales by 0.3 and attacker defeat stays unscaled;
                            // attacker win scales by 1.4 and defender win by 0.6.
                            if (playerDefeat)
                            {
                                if (victory) change = (int)(change * 0.3);
                            }
                            else
                            {
                                if (!victory) change = (int)(change * 1.4);
                                else
                                {
                                    if (victory) change = (int)(change * 0.6);
                                }
                            }

                            // The amount is negated here, so each enemy leader found loses
                            // relation with the player.
                            for (int i = 0; i < opponents.Count; i++)
                            {
                                currentParty = opponents.ElementAt(i);
                                otherHero = SubModule.FindHero(currentParty);
                                if (otherHero != null) SubModule.ChangeRelation(Hero.MainHero, otherHero, -change);
                            }

                            // Only living companions are changed; dead ones in the list are
                            // skipped.
                            List<Hero> companions = new List<Hero>(Hero.MainHero.CompanionsInParty.ToList());
                            opponentsLossRatio = 1f-opponentsLossRatio;
                            int honor = 0, valor = 0;
                            for (int i = 0; i < companions.Count; i++)
                            {
                                if (companions[i].IsAlive)
                                {
                                    // Each companion's change starts from the truncated multiplier.
                                    change = (int)multiplier;
                                    honor = companions[i].GetHeroTraits().Honor;
                                    valor = companions[i].GetHeroTraits().Valor;
                                    int damageMod = 0;
                                    // Only negative traits add to damageMod; example: honor -2 and
                                    // valor -3 give 3 + (int)1.5 = 4.
                                    if (honor < 0) damageMod = ((-1) * honor) + 1;
                                    if (valor < 0) damageMod += (int)((-1f) * (valor / 2f));



                                    // On a defeat, companions with a damage modifier lose it from
                                    // the multiplier, twice if wounded; others are set to -1, or
                                    // -2 if wounded, replacing the multiplier.
                                    if (playerDefeat)
                                    {
                                        if (damageMod > 0)
                                        {
                                            if (companions[i].IsWounded)
                                            {
                                                change -= 2 * damageMod;
                                            }
                                            else
                                            {
                                                change -= (damageMod);
                                            }
                                        }
                                        else
                                        {
                                            if (companions[i].IsWounded) change = -2;
                                            else change = -1;
                                        }

                                    }
                                    else
                                    {
                                        // On a win, wounded companions lose damageMod and then
                                        // valor and honor are added; example: multiplier 3, valor
                                        // 2, honor 1, unwounded gives 6.
                                        if (companions[i].IsWounded)
                                        {
                                            change -= damageMod;
                                        }
                                        change += valor;
                                        change += honor;
                                    }

                                    SubModule.ChangeRelation(Hero.MainHero, companions[i], change);
                                }
                            }

                            if(!playerDefeat)
                            {
                                // Excluding None and NumSides ensures GetLeaderParty receives a
                                // real side.
                                if(mapEvent.DefeatedSide != BattleSideEnum.None && mapEvent.DefeatedSide != BattleSideEnum.NumSides)
                                {
                                    if (mapEvent.GetLeaderParty(mapEvent.DefeatedSide).MapFaction.IsBanditFaction)
                                    {
                                        if (defeated.Casualties >= 10)
                                        {
                                            // Example: 37 bandit casualties give 3, while fewer
                                            // than 10 skip the reward entirely.
                                            change = (int)(defeated.Casualties / 10f);
                                            if (change > 0)
                                            {
                                                foreach (Settlement st in Settlement.All)
                                                {
                                                    // Distances are compared squared, so 1000 means
                                                    // roughly 31.6 map units from the battle.
                                                    if ((st.IsVillage || st.IsTown) && (st.Position2D.DistanceSquared(mapEvent.Position) <= 1000))
                                                    {
                                                        // One random notable per qualifying settlement gets
                                                        // the change; settlements without notables are
                                                        // skipped.
                                                        if(st.Notables.Any()) ChangeRelationAction.ApplyPlayerRelation(st.Notables.GetRandomElement(),change,true,false);
                                                    }
                                                }
                                                // Shown once after the loop, even if no settlement
                                                // was in range.
                                                SubModule.FriendlyNotice("Your relation has increased with nearby notables.");
                                            }
                                        }
                                    }
                                }
                            }
                    }
                    }
            }
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so relation changes made before it remain
                // in effect.
                SubModule.LogMessage("Mod failure - Relationship Control");
                SubModule.LogMessage("Cause: " + e.ToString());
            }
        }
    }
}

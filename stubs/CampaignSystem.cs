// Stands in for the game's TaleWorlds.CampaignSystem: only the members that the mod and the host call.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>
    /// The running campaign: its main hero, its settlements and its conversation lines.
    /// </summary>
    public class Campaign
    {
        public Campaign(Hero mainHero)
        {
            MainHero = mainHero;
            Current = this;
        }

        public static Campaign Current { get; private set; }
        public Hero MainHero { get; }
        public List<Settlement> Settlements { get; } = new List<Settlement>();
        public List<ConversationSentence> ConversationLines { get; } = new List<ConversationSentence>();
    }

    public class Hero
    {
        private readonly Dictionary<Hero, int> relations = new Dictionary<Hero, int>();
        private readonly CharacterTraits traits = new CharacterTraits();

        public Hero(string name)
        {
            Name = name;
            CharacterObject = new CharacterObject(this);
        }

        public static Hero MainHero => Campaign.Current.MainHero;
        public static Hero OneToOneConversationHero { get; internal set; }

        public string Name { get; }
        public bool IsFemale { get; set; }
        public int Level { get; set; }
        public int Gold { get; set; }
        public bool IsAlive { get; set; } = true;
        public bool IsWounded { get; set; }
        public bool IsHumanPlayerCharacter => this == MainHero;
        public CharacterObject CharacterObject { get; }
        public MobileParty PartyBelongedTo { get; internal set; }

        /// <summary>
        /// The heroes in this hero's party roster, other than this hero.
        /// </summary>
        public IEnumerable<Hero> CompanionsInParty => PartyBelongedTo == null
            ? Enumerable.Empty<Hero>()
            : PartyBelongedTo.MemberRoster.Heroes.Where(hero => hero != this);

        public CharacterTraits GetHeroTraits()
        {
            return traits;
        }

        internal int GetRelation(Hero other)
        {
            return relations.TryGetValue(other, out int relation) ? relation : 0;
        }

        internal void SetRelation(Hero other, int relation)
        {
            relations[other] = relation;
        }
    }

    public class CharacterObject : BasicCharacterObject
    {
        /// <summary>
        /// A troop that is no hero, such as a bandit chief.
        /// </summary>
        public CharacterObject()
        {
        }

        internal CharacterObject(Hero hero)
        {
            HeroObject = hero;
        }

        public Hero HeroObject { get; }
        public override bool IsHero => HeroObject != null;
        public TraitObject Persona { get; set; }

        public TraitObject GetPersona()
        {
            return Persona;
        }
    }

    public class CharacterTraits
    {
        public int Honor { get; set; }
        public int Valor { get; set; }
        public int Generosity { get; set; }
    }

    public static class DefaultTraits
    {
        public static TraitObject PersonaEarnest { get; } = new TraitObject("Earnest");
        public static TraitObject PersonaIronic { get; } = new TraitObject("Ironic");
        public static TraitObject PersonaCurt { get; } = new TraitObject("Curt");
    }

    /// <summary>
    /// Each pair of heroes has one relation, the same both ways, 0 until set.
    /// </summary>
    public static class CharacterRelationManager
    {
        public static int GetHeroRelation(Hero hero1, Hero hero2)
        {
            return hero1.GetRelation(hero2);
        }

        public static void SetHeroRelation(Hero hero1, Hero hero2, int value)
        {
            hero1.SetRelation(hero2, value);
            hero2.SetRelation(hero1, value);
        }
    }

    public interface IFaction
    {
        bool IsBanditFaction { get; }
    }

    public class Clan : IFaction
    {
        public Clan(string name, bool isBanditFaction = false)
        {
            Name = name;
            IsBanditFaction = isBanditFaction;
        }

        public string Name { get; }
        public bool IsBanditFaction { get; }
    }

    public class PartyBase
    {
        public MobileParty MobileParty { get; set; }
        public Hero Owner { get; set; }
        public CharacterObject Leader { get; set; }
        public Hero LeaderHero { get; set; }
        public IFaction MapFaction { get; set; }
    }

    public class MobileParty
    {
        /// <summary>
        /// A party led by the leader, who is its owner and the first of its roster.
        /// </summary>
        public MobileParty(CharacterObject leader, IFaction faction)
        {
            MemberRoster = new TroopRoster(this);
            Party = new PartyBase { MobileParty = this, Owner = leader.HeroObject, Leader = leader, LeaderHero = leader.HeroObject, MapFaction = faction };
            MemberRoster.AddToCounts(leader, 1);
        }

        public PartyBase Party { get; }
        public TroopRoster MemberRoster { get; }
    }

    public class TroopRoster
    {
        private readonly List<CharacterObject> troops = new List<CharacterObject>();
        private readonly MobileParty party;

        internal TroopRoster(MobileParty party)
        {
            this.party = party;
        }

        internal IEnumerable<Hero> Heroes => troops.Where(troop => troop.IsHero).Select(troop => troop.HeroObject);

        public void AddToCounts(CharacterObject troop, int count)
        {
            troops.AddRange(Enumerable.Repeat(troop, count));
            if (troop.IsHero)
            {
                troop.HeroObject.PartyBelongedTo = party;
            }
        }

        public bool Contains(CharacterObject troop)
        {
            return troops.Contains(troop);
        }

        public void RemoveTroop(CharacterObject troop)
        {
            troops.Remove(troop);
            if (troop.IsHero)
            {
                troop.HeroObject.PartyBelongedTo = null;
            }
        }
    }

    public class Settlement
    {
        public Settlement(string name, Vec2 position)
        {
            Name = name;
            Position2D = position;
        }

        public static List<Settlement> All => Campaign.Current.Settlements;

        public string Name { get; }
        public bool IsVillage { get; set; }
        public bool IsTown { get; set; }
        public Vec2 Position2D { get; }
        public List<Hero> Notables { get; } = new List<Hero>();
    }

    public class SettlementComponent
    {
        public PartyBase Owner { get; set; }
        public Settlement Settlement { get; set; }
    }

    public class Town : SettlementComponent
    {
    }

    public class MapEvent
    {
        public enum BattleTypes
        {
            FieldBattle,
            Raid,
            Siege,
            SiegeOutside
        }

        public MapEvent(BattleTypes eventType, Vec2 position, MapEventSide attackerSide, MapEventSide defenderSide)
        {
            EventType = eventType;
            Position = position;
            AttackerSide = attackerSide;
            DefenderSide = defenderSide;
        }

        public BattleTypes EventType { get; }
        public bool IsFieldBattle => EventType == BattleTypes.FieldBattle;
        public bool IsSiegeAssault => EventType == BattleTypes.Siege;
        public bool IsSiegeOutside => EventType == BattleTypes.SiegeOutside;
        public Vec2 Position { get; }
        public MapEventSide AttackerSide { get; }
        public MapEventSide DefenderSide { get; }
        public BattleSideEnum DefeatedSide { get; set; } = BattleSideEnum.None;

        /// <summary>
        /// The side that was not defeated; none while no side is defeated.
        /// </summary>
        public MapEventSide Winner => DefeatedSide == BattleSideEnum.Attacker ? DefenderSide
            : DefeatedSide == BattleSideEnum.Defender ? AttackerSide : null;

        /// <summary>
        /// The side whose parties hold the main hero's party.
        /// </summary>
        public BattleSideEnum PlayerSide => HoldsMainParty(AttackerSide) ? BattleSideEnum.Attacker
            : HoldsMainParty(DefenderSide) ? BattleSideEnum.Defender : BattleSideEnum.None;

        public PartyBase GetLeaderParty(BattleSideEnum side)
        {
            return (side == BattleSideEnum.Attacker ? AttackerSide : DefenderSide).PartiesOnThisSide.First();
        }

        private static bool HoldsMainParty(MapEventSide side)
        {
            return side.PartiesOnThisSide.Any(party => party.MobileParty != null && party.MobileParty == Hero.MainHero.PartyBelongedTo);
        }
    }

    public class MapEventSide
    {
        public MapEventSide(params PartyBase[] parties)
        {
            PartiesOnThisSide = parties.ToList();
        }

        public List<PartyBase> PartiesOnThisSide { get; }
        public int Casualties { get; set; }

        /// <summary>
        /// The share of the side's result that the player's party earned, as the host gives it.
        /// </summary>
        public float PlayerPartyContributionRate { get; set; }

        public float GetPlayerPartyContributionRate()
        {
            return PlayerPartyContributionRate;
        }
    }

    /// <summary>
    /// A campaign event, which calls each of its listeners when the host raises it.
    /// </summary>
    public class MbEvent<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        public IReadOnlyList<Action<T>> Listeners => listeners;

        /// <summary>
        /// The owner is dropped here, so nothing can later remove a listener by its owner. The
        /// game's MbEvent keeps the owner for ClearListeners.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action<T> action)
        {
            listeners.Add(action);
        }

        public void Invoke(T argument)
        {
            foreach (Action<T> listener in listeners)
            {
                listener(argument);
            }
        }
    }

    public static class CampaignEvents
    {
        public static MbEvent<MapEvent> MapEventEnded { get; } = new MbEvent<MapEvent>();
        public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent { get; } = new MbEvent<CampaignGameStarter>();
    }
}

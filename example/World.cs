/*
 * Builds one small, fixed campaign that the tests run the mod against, and ready-made battles to
 * feed it. The constructor creates the player first, then the Campaign, which makes itself
 * Campaign.Current; Hero.MainHero and Settlement.All read through that from then on, so the newest
 * World is the one every static lookup sees. Companions join PlayerParty's roster, which sets
 * their PartyBelongedTo. Place registers each settlement in Campaign.Settlements, where Heroes
 * finds the notables. GarretsDefeat and LootersDefeat return MapEvents with the defenders already
 * beaten, and callers raise them through CampaignEvents.MapEventEnded.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace Example
{
    /// <summary>
    /// The example's small campaign: the player's hero, party and companions, an allied and an
    /// enemy lord, a bandit party, and a town and a village with notables.
    /// </summary>
    public class World
    {
        public World()
        {
            // Created before the Campaign, whose constructor takes it as the main hero. The 15000
            // gold is the base the tests subtract from, for example 15000 - 12000 = 3000 after a
            // paid bribe.
            Player = new Hero("Player") { Level = 10, Gold = 15000 };
            // The constructor sets Campaign.Current, so building a second World replaces the
            // campaign that Hero.MainHero and Settlement.All read.
            Campaign = new Campaign(Player);
            Kingdom = new Clan("North Kingdom");
            // Has to exist before the Companion calls below, because each one adds a hero to this
            // party's roster.
            PlayerParty = new MobileParty(Player.CharacterObject, Kingdom);

            // The three companions get different honour and valour, so each trait case has a hero.
            // Ira is honest and brave, Borrus dishonest, and Tesa cowardly.
            Ira = Companion("Ira", 8, DefaultTraits.PersonaEarnest, honor: 1, valor: 1);
            Borrus = Companion("Borrus", 6, DefaultTraits.PersonaIronic, honor: -1, valor: 0);
            Tesa = Companion("Tesa", 4, DefaultTraits.PersonaCurt, honor: 0, valor: -2);
            Tesa.IsFemale = true;

            Ally = new Hero("Lord Ulric") { Gold = 3000 };
            AllyParty = new MobileParty(Ally.CharacterObject, Kingdom);
            Enemy = new Hero("Lord Garret") { Gold = 3000 };
            EnemyParty = new MobileParty(Enemy.CharacterObject, new Clan("South Kingdom"));
            // The leader is a plain CharacterObject with no hero, so this party's Owner and
            // LeaderHero are null. Only the Looters clan, created with its bandit flag set, marks
            // the party as bandits.
            BanditParty = new MobileParty(new CharacterObject(), new Clan("Looters", true));

            Owner = new Hero("Lady Meira") { Gold = 5000, IsFemale = true };
            // A generosity of 1 is what the tournament tests rely on to make the owner send gold.
            Owner.GetHeroTraits().Generosity = 1;
            Settlement townSettlement = Place("Harbourton", new Vec2(0, 0), "Merchant Bryn", "Artisan Cole", "Gang Leader Rusk");
            townSettlement.IsTown = true;
            // The owning PartyBase has no MobileParty. It only ties Lady Meira and the North
            // Kingdom to the town.
            Town = new Town { Settlement = townSettlement, Owner = new PartyBase { Owner = Owner, MapFaction = Kingdom } };
            // Millbrook is 40 units from Harbourton. The looter battle at (50, 10) is about 14.1
            // units from Millbrook and about 51 from Harbourton, and the field battle at (0, 20)
            // is 20 from Harbourton and about 44.7 from Millbrook.
            Village = Place("Millbrook", new Vec2(40, 0), "Headman Oswin", "Farmer Eda");
            Village.IsVillage = true;
        }

        public Campaign Campaign { get; }
        public Hero Player { get; }
        public Clan Kingdom { get; }
        public MobileParty PlayerParty { get; }
        public Hero Ira { get; }
        public Hero Borrus { get; }
        public Hero Tesa { get; }
        public Hero Ally { get; }
        public MobileParty AllyParty { get; }
        public Hero Enemy { get; }
        public MobileParty EnemyParty { get; }
        public MobileParty BanditParty { get; }
        public Hero Owner { get; }
        public Town Town { get; }
        public Settlement Village { get; }

        /// <summary>
        /// Every hero of the campaign, the notables included.
        /// </summary>
        public IEnumerable<Hero> Heroes => new[] { Player, Ira, Borrus, Tesa, Ally, Enemy, Owner }
            .Concat(Campaign.Settlements.SelectMany(settlement => settlement.Notables));

        /// <summary>
        /// Starts the session, as the game does once a saved game is loaded.
        /// </summary>
        public void LaunchSession()
        {
            // Each call builds a new CampaignGameStarter over this Campaign, so a listener that
            // adds dialogue writes into Campaign.ConversationLines.
            CampaignEvents.OnSessionLaunchedEvent.Invoke(new CampaignGameStarter(Campaign));
        }

        /// <summary>
        /// The player and the allies beat Lord Garret: 25 to 100 casualties, the player's party
        /// earning 0.8 of the result.
        /// </summary>
        public MapEvent GarretsDefeat(MapEvent.BattleTypes type, params PartyBase[] allies)
        {
            // The player's party goes first, so GetLeaderParty(Attacker) returns it and PlayerSide
            // comes out as Attacker. Any allies follow in the order they were given.
            MapEventSide attackers = new MapEventSide(new[] { PlayerParty.Party }.Concat(allies).ToArray()) { Casualties = 25, PlayerPartyContributionRate = 0.8f };
            MapEventSide defenders = new MapEventSide(EnemyParty.Party) { Casualties = 100 };
            // Setting the defeated side to Defender makes Winner return the attackers.
            return new MapEvent(type, new Vec2(0, 20), attackers, defenders) { DefeatedSide = BattleSideEnum.Defender };
        }

        /// <summary>
        /// The player beats the looters near Millbrook, far from Harbourton.
        /// </summary>
        public MapEvent LootersDefeat(int casualties)
        {
            // A contribution rate of 1 gives the player's party the whole result.
            MapEventSide attackers = new MapEventSide(PlayerParty.Party) { Casualties = 3, PlayerPartyContributionRate = 1f };
            MapEventSide defenders = new MapEventSide(BanditParty.Party) { Casualties = casualties };
            return new MapEvent(MapEvent.BattleTypes.FieldBattle, new Vec2(50, 10), attackers, defenders) { DefeatedSide = BattleSideEnum.Defender };
        }

        private Hero Companion(string name, int level, TraitObject persona, int honor, int valor)
        {
            Hero companion = new Hero(name) { Level = level };
            companion.CharacterObject.Persona = persona;
            companion.GetHeroTraits().Honor = honor;
            companion.GetHeroTraits().Valor = valor;
            // AddToCounts sets the companion's PartyBelongedTo to PlayerParty, so
            // Player.CompanionsInParty yields it. It also keeps the roster's order Player, Ira,
            // Borrus, Tesa.
            PlayerParty.MemberRoster.AddToCounts(companion.CharacterObject, 1);
            return companion;
        }

        /// <summary>
        /// Notables are bare heroes with level, gold and traits at zero, and they belong to no
        /// party.
        /// </summary>
        private Settlement Place(string name, Vec2 position, params string[] notables)
        {
            Settlement settlement = new Settlement(name, position);
            foreach (string notable in notables)
            {
                settlement.Notables.Add(new Hero(notable));
            }
            // Without this step the settlement would be missing from Settlement.All and from
            // World.Heroes.
            Campaign.Settlements.Add(settlement);
            return settlement;
        }
    }
}

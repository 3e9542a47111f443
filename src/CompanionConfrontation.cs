/*
 * Adds a scripted dialogue in which a party companion says they want to leave, and lets the player
 * answer with a bribe, a promise or a dismissal. A Harmony postfix on the grievance behaviour's
 * hourly tick scans the main hero's party companions. It opens a map conversation with the first
 * whose relation has fallen far enough. The opening line's condition only passes while that call
 * has raised the shared complaintOngoing flag. That condition also picks persona wording at
 * random, stores the companion's persona, both heroes' traits and the form of address in static
 * fields, and publishes the text variables later lines show. The suggestion conditions read those
 * fields to choose between asking for gold, leaving outright or asking for a promise, and the
 * consequences then pay, encourage or remove the companion.
 */
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;

namespace RelationshipControl
{
    /// <summary>
    /// Holds the dialogue registration, the conditions and consequences it points to, and the
    /// static state they pass to one another during a single confrontation.
    /// </summary>
    public static class CompanionConfrontation
    {
        /// <summary>
        /// Registers the whole dialogue tree on the given starter, so it has to run before
        /// TriggerConfrontation can show anything. Each line links an input state to an output
        /// state. The flow runs from start to the invitation to speak, then the complaint, then one
        /// of three player answers, and one answer branches further into the suggestion lines.
        /// </summary>
        public static void AddressPlayer(CampaignGameStarter campaignGameStarter)
        {
            // Start of conversation.
            campaignGameStarter.AddDialogLine("hlc_companion_start_confrontation",
                "start",
                "hlc_complaint_received",
                "{=PVyZ9vNB}{HLC_TITLE}",
                new ConversationSentence.OnConditionDelegate(StartConfrontation),
                null);

            // No condition, so once the opening line has shown this is the player's only reply.
            campaignGameStarter.AddPlayerLine("hlc_complaint_requested",
                "hlc_complaint_received",
                "hlc_complaint_noticed",
                "{=m72wpzG2}Go on, I'm listening",
                null,
                null);

            // The companion states the complaint text chosen by StartConfrontation, then the
            // player gets the three answers below.
            campaignGameStarter.AddDialogLine("hlc_companion_confrontation",
                "hlc_complaint_noticed",
                "hlc_complaint_confrontation",
                "{=PVyZ9vNB}{HLC_COMPLAINT}",
                null,
                null);

            // Asking what could change their mind is the only answer here that can keep the
            // companion; it leads into the suggestion lines, whose conditions pick the outcome.
            campaignGameStarter.AddPlayerLine("hlc_complaint_clarify_confrontation",
                "hlc_complaint_confrontation",
                "hlc_complain_information",
                "{=m72wpzG2}Is there anything i can do to make you change your mind?",
                null,
                null);

            // This answer and the next both remove the companion at once; they differ only in that
            // this one lets the companion speak the HLC_ENDING farewell before the window closes.
            campaignGameStarter.AddPlayerLine("hlc_complaint_clarify_confrontation",
                "hlc_complaint_confrontation",
                "hlc_complaint_end",
                "{=m72wpzG2}So be it, it is your choice",
                null,
                RemoveCompanion);

            campaignGameStarter.AddPlayerLine("hlc_complaint_clarify_confrontation",
                "hlc_complaint_confrontation",
                "close_window",
                "{=m72wpzG2}Off with you then!",
                null,
                RemoveCompanion);

            // Shown after "So be it"; the removal has already run as that answer's consequence.
            campaignGameStarter.AddDialogLine("hlc_companion_end_confrontation",
                "hlc_complaint_end",
                "close_window",
                "{=PVyZ9vNB}{HLC_ENDING}",
                null,
                null);

            // Suggestions during confrontation.
            campaignGameStarter.AddDialogLine("hlc_companion_suggestion_devious",
                "hlc_complain_information",
                "hlc_complain_information_devious",
                "{=PVyZ9vNB}{HLC_SUGGESTION}",
                new ConversationSentence.OnConditionDelegate(DeviousSuggestion),
                null);
            
            // Offered only when the main hero's gold covers suggestionGold, which
            // DeviousSuggestion computed just before; accepting pays that sum through
            // PayCompanion.
            campaignGameStarter.AddPlayerLine("hlc_companion_suggestion_devious_accept",
                "hlc_complain_information_devious",
                "hlc_complain_information_devious_accept",
                "{=m72wpzG2}Very well then",
                new ConversationSentence.OnConditionDelegate(DeviousSuggestionAcceptance),
                new ConversationSentence.OnConsequenceDelegate(PayCompanion));
            
            // The complement of the acceptance line, so for a given purse exactly one of the two
            // is offered; declining for lack of funds still removes the companion.
            campaignGameStarter.AddPlayerLine("hlc_companion_suggestion_devious_insufficient",
                "hlc_complain_information_devious",
                "hlc_complain_information_devious_end",
                "{=m72wpzG2}I'm afraid i cannot afford such a purse",
                new ConversationSentence.OnConditionDelegate(DeviousSuggestionInsufficient),
                RemoveCompanion);
            
            // Has no condition, so the player can refuse even when able to pay; refusing removes
            // the companion.
            campaignGameStarter.AddPlayerLine("hlc_companion_suggestion_devious_reject",
                "hlc_complain_information_devious",
                "hlc_complain_information_devious_end",
                "{=m72wpzG2}I think not",
                null,
                RemoveCompanion);
            
            // Closing line shared by both devious refusals, showing the HLC_PITY text.
            campaignGameStarter.AddDialogLine("hlc_companion_suggestion_devious_insufficient_result",
                "hlc_complain_information_devious_end",
                "close_window",
                "{=PVyZ9vNB}{HLC_PITY}",
                null,
                null);
            
            // Shown after payment; the companion stays and speaks the HLC_OBEDIENT text.
            campaignGameStarter.AddDialogLine("hlc_companion_suggestion_devious_accept_result",
                "hlc_complain_information_devious_accept",
                "close_window",
                "{=PVyZ9vNB}{HLC_OBEDIENT}",
                null,
                null);
            
            // For an honorable companion serving a dishonorable player there is no bargaining: the
            // line closes the window and its consequence removes the companion.
            campaignGameStarter.AddDialogLine("hlc_companion_suggestion_honor_to_dishonor",
                "hlc_complain_information",
                "close_window",
                "{=PVyZ9vNB}{HLC_SUGGESTION}",
                new ConversationSentence.OnConditionDelegate(HonorToDishonorSuggestion),
                RemoveCompanion);
            
            // For an honorable companion and a player whose Honor is zero or more, the companion
            // asks for a promise instead of leaving.
            campaignGameStarter.AddDialogLine("hlc_companion_suggestion_honor_to_honor",
                "hlc_complain_information",
                "hlc_complain_information_honor",
                "{=PVyZ9vNB}{HLC_SUGGESTION}",
                new ConversationSentence.OnConditionDelegate(HonorToHonorSuggestion),
                null);
            
            // Promising to improve runs EncourageCompanion and keeps the companion.
            campaignGameStarter.AddPlayerLine("hlc_companion_suggestion_honor_to_honor_suggestion",
                "hlc_complain_information_honor",
                "hlc_complain_information_honor_end",
                "{=m72wpzG2}I swear to you that i shall do better",
                null,
                new ConversationSentence.OnConsequenceDelegate(EncourageCompanion));
            
            // Rejecting the plea removes the companion, and the HLC_PITY line then closes the
            // talk.
            campaignGameStarter.AddPlayerLine("hlc_companion_suggestion_honor_to_honor_suggestion",
                "hlc_complain_information_honor",
                "hlc_complain_information_honor_reject",
                "{=m72wpzG2}Your words are meaningless",
                null,
                RemoveCompanion);
            
            campaignGameStarter.AddDialogLine("hlc_companion_suggestion_honor_to_honor_end",
                "hlc_complain_information_honor_end",
                "close_window",
                "{=PVyZ9vNB}{HLC_OBEDIENT}",
                null,
                null);
            
            campaignGameStarter.AddDialogLine("hlc_companion_suggestion_honor_to_honor_reject",
                "hlc_complain_information_honor_reject",
                "close_window",
                "{=PVyZ9vNB}{HLC_PITY}",
                null,
                null);
        }

        /// <summary>
        /// Opens a map conversation between the main hero and the given hero with complaintOngoing
        /// raised, so the opening line's condition can pass. The flag is lowered as soon as
        /// OpenConversation returns, so that line can only be chosen while that call is still
        /// running.
        /// </summary>
        public static void TriggerConfrontation(Hero hero)
        {
            complaintOngoing = true;
            CampaignMapConversation.OpenConversation(new ConversationCharacterData(Hero.MainHero.CharacterObject, null),
                new ConversationCharacterData(hero.CharacterObject, null));
            // Lowering the flag here keeps conversations opened any other way from starting with
            // the complaint.
            complaintOngoing = false;
        }

        /// <summary>
        /// Condition on the opening line. It picks one of three wordings for the companion's
        /// persona and stores the persona, both heroes' traits and the form of address in the
        /// static fields that later conditions read. It then writes five text variables. It returns
        /// complaintOngoing, so the line appears only in a conversation started by
        /// TriggerConfrontation, though the fields and variables are refreshed on every evaluation.
        /// </summary>
        private static bool StartConfrontation()
        {
            // Defaults used when there is no one-to-one partner; each persona case below
            // overwrites all five unless noted.
            string titleMessage = "We need to talk.";
            string complaintMessage = "I can no longer follow you.";
            string endingMessage = "Farewell then.";
            string pityMessage = "Shame.";
            string obedientMessage = "I am your humble servant.";
            // Set before the null check, so heroTitle is always filled in for the suggestion
            // conditions; a female main hero gives "lady", making endings such as "Farewell my
            // lady.".
            heroTitle = Hero.MainHero.IsFemale ? "lady" : "lord";

            // With no one-to-one partner the trait and persona fields keep whatever an earlier
            // call left in them.
            if (Hero.OneToOneConversationHero != null)
            {
                // These snapshots are what DeviousSuggestion, HonorToDishonorSuggestion and
                // HonorToHonorSuggestion read, so those conditions depend on this method having
                // run first in the same conversation.
                companionPersonality = Hero.OneToOneConversationHero.CharacterObject.GetPersona();
                companionTraits = Hero.OneToOneConversationHero.GetHeroTraits();
                playerTraits = Hero.MainHero.GetHeroTraits();
                // Kept in the shared field; each suggestion condition replaces it with a new
                // instance before its own draw.
                random = new Random();

                // Personas are compared by reference to the DefaultTraits instances; any other
                // persona, including null, falls through to the last branch.
                if (companionPersonality == DefaultTraits.PersonaEarnest)
                {
                    // Next(1, 4) excludes its upper bound, so it yields 1, 2 or 3 and every draw
                    // lands on one of the three cases.
                    switch (random.Next(1, 4))
                    {
                        case 1:
                            titleMessage = "My " + heroTitle + ", there is something we must urgently discuss.";
                            complaintMessage = "I fear i can no longer follow you into battle.";
                            endingMessage = "Farewell my " + heroTitle + ".";
                            pityMessage = "A true shame that is.";
                            obedientMessage = "I shall continue to be of service then.";
                            break;
                        case 2:
                            titleMessage = (Hero.MainHero.IsFemale ? "Lady" : "Sir") + ", there i must discuss with you.";
                            complaintMessage = "I cannot continue serving with you my " + heroTitle + ".";
                            endingMessage = "Godspeed.";
                            pityMessage = "Pity.";
                            obedientMessage = "I will continue to serve you then my " + heroTitle + ".";
                            break;
                        case 3:
                            titleMessage = "Commander, there is something we must address.";
                            complaintMessage = "I cannot fight under your banner any longer.";
                            endingMessage = "Good travels to you.";
                            pityMessage = "Very well then.";
                            obedientMessage = "Then i am with you.";
                            break;
                    }
                }
                else if (companionPersonality == DefaultTraits.PersonaIronic)
                {
                    switch (random.Next(1, 4))
                    {
                        case 1:
                            titleMessage = "May i have your attention for a moment.";
                            complaintMessage = "All men must die, it is true. But i've decided i do not wish to die for you.";
                            endingMessage = "Perhaps we'll meet again, though preferrably not.";
                            pityMessage = "How pitiful.";
                            obedientMessage = "Right then, off we go to find more battles.";
                            break;
                        case 2:
                            titleMessage = "Greetings, would you be so kind as to give this humble serf your attention for a moment?";
                            complaintMessage = "Ever heard the saying a little birdie told me? Well the vultures over me told me i need a new occupation.";
                            endingMessage = "Fair weather to you! Oh wait we're on land, nevermind.";
                            pityMessage = "Well, that was a waste of my time.";
                            obedientMessage = "So, who shall we battle next?";
                            break;
                        // This variant sets no endingMessage, so the default farewell is used.
                        case 3:
                            titleMessage = "There is something i believe you and i need to discuss.";
                            complaintMessage = "I hope your other companions fair better with you my " + heroTitle + ".";
                            pityMessage = "Words were spoken and words were wasted.";
                            obedientMessage = "It seems we are destined to remain with one another.";
                            break;
                    }
                }
                else if (companionPersonality == DefaultTraits.PersonaCurt)
                {
                    switch (random.Next(1, 4))
                    {
                        case 1:
                            titleMessage = (Hero.MainHero.IsFemale ? "My lady" : "My lord") + ", i humbly request your attention for a moment.";
                            complaintMessage = "While it has been a priviledge to serve with you, i must declare that the time has come for us to part way.";
                            endingMessage = "Then i shall take my leave, good day my " + heroTitle + ".";
                            pityMessage = "Then there is nothing further to discuss.";
                            obedientMessage = "A wise choice my " + heroTitle + ".";
                            break;
                        case 2:
                            titleMessage = (Hero.MainHero.IsFemale ? "My lady" : "My lord") + ", there is a matter i wish to address with you.";
                            complaintMessage = "It has been a privilege serving you, but the time has come for me to seek my own stars.";
                            endingMessage = "May the soil be ever gentle on your travels.";
                            pityMessage = "Well, that will be it then.";
                            obedientMessage = "Then i shall continue to stand at your side.";
                            break;
                        case 3:
                            titleMessage = (Hero.MainHero.IsFemale ? "Lady" : "Sir") + ", i fear i must draw your attention to a pressing matter.";
                            complaintMessage = "It has been an honor to fight for you, but i no longer wish to be part of your ambitions.";
                            endingMessage = "Until we meet again my " + heroTitle + ".";
                            pityMessage = "Alright, a pleasent day to you then.";
                            obedientMessage = "Our jounrey continues together then. I am glad.";
                            break;
                    }
                }
                else
                {
                    switch (random.Next(1, 4))
                    {
                        case 1:
                            titleMessage = (Hero.MainHero.IsFemale ? "My lady" : "My lord") + ", there is a matter i wish to discuss if you have a moment.";
                            complaintMessage = "I thank you for allowing me to be part of your forces my " + heroTitle + ", but i fear i must find my own path now.";
                            endingMessage = "My " + heroTitle + ".";
                            pityMessage = "Right...";
                            obedientMessage = "By your orders then my " + heroTitle + ".";
                            break;
                        case 2:
                            titleMessage = "May i have a word my " + heroTitle + "?";
                            complaintMessage = "Forgive me my " + heroTitle + ", but i can no longer serve you.";
                            endingMessage = "It's been a privilege, farewell.";
                            pityMessage = "Well, that's that then.";
                            obedientMessage = "Then i will await your next commands.";
                            break;
                        case 3:
                            titleMessage = "Sirrah, i must speak to you!";
                            complaintMessage = (Hero.MainHero.IsFemale ? "Madame" : "Sir") + ", i wish to be released of you service.";
                            endingMessage = "Fair travels to you my " + heroTitle + ".";
                            pityMessage = "In that case, i am off!";
                            obedientMessage = "My service continues then.";
                            break;
                    }
                }
            }

            // All five variables are written on every call, so later lines show the values from
            // the latest evaluation of this condition.
            MBTextManager.SetTextVariable("HLC_TITLE", "{=wScKLt7F}" + titleMessage);
            MBTextManager.SetTextVariable("HLC_COMPLAINT", "{=wScKLt7F}" + complaintMessage);
            MBTextManager.SetTextVariable("HLC_ENDING", "{=wScKLt7F}" + endingMessage);
            MBTextManager.SetTextVariable("HLC_PITY", "{=wScKLt7F}" + pityMessage);
            MBTextManager.SetTextVariable("HLC_OBEDIENT", "{=wScKLt7F}" + obedientMessage);
            // Returning the flag rather than true is what keeps the opening line out of
            // conversations not started by TriggerConfrontation.
            return complaintOngoing;
        }

        /// <summary>
        /// Condition for the bribe branch. It passes only when the companion's stored Honor is zero
        /// or less. It then builds a persona-worded request, appends a price and stores that price
        /// in suggestionGold. It writes HLC_SUGGESTION even when it returns false, and in that case
        /// the default text is written.
        /// </summary>
        private static bool DeviousSuggestion()
        {
            bool result = false;
            string message = "Perhaps a purse of gold might change my mind!";

            if (Hero.OneToOneConversationHero != null)
            {
                // Honor <= 0 here, against Honor > 0 in both honor conditions, keeps this branch
                // apart from the other two; together the three conditions cover every honor
                // combination.
                if(companionTraits.Honor <= 0)
                {
                    random = new Random();

                    if (companionPersonality == DefaultTraits.PersonaEarnest)
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "Frankly? A pouch of gold would make me feel a great deal more at ease.";
                                break;
                            case 2:
                                message = "Well, my pouch does feel a little light these days.";
                                break;
                            case 3:
                                message = "To be direct, a pouch of gold rarely fails to change a mind.";
                                break;
                        }
                    }
                    else if (companionPersonality == DefaultTraits.PersonaIronic)
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "The road can be harsh, perhaps i can be eased with a lining of denars?";
                                break;
                            case 2:
                                message = "Life these days i very expensive to say the least, now if you were to make life easier.";
                                break;
                            case 3:
                                message = "These roads we travel are rough, put i hear gold pouches tend to make the ground softer.";
                                break;
                        }
                    }
                    else if (companionPersonality == DefaultTraits.PersonaCurt)
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "Surely a great " + heroTitle + " such as yourself can recognize a servant with a reward.";
                                break;
                            case 2:
                                message = "Undoubtedly you are willing my " + heroTitle + " to ease the financial burdens of your servant.";
                                break;
                            case 3:
                                message = "My " + heroTitle + ", service to you is self rewarding. But, a pouch of gold never hurts.";
                                break;
                        }
                    }
                    else
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "I believe a monetary reward to compenaste me would be justified.";
                                break;
                            case 2:
                                message = "I have served you loyally, i believe i should be rewarded.";
                                break;
                            case 3:
                                message = "A reward for my efforts would not go unnoticed.";
                                break;
                        }
                    }

                    // The price starts at 1000 per companion level. Negative Honor multiplies it
                    // by one more than Honor's magnitude. Positive Generosity divides it by twice
                    // that value, truncating. Negative Generosity multiplies it by the truncated
                    // product of its magnitude and 1.2. Example: level 10, Honor -2, Generosity -2
                    // gives 10000, then 30000, then 30000 * (int)2.4 = 60000. Level 10, Honor 0,
                    // Generosity 2 gives 10000 / 4 = 2500.
                    suggestionGold = Hero.OneToOneConversationHero.Level * 1000;
                    if (companionTraits.Honor < 0) { suggestionGold *= (-1 * companionTraits.Honor) + 1; }
                    if (companionTraits.Generosity > 0) { suggestionGold /= companionTraits.Generosity * 2; }
                    else if (companionTraits.Generosity < 0) { suggestionGold *= (int)(-1 * companionTraits.Generosity * 1.2f); }
                    // The stated figure is the same number the purse checks and PayCompanion use
                    // afterwards.
                    message += " I reckon " + suggestionGold.ToString() + " denars is a fair price.";
                    result = true;
                }
            }

            MBTextManager.SetTextVariable("HLC_SUGGESTION", "{=wScKLt7F}" + message);
            return result;
        }

        /// <summary>
        /// True when the main hero can pay the full price set by DeviousSuggestion earlier in this
        /// conversation.
        /// </summary>
        private static bool DeviousSuggestionAcceptance()
        {
            return Hero.MainHero.Gold >= suggestionGold;
        }

        /// <summary>
        /// Exact complement of the acceptance check, so a purse exactly equal to the price counts
        /// as enough and this line is then hidden.
        /// </summary>
        private static bool DeviousSuggestionInsufficient()
        {
            return Hero.MainHero.Gold < suggestionGold;
        }

        /// <summary>
        /// Condition for the outright departure: an honorable companion (Honor above zero) with a
        /// player whose Honor is below zero. It picks a persona-worded reason and always writes
        /// HLC_SUGGESTION, with the default text when it does not pass.
        /// </summary>
        private static bool HonorToDishonorSuggestion()
        {
            bool result = false;
            string message = "I have not interesting in serving you dishonorable fool!";

            if (Hero.OneToOneConversationHero != null)
            {
                // Reads both snapshots taken by StartConfrontation; a player Honor of exactly zero
                // goes to HonorToHonorSuggestion instead.
                if (companionTraits.Honor > 0 && playerTraits.Honor < 0)
                {
                    random = new Random();

                    if (companionPersonality == DefaultTraits.PersonaEarnest)
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "You are a dishonorable scum, i will serve you no longer!";
                                break;
                            case 2:
                                message = "You have no honor, there is no place for me here.";
                                break;
                            case 3:
                                message = "I refuse to serve you any longer!";
                                break;
                        }
                    }
                    else if (companionPersonality == DefaultTraits.PersonaIronic)
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "Honor eludes you my friend, but i remains firm within me.";
                                break;
                            case 2:
                                message = "There is no honor in your service, hence i shall bid you farewell.";
                                break;
                            case 3:
                                message = "Continuing in fighting for you only serves to dishonor me.";
                                break;
                        }
                    }
                    else if (companionPersonality == DefaultTraits.PersonaCurt)
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "Pardon me my " + heroTitle + ", by i cannot continue to serve you.";
                                break;
                            case 2:
                                message = "While i'm certain you are very honorable my " + heroTitle + ", your honor seems to have been wavering as of late.";
                                break;
                            case 3:
                                message = "My " + heroTitle + ", forgive me, but there is no honor to be found here.";
                                break;
                        }
                    }
                    else
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "I value my honor and to be blunt, i fear it will be lost along your side.";
                                break;
                            case 2:
                                message = "I cannot serve one as dishonorable as yourself.";
                                break;
                            case 3:
                                message = "My honor demands i take my service elsewhere.";
                                break;
                        }
                    }
                    result = true;
                }
            }

            MBTextManager.SetTextVariable("HLC_SUGGESTION", "{=wScKLt7F}" + message);
            return result;
        }

        /// <summary>
        /// Condition for the plea: an honorable companion and a player whose Honor is zero or
        /// above. The chosen wording becomes HLC_SUGGESTION, and the player then chooses between
        /// promising and refusing.
        /// </summary>
        private static bool HonorToHonorSuggestion()
        {
            bool result = false;
            string message = "I shall continue to serve, but i beg of you to improve your ways.";

            if (Hero.OneToOneConversationHero != null)
            {
                // playerTraits.Honor >= 0 is the exact complement of the < 0 test in
                // HonorToDishonorSuggestion, so for an honorable companion exactly one of the two
                // passes.
                if (companionTraits.Honor > 0 && playerTraits.Honor >= 0)
                {
                    random = new Random();

                    if (companionPersonality == DefaultTraits.PersonaEarnest)
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "You have lost your way my " + heroTitle + ", i urge you to find your honor and glory once more. Mistakes can be forgiven, but only if one seeks redemption.";
                                break;
                            case 2:
                                message = "Forgive me for saying this, by your honor is weak my " + heroTitle + ". You have shown yourself to be a weak " + (Hero.MainHero.IsFemale ? "woman" : "man") + " and a weak leader.";
                                break;
                            case 3:
                                message = "You have failed as a commander in my eyes. Swear to me that you will cease to lead us to damnation and that we shall press on to victory.";
                                break;
                        }
                    }
                    else if (companionPersonality == DefaultTraits.PersonaIronic)
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "You honor has become as the wind my " + heroTitle + ", feable and fleeting. You must strive to do better!";
                                break;
                            case 2:
                                message = "I will be direct my " + heroTitle + ", your leadership is leading us astray. You must lead us with pride and honor once more and we shall all be damned.";
                                break;
                            case 3:
                                message = "I refuse to continue i your service, unless you swear to me now that you will find a way to lead us to properly.";
                                break;
                        }
                    }
                    else if (companionPersonality == DefaultTraits.PersonaCurt)
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "Pardon me my " + heroTitle + ", but i cannot abide by your command. In my eyes many of your choices are mistaken, and i can ignore it no longer.";
                                break;
                            case 2:
                                message = "My " + heroTitle + ", i cannot remain siltent. I see the flaws in your command and unless you find guidance, we shall all fall with you.";
                                break;
                            case 3:
                                message = "My " + heroTitle + ", forgive me, but unless you can improve your command i see no reason to risk my life for you.";
                                break;
                        }
                    }
                    else
                    {
                        switch (random.Next(1, 4))
                        {
                            case 1:
                                message = "I have risked my life in your serive, and all i ask is that you lead us with integrity my " + heroTitle + ".";
                                break;
                            case 2:
                                message = "My honor demands that i depart from here, yet my loyalty begs me to continue in your service. My " + heroTitle + ", i ask you to find a way to restore your honor that i may continue to be your humble servant.";
                                break;
                            case 3:
                                message = "Serving you has become exhausting. I shall not continue in this madness unless you swear to me now to improve yourself, and lead us once more to honor andf glory.";
                                break;
                        }
                    }
                    result = true;
                }
            }

            MBTextManager.SetTextVariable("HLC_SUGGESTION", "{=wScKLt7F}" + message);
            return result;
        }

        /// <summary>
        /// Consequence of accepting the bribe. It sets the relation between the main hero and the
        /// companion to 0 outright, whatever it was, then moves suggestionGold from the main hero
        /// to the companion with the final flag false.
        /// </summary>
        private static void PayCompanion()
        {
            if (Hero.OneToOneConversationHero != null)
            {
                // Resetting to 0 lifts the companion above both thresholds checked in
                // GrievanceTickOverride, so the next tick does not start the same confrontation
                // again.
                CharacterRelationManager.SetHeroRelation(Hero.MainHero, Hero.OneToOneConversationHero, 0);
                GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, Hero.OneToOneConversationHero, suggestionGold, false);
                SubModule.FriendlyNotice("You relation with " + Hero.OneToOneConversationHero.Name.ToString() + " has improved.");
            }
        }

        /// <summary>
        /// Consequence of promising to improve: passes the main hero, the companion and 20 to
        /// SubModule.ChangeRelation, then shows a notice naming the companion.
        /// </summary>
        private static void EncourageCompanion()
        {
            if (Hero.OneToOneConversationHero != null)
            {
                SubModule.ChangeRelation(Hero.MainHero, Hero.OneToOneConversationHero, 20);
                SubModule.FriendlyNotice("You relation with " + Hero.OneToOneConversationHero.Name.ToString() + " has improved slightly.");
            }
        }

        /// <summary>
        /// Shared consequence of every refusal. It takes the companion's character out of the
        /// member roster of the party they belong to, when it is listed there, then logs the
        /// departure through SubModule.LogMessage.
        /// </summary>
        private static void RemoveCompanion()
        {
            if (Hero.OneToOneConversationHero != null)
            {
                // Checking Contains first means RemoveTroop is called only for a character
                // actually in that roster.
                if(Hero.OneToOneConversationHero.PartyBelongedTo.MemberRoster.Contains(Hero.OneToOneConversationHero.CharacterObject))
                    Hero.OneToOneConversationHero.PartyBelongedTo.MemberRoster.RemoveTroop(Hero.OneToOneConversationHero.CharacterObject);
                SubModule.LogMessage(Hero.OneToOneConversationHero.Name.ToString() + " has left your company.");
            }
        }

        /// <summary>
        /// Gate read by StartConfrontation; true only for the duration of TriggerConfrontation's
        /// OpenConversation call.
        /// </summary>
        public static bool complaintOngoing = false;
        /// <summary>
        /// Persona of the current companion, captured by StartConfrontation and used to pick
        /// wording in each suggestion condition.
        /// </summary>
        public static TraitObject companionPersonality;
        /// <summary>
        /// Companion traits captured by StartConfrontation; Honor selects the suggestion branch,
        /// and Honor and Generosity set the bribe price.
        /// </summary>
        public static CharacterTraits companionTraits;
        /// <summary>
        /// Main hero traits captured by StartConfrontation; only Honor is read, to separate the two
        /// honor branches.
        /// </summary>
        public static CharacterTraits playerTraits;
        /// <summary>
        /// Replaced with a new instance by each method that draws a wording.
        /// </summary>
        public static Random random;
        /// <summary>
        /// "lady" or "lord" according to the main hero's gender, set by StartConfrontation and
        /// concatenated into many lines.
        /// </summary>
        public static string heroTitle;
        /// <summary>
        /// Bribe price written by DeviousSuggestion and read by both purse checks and PayCompanion;
        /// it keeps its value between conversations until the next bribe is computed.
        /// </summary>
        public static int suggestionGold;
    }
    
    /// <summary>
    /// Harmony postfix on CompanionGrievanceBehavior.OnHourlyTick, so this check runs after each
    /// call to that method.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(CompanionGrievanceBehavior), "OnHourlyTick")]
    internal class GrievanceTickOverride
    {
        /// <summary>
        /// Walks the main hero's party companions in order and confronts at most one per call: the
        /// first whose relation meets a threshold.
        /// </summary>
        public static void Postfix()
        {
            bool initiateConfrontation = false;
            int count = 0;

            // Count() is evaluated again on each pass; the loop ends at the first confrontation or
            // after the last companion.
            while (!initiateConfrontation && count < Hero.MainHero.CompanionsInParty.Count())
            {
                Hero companion = Hero.MainHero.CompanionsInParty.ElementAt(count);
                int heroRelation = CharacterRelationManager.GetHeroRelation(Hero.MainHero, companion);

                // A relation of -100 or less triggers regardless of Honor; from -99 to -60 it
                // triggers only for a companion with negative Honor. Example: relation -70 with
                // Honor -1 triggers, -70 with Honor 0 does not, and -100 with Honor 2 does.
                if (heroRelation <= -100 || (heroRelation <= -60 && companion.GetHeroTraits().Honor < 0))
                {
                    // Goes through the flag-gated path so that the complaint line is the one the
                    // conversation opens with.
                    CompanionConfrontation.TriggerConfrontation(companion);
                    // Ends the scan so one call never opens two conversations.
                    initiateConfrontation = true;
                }
                count++;
            }
        }
    }
}

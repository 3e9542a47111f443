// Stands in for the game's conversation in TaleWorlds.CampaignSystem: only the members that the mod
// and the host call, running a conversation in its plainest form on the console.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>
    /// Handed to the listeners of the session launch, to add the campaign's conversation lines.
    /// </summary>
    public class CampaignGameStarter
    {
        private readonly Campaign campaign;

        public CampaignGameStarter(Campaign campaign)
        {
            this.campaign = campaign;
        }

        public void AddDialogLine(string id, string inputToken, string outputToken, string text,
            ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate)
        {
            campaign.ConversationLines.Add(new ConversationSentence(id, inputToken, outputToken, text, false, conditionDelegate, consequenceDelegate));
        }

        public void AddPlayerLine(string id, string inputToken, string outputToken, string text,
            ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate)
        {
            campaign.ConversationLines.Add(new ConversationSentence(id, inputToken, outputToken, text, true, conditionDelegate, consequenceDelegate));
        }
    }

    /// <summary>
    /// One line of a conversation, said from its input token and leading to its output token.
    /// </summary>
    public class ConversationSentence
    {
        public delegate bool OnConditionDelegate();
        public delegate void OnConsequenceDelegate();

        internal ConversationSentence(string id, string inputToken, string outputToken, string text, bool isPlayer,
            OnConditionDelegate condition, OnConsequenceDelegate consequence)
        {
            Id = id;
            InputToken = inputToken;
            OutputToken = outputToken;
            Text = text;
            IsPlayer = isPlayer;
            Condition = condition;
            Consequence = consequence;
        }

        public string Id { get; }
        public string InputToken { get; }
        public string OutputToken { get; }
        public string Text { get; }
        public bool IsPlayer { get; }
        public OnConditionDelegate Condition { get; }
        public OnConsequenceDelegate Consequence { get; }

        internal bool Holds(string token, bool isPlayer)
        {
            return InputToken == token && IsPlayer == isPlayer && (Condition == null || Condition());
        }
    }

    public class ConversationCharacterData
    {
        public ConversationCharacterData(CharacterObject character, PartyBase party = null)
        {
            Character = character;
            Party = party;
        }

        public CharacterObject Character { get; }
        public PartyBase Party { get; }
    }

    public static class CampaignMapConversation
    {
        /// <summary>
        /// Runs the conversation from "start" to "close_window", or to where no line fits: the
        /// first fitting NPC line is said, else the fitting player lines are listed and the
        /// choice is read from standard input.
        /// </summary>
        public static void OpenConversation(ConversationCharacterData playerCharacterData, ConversationCharacterData conversationPartnerData)
        {
            Hero.OneToOneConversationHero = conversationPartnerData.Character.HeroObject;
            List<ConversationSentence> lines = Campaign.Current.ConversationLines;
            string token = "start";
            while (token != "close_window")
            {
                ConversationSentence line = lines.FirstOrDefault(sentence => sentence.Holds(token, false));
                Hero speaker = Hero.OneToOneConversationHero;
                if (line == null)
                {
                    List<ConversationSentence> choices = lines.Where(sentence => sentence.Holds(token, true)).ToList();
                    line = Choose(choices);
                    speaker = playerCharacterData.Character.HeroObject;
                    if (line == null)
                    {
                        break;
                    }
                }
                Console.WriteLine(speaker.Name + ": " + MBTextManager.Render(line.Text));
                line.Consequence?.Invoke();
                token = line.OutputToken;
            }
            Hero.OneToOneConversationHero = null;
        }

        private static ConversationSentence Choose(List<ConversationSentence> choices)
        {
            if (choices.Count == 0)
            {
                return null;
            }
            for (int i = 0; i < choices.Count; i++)
            {
                Console.WriteLine("  " + (i + 1) + ". " + MBTextManager.Render(choices[i].Text));
            }
            string answer;
            while ((answer = Console.ReadLine()) != null)
            {
                if (int.TryParse(answer, out int choice) && choice >= 1 && choice <= choices.Count)
                {
                    return choices[choice - 1];
                }
            }
            return null;
        }
    }
}

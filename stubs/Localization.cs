// Stands in for the game's TaleWorlds.Localization: only the members that the mod and the host call.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TaleWorlds.Localization
{
    public static class MBTextManager
    {
        private static readonly Dictionary<string, string> variables = new Dictionary<string, string>();

        public static void SetTextVariable(string variableName, string text)
        {
            variables[variableName] = text;
        }

        /// <summary>
        /// The text as shown: localisation ids dropped and each {NAME} replaced by its variable.
        /// </summary>
        internal static string Render(string text)
        {
            text = Regex.Replace(text, @"\{=[^}]*\}", "");
            return Regex.Replace(text, @"\{([A-Z_]+)\}",
                match => variables.TryGetValue(match.Groups[1].Value, out string value) ? Render(value) : "");
        }
    }
}

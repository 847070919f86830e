using System.Net;
using System.Security;
using System.Text.RegularExpressions;

namespace Symenex.IncompleteItems.UI.Helpers
{
    public static class MarkerHelper
    {
        /// <summary>
        /// A marker is WordML run XML or plain text. The result is one run that holds the marker's
        /// first character three times, with the marker's run properties.
        /// </summary>
        public static string GetMarkerWithThreeCharactersAsRuns(string marker)
        {
            var runProperties = Regex.Match(marker, "<w:rPr>.*?</w:rPr>", RegexOptions.Singleline).Value;
            var runText = Regex.Match(marker, "<w:t(?:\\s[^>]*)?>([^<]+)</w:t>");
            var character = marker.Substring(0, 1);
            if (runText.Success)
            {
                character = WebUtility.HtmlDecode(runText.Groups[1].Value).Substring(0, 1);
            }
            else if (marker.Contains("<w:tab/>"))
            {
                character = "\t";
            }
            return string.Format("<w:r>{0}<w:t xml:space=\"preserve\">{1}</w:t></w:r>", runProperties, SecurityElement.Escape(character + character + character));
        }
    }
}

/*
 * Helpers for the tests: StoreUserData fills a TermDefinitionStorage with the settings-assistant
 * flags, the incomplete-item rows and two Help rows, then saves it. Locate calls StoreUserData
 * first, then builds a CheckerHost from storage loaded back from disk, so the host sees only what
 * was just saved; it then runs the host. Document, Paragraph and Text build WordprocessingML 2006
 * XML from strings, and Marker and StartAndEnd build the items to look for. Found flattens a
 * filled DataResult into strings that can be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;
using Symenex.IncompleteItems.Example;
using Symenex.IQ.Build;
using Symenex.IQ.Build.IncompleteItems.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Symenex.IncompleteItems.Tests
{
    /// <summary>
    /// Keeps the user data in a folder of the test run's own, and builds documents and hosts.
    /// </summary>
    internal static class Host
    {
        static Host()
        {
            // The static constructor runs before any Host member is used, and the new Guid gives
            // each test run its own folder name.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "incomplete-items-tests-" + Guid.NewGuid()));
        }

        public static void StoreUserData(bool assistantEnabled, bool assistantDone, params IncompleteItem[] items)
        {
            var storage = new TermDefinitionStorage();
            storage.SetProperty("SettingsAssistantEnabled", assistantEnabled.ToString());
            storage.SetProperty("SettingsAssistantIncompleteItemsDone", assistantDone.ToString());
            foreach (var item in items)
            {
                // Values are added by position, so their order must follow the IncompleteItems
                // columns: Marker, StartingPattern, EndingPattern, Repeatable, IsBullet,
                // MatchFormat.
                storage.Tables["IncompleteItems"].Rows.Add(item.Marker, item.StartingPattern, item.EndingPattern, item.Repeatable, item.IsBullet, item.MatchFormat);
            }
            storage.Tables["Help"].Rows.Add("IncompleteItems", false);
            storage.Tables["Help"].Rows.Add("MarkIncompleteMenu", false);
            storage.Save();
        }

        public static CheckerHost Locate(XmlDocument document, params IncompleteItem[] items)
        {
            // The assistant is always stored as enabled and not yet done here.
            StoreUserData(true, false, items);
            var host = new CheckerHost(document, TermDefinitionStorage.LoadFromDisk());
            host.Run();
            return host;
        }

        public static CheckerHost Locate(string body, params IncompleteItem[] items)
        {
            return Locate(Document(body), items);
        }

        public static XmlDocument Document(string body)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            // The body is pasted in as raw XML, so it must be well-formed or LoadXml throws an
            // XmlException.
            document.LoadXml("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + body + "</w:body></w:document>");
            return document;
        }

        /// <summary>
        /// Each result as "group text paragraph:start-end".
        /// </summary>
        public static List<string> Found(DataResult result)
        {
            // Only second-level groups are listed, so a parent group with no results adds nothing.
            // For example, a result under "[x]" in paragraph hash 3, selecting 5 to 10, gives "[x]
            // 3:5-10".
            return result.GroupsWordsIQ.SelectMany(group => group.GroupsWordsIQ.Select(item => string.Format("{0} {1}:{2}-{3}", group.Text,
                item.FirstWord.Sentence.Paragraph.Position.ParagraphPositionHash, item.StartingCharIndexToSelect, item.EndingCharIndexToSelect))).ToList();
        }

        public static string Paragraph(string runs, int level = -1, string style = null)
        {
            // The default level of -1 leaves out numbering, and level 0 gives ilvl 0. The numId is
            // always 1.
            var numbering = level < 0 ? string.Empty : string.Format("<w:numPr><w:ilvl w:val=\"{0}\"/><w:numId w:val=\"1\"/></w:numPr>", level);
            var styleXml = style == null ? string.Empty : string.Format("<w:pStyle w:val=\"{0}\"/>", style);
            return string.Format("<w:p><w:pPr>{0}{1}</w:pPr>{2}</w:p>", styleXml, numbering, runs);
        }

        public static string Text(string text, bool underlined = false)
        {
            // Each tab splits the text, so Text("a\tb") gives two w:t elements joined by w:tab.
            // Escape turns characters such as & and < into entities, and empty text still gives
            // one empty w:t.
            var runs = text.Split('\t').Select(part => string.Format("<w:t xml:space=\"preserve\">{0}</w:t>", SecurityElement.Escape(part)));
            return string.Format("<w:r>{0}{1}</w:r>", underlined ? "<w:rPr><w:u w:val=\"single\"/></w:rPr>" : string.Empty, string.Join("<w:tab/>", runs));
        }

        public static IncompleteItem Marker(string marker, bool repeatable = false)
        {
            // The patterns stay null and the booleans other than Repeatable stay false.
            return new IncompleteItem { Marker = marker, Repeatable = repeatable };
        }

        public static IncompleteItem StartAndEnd(string startingPattern, string endingPattern)
        {
            // Marker stays null and every boolean stays false.
            return new IncompleteItem { StartingPattern = startingPattern, EndingPattern = endingPattern };
        }
    }
}

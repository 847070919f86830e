/*
 * Runs the add-in's jobs from the command line, with Main choosing one job from the arguments.
 * Locate builds a CheckerHost from a WordprocessingML file and the stored user data, prints the
 * run's result, and can mark one printed item complete through the result's menu command and print
 * the result again. The assistant job resolves the settings assistants through a Unity container
 * and prints them; Insert types a stored item into text and reports its font. Each job rereads the
 * user data from disk, so it sees what an earlier job saved.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using Symenex.IQ.Build;
using Symenex.IQ.Build.IncompleteItems.Settings;
using Symenex.IQ.Build.SettingsAssistant;
using Symenex.WordStandIn;
using Unity;

namespace Symenex.IncompleteItems.Example
{
    /// <summary>
    /// Does the hosts' part, the IQ Build checker's and Word's, so the add-in's jobs run here.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Main appends the user data file's full path to this text, which is why it ends
        /// mid-sentence.
        /// </summary>
        private const string Usage = @"Usage:
  Example.exe locate <document.xml> [--complete N]   list the document's incomplete items; mark the N-th complete
  Example.exe assistant [--do-not-show-again]        run the settings assistant through Unity
  Example.exe insert ""<text with | at the cursor>"" N  insert the N-th stored incomplete item at the cursor
  Example.exe reset-help                             show every help text again
The user data is read from and saved to " ;

        public static int Main(string[] args)
        {
            var command = args.Length > 0 ? args[0] : string.Empty;
            // Locate accepts only two or four arguments, and with four the third must be
            // --complete; int.Parse throws on a count that is not a number.
            if (command == "locate" && (args.Length == 2 || (args.Length == 4 && args[2] == "--complete")))
            {
                // Without --complete the count is 0, and Locate then marks nothing; so do 0 and
                // negative counts.
                Locate(args[1], args.Length == 4 ? int.Parse(args[3]) : 0);
            }
            else if (command == "assistant" && (args.Length == 1 || (args.Length == 2 && args[1] == "--do-not-show-again")))
            {
                RunSettingsAssistant(args.Length == 2);
            }
            else if (command == "insert" && args.Length == 3)
            {
                // The item number counts from 1, as Insert subtracts one before indexing the
                // stored items.
                Insert(args[1], int.Parse(args[2]));
            }
            else if (command == "reset-help" && args.Length == 1)
            {
                new RibbonCallbacks().ResetHelpText();
                // The Help table is read again from disk, so the listing shows the stored flags
                // rather than an in-memory copy.
                foreach (DataRow help in TermDefinitionStorage.LoadFromDisk().Tables["Help"].Rows)
                {
                    Console.WriteLine("{0}: show help {1}", help["Name"], help["ShowHelp"]);
                }
            }
            else
            {
                // Any unknown command or wrong argument count prints the usage to standard error
                // and exits with 1.
                Console.Error.WriteLine(Usage + TermDefinitionStorage.USER_DATA_STORAGE_FILE.FullName);
                return 1;
            }
            return 0;
        }

        private static void Locate(string documentPath, int itemToComplete)
        {
            // PreserveWhitespace keeps whitespace-only text nodes, such as a w:t that holds just a
            // space, which loading would otherwise drop.
            var wordprocessingML = new XmlDocument { PreserveWhitespace = true };
            wordprocessingML.Load(documentPath);
            var host = new CheckerHost(wordprocessingML, TermDefinitionStorage.LoadFromDisk());
            PrintResult(host.Run());
            if (itemToComplete > 0)
            {
                // Items are counted across all groups in the same order PrintResult numbers them,
                // so N is the printed number; ElementAt throws past the last item.
                var item = host.Result.GroupsWordsIQ.SelectMany(group => group.GroupsWordsIQ).ElementAt(itemToComplete - 1);
                Console.WriteLine();
                // RunMenuCommand returns false without acting when the item does not show the
                // add-in's menu.
                Console.WriteLine("Marking item {0} complete: {1}", itemToComplete, host.RunMenuCommand("MARK_AS_COMPLETE", item));
                Console.WriteLine();
                PrintResult(host.Result);
            }
        }

        private static void PrintResult(DataResult dataResult)
        {
            Console.WriteLine(dataResult.Header);
            var number = 0;
            foreach (var group in dataResult.GroupsWordsIQ)
            {
                Console.WriteLine(group.Text);
                foreach (var item in group.GroupsWordsIQ)
                {
                    // The number keeps counting across groups instead of restarting in each group.
                    Console.WriteLine("  {0}. paragraph {1}, characters {2}-{3}: {4}", ++number, item.FirstWord.Sentence.Paragraph.Position.ParagraphPositionHash,
                                      item.StartingCharIndexToSelect, item.EndingCharIndexToSelect, item.Text);
                }
            }
        }

        private static void RunSettingsAssistant(bool doNotShowMeAgain)
        {
            var container = new UnityContainer();
            container.AddExtension(new IncompleteItemsRegistration());
            var dataObjectIQ = new DataObjectIQ(TermDefinitionStorage.LoadFromDisk());
            foreach (var settingsAssistant in container.ResolveAll<ISettingsAssistant>())
            {
                var isRun = settingsAssistant.IsRun(dataObjectIQ);
                Console.WriteLine("{0}: runs {1}", settingsAssistant.GetType().Name, isRun);
                if (isRun)
                {
                    // The cast expects every assistant that runs to return incomplete-item
                    // recommended settings; any other result throws InvalidCastException.
                    var recommendedSettings = (SettingsAssistant.IIncompleteItemsRecommendedSettings)settingsAssistant.Run(dataObjectIQ, null);
                    foreach (var item in recommendedSettings.Settings.IncompleteItems)
                    {
                        Console.WriteLine("  recommended: {0}", Describe(item));
                    }
                    recommendedSettings.Finish(doNotShowMeAgain);
                }
            }
            // A fresh load shows the flags as they are stored on disk after Finish, not as held in
            // memory.
            var stored = new DataObjectIQ(TermDefinitionStorage.LoadFromDisk());
            Console.WriteLine("Stored: SettingsAssistantEnabled {0}, SettingsAssistantIncompleteItemsDone {1}", stored.SettingsAssistantEnabled, stored.SettingsAssistantIncompleteItemsDone);
        }

        private static void Insert(string textWithCursor, int itemNumber)
        {
            var item = new SettingsFactory(new AdapterFactory(TermDefinitionStorage.LoadFromDisk())).CreateIncompleteItemsSettings().IncompleteItems[itemNumber - 1];
            WordDocument word;
            var result = InsertAtCursor(textWithCursor, item, out word);
            var cursor = textWithCursor.IndexOf('|');
            // Both strings hold one '|', so the length difference is the inserted length: "ab|cd"
            // (5) becoming "abXYZ|cd" (8) checks positions 2, 3 and 4.
            var inserted = Enumerable.Range(cursor, result.Length - textWithCursor.Length).Select(word.FontNameAt).Distinct();
            Console.WriteLine("Inserted {0}: {1}", Describe(item), result);
            Console.WriteLine("Font of the inserted text: {0}", string.Join(", ", inserted));
        }

        /// <summary>
        /// Word's part: inserts the item at the '|' in text set in Arial, and returns Word's text
        /// with '|' at the cursor.
        /// </summary>
        public static string InsertAtCursor(string textWithCursor, IncompleteItem item, out WordDocument word)
        {
            // The '|' is cut out and its index becomes both the selection start and end, an empty
            // selection; without a '|' IndexOf gives -1 and Remove throws.
            var cursor = textWithCursor.IndexOf('|');
            word = new WordDocument(textWithCursor.Remove(cursor, 1), "Arial", cursor, cursor);
            var ribbonCallbacks = new RibbonCallbacks();
            // The callbacks receive Word's application before MarkIncomplete, which acts on it.
            ribbonCallbacks.Word(word.Application);
            ribbonCallbacks.MarkIncomplete(item);
            // The '|' goes back at the selection start as it stands after the insertion.
            return word.DocumentText.Insert(word.Start, "|");
        }

        private static string Describe(IncompleteItem item)
        {
            // Items with a starting pattern show both patterns; other items show their marker,
            // noting when it is repeatable.
            return string.IsNullOrEmpty(item.StartingPattern) ? item.Marker + (item.Repeatable ? " (repeatable)" : string.Empty) : item.StartingPattern + " ... " + item.EndingPattern;
        }
    }
}

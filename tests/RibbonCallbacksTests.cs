using System.Data;
using System.Linq;
using Symenex.IQ.Build;
using Symenex.IQ.Build.IncompleteItems.Settings;
using Symenex.WordStandIn;
using Xunit;
using static Symenex.IncompleteItems.Tests.Host;

namespace Symenex.IncompleteItems.Tests
{
    public class RibbonCallbacksTests
    {
        /// <summary>
        /// Inserts the item at the '|' in text set in Arial, and returns Word's text with '|' at the
        /// cursor.
        /// </summary>
        private static string Insert(string textWithCursor, IncompleteItem item, out WordDocument word)
        {
            var cursor = textWithCursor.IndexOf('|');
            word = new WordDocument(textWithCursor.Remove(cursor, 1), "Arial", cursor, cursor);
            var ribbonCallbacks = new RibbonCallbacks();
            ribbonCallbacks.Word(word.Application);
            ribbonCallbacks.MarkIncomplete(item);
            return word.DocumentText.Insert(word.Start, "|");
        }

        private static string Insert(string textWithCursor, IncompleteItem item)
        {
            WordDocument word;
            return Insert(textWithCursor, item, out word);
        }

        [Fact]
        public void MarkerGoesInAtTheCursorWithSpacesAndTheFontThereAndTheCursorAfterIt()
        {
            WordDocument word;

            Assert.Equal("Name [TBD] |here.", Insert("Name|here.", Marker("[TBD]"), out word));
            Assert.All(Enumerable.Range(0, word.DocumentText.Length), position => Assert.Equal("Arial", word.FontNameAt(position)));
        }

        [Theory]
        [InlineData("x (|)", "x ([TBD]|)")]
        [InlineData("x\t|\ty", "x\t[TBD]|\ty")]
        [InlineData("x |!", "x [TBD]|!")]
        [InlineData("x|.", "x [TBD]|.")]
        [InlineData("x| y", "x [TBD]| y")]
        public void NoSpaceIsAddedBesideSpaceTabOrTheCheckedPunctuation(string text, string expected)
        {
            Assert.Equal(expected, Insert(text, Marker("[TBD]")));
        }

        [Fact]
        public void RepeatableMarkerGoesInAsThreeCharacters()
        {
            Assert.Equal("a ___ |b", Insert("a|b", Marker("<w:r><w:rPr><w:u w:val=\"single\"/></w:rPr><w:t>_</w:t></w:r>", true)));
        }

        [Fact]
        public void StartAndEndPatternsGoInWithThreeSpacesBetween()
        {
            Assert.Equal("a <<   >> |b", Insert("a|b", StartAndEnd("<<", ">>")));
        }

        [Fact]
        public void ResetHelpTextSetsEveryHelpFlag()
        {
            StoreUserData(true, false);

            new RibbonCallbacks().ResetHelpText();

            Assert.All(TermDefinitionStorage.LoadFromDisk().Tables["Help"].Rows.Cast<DataRow>(), help => Assert.True((bool)help["ShowHelp"]));
        }
    }
}

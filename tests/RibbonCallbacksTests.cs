/*
 * Checks what Program.InsertAtCursor writes for each item kind, with '|' in the text marking the
 * cursor before and after the insert. Also checks that ResetHelpText turns every stored help flag
 * on.
 */
using System.Data;
using System.Linq;
using Symenex.IncompleteItems.Example;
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
        /// Drops the WordDocument out value for tests that only compare text.
        /// </summary>
        private static string Insert(string textWithCursor, IncompleteItem item)
        {
            WordDocument word;
            return Program.InsertAtCursor(textWithCursor, item, out word);
        }

        [Fact]
        public void MarkerGoesInAtTheCursorWithSpacesAndTheFontThereAndTheCursorAfterIt()
        {
            WordDocument word;

            // Spaces go on both sides of the marker, and the cursor lands after the trailing
            // space.
            Assert.Equal("Name [TBD] |here.", Program.InsertAtCursor("Name|here.", Marker("[TBD]"), out word));
            Assert.All(Enumerable.Range(0, word.DocumentText.Length), position => Assert.Equal("Arial", word.FontNameAt(position)));
        }

        /// <summary>
        /// Each case shows a side where no space is added: after '(' or a space, beside a tab, or
        /// before ')', '!', '.' or a space. A letter such as 'x' still gets one.
        /// </summary>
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
            // The single underscore in the run is written out three times.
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

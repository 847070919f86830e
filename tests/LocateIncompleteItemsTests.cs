/*
 * Locates incomplete items in built documents and checks them through Found, whose strings give
 * display text, paragraph index and an inclusive character range. LocateInSample runs the checker
 * on the sample files, and other test classes reuse it. The remaining tests build paragraphs
 * inline with Locate and the item helpers.
 */
using System.Linq;
using System.Xml;
using Symenex.IncompleteItems.Example;
using Symenex.IQ.Build;
using Xunit;
using static Symenex.IncompleteItems.Tests.Host;

namespace Symenex.IncompleteItems.Tests
{
    public class LocateIncompleteItemsTests
    {
        public static CheckerHost LocateInSample()
        {
            // PreserveWhitespace keeps whitespace-only nodes that a plain load would drop.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load("SampleDocument.xml");
            var storage = new TermDefinitionStorage();
            storage.ReadXml("UserDataStorage.xml");
            var host = new CheckerHost(document, storage);
            host.Run();
            return host;
        }

        [Fact]
        public void ListsTheIncompleteItemsOfTheSampleDocument()
        {
            var result = LocateInSample().Result;

            Assert.Equal("Incomplete items", result.Header);
            Assert.Equal(new[] { "... (Repeatable) 6:25-30", "[TBD] 2:35-39", "___ (Repeatable) 3:24-29", "___ (Repeatable) 4:10-17",
                                 "___ (Repeatable) 8:10-11", "{{}} 2:49-63", "{{}} 3:57-66" }, Found(result));
            Assert.Equal("Parties. This agreement is made on [TBD] between {{Client na", result.GroupsWordsIQ[1].GroupsWordsIQ[0].Text);
        }

        [Fact]
        public void FixedMarkerIsFoundAndRepeatableMarkerNeedsTwoCharacters()
        {
            // In 'Fill [TBD] or _ or __ here', [TBD] spans 5-9 and the pair of underscores spans
            // 19-20, while the lone underscore at 14 is skipped.
            var host = Locate(Paragraph(Text("Fill [TBD] or _ or __ here")), Marker("[TBD]"), Marker("_", true));

            Assert.Equal(new[] { "[TBD] 0:5-9", "___ (Repeatable) 0:19-20" }, Found(host.Result));
        }

        [Fact]
        public void UnderscoreMarkerFindsUnderlinedSpacesAndTabsButNotThoseBeforeTheParagraphMark()
        {
            // Only the runs built with true are expected to match: four characters at 5-8 and two
            // tabs at 5-6. The third paragraph's run ends at the paragraph mark, and the last
            // paragraph's gap is plain.
            var host = Locate(Paragraph(Text("Name ") + Text("    ", true) + Text(" here")) +
                              Paragraph(Text("Sign ") + Text("\t\t", true) + Text(" here")) +
                              Paragraph(Text("Date ") + Text("    ", true)) +
                              Paragraph(Text("Plain    gap")),
                              Marker("_", true));

            Assert.Equal(new[] { "___ (Repeatable) 0:5-8", "___ (Repeatable) 1:5-6" }, Found(host.Result));
        }

        [Fact]
        public void UnderlinedSpaceMarkerFindsUnderscores()
        {
            var host = Locate(Paragraph(Text("Code ___ end")), Marker("<w:r><w:rPr><w:u w:val=\"single\"/></w:rPr><w:t xml:space=\"preserve\">   </w:t></w:r>"));

            Assert.Equal(new[] { "    0:5-7" }, Found(host.Result));
        }

        [Fact]
        public void StartAndEndPatternsPairOnlyWhereTheNumberingAllows()
        {
            // The second argument differs only between paragraphs 1 and 2, which stay unpaired.
            // Paragraphs 3 and 4 share 0 and do pair, and the hit is reported under the paragraph
            // holding the start pattern.
            var host = Locate(Paragraph(Text("a {{b}}"), 0) +
                              Paragraph(Text("open {{c"), 1) +
                              Paragraph(Text("close d}}"), 0) +
                              Paragraph(Text("open {{e"), 0) +
                              Paragraph(Text("close f}}"), 0),
                              StartAndEnd("{{", "}}"));

            Assert.Equal(new[] { "{{}} 0:2-6", "{{}} 3:5-8" }, Found(host.Result));
        }

        [Fact]
        public void StartAndEndPatternsTenParagraphsApartAreNotPaired()
        {
            // Paragraph 0 opens and paragraph 10 closes, ten apart. After them, paragraph 11 opens
            // and paragraph 20 closes, nine apart, so only the second pair is reported, as 11:0-2.
            var apart = new[] { Paragraph(Text("{{a")) }.Concat(Enumerable.Repeat(Paragraph(Text("text")), 9)).Concat(new[] { Paragraph(Text("b}}")) });
            var near = new[] { Paragraph(Text("{{c")) }.Concat(Enumerable.Repeat(Paragraph(Text("text")), 8)).Concat(new[] { Paragraph(Text("d}}")) });

            var host = Locate(string.Concat(apart.Concat(near)), StartAndEnd("{{", "}}"));

            Assert.Equal(new[] { "{{}} 11:0-2" }, Found(host.Result));
        }

        [Fact]
        public void StartAndEndPatternsInTheTableOfContentsAreLeftOut()
        {
            // The first paragraph uses style TOC1, and the body hit spans 5-9 in 'Body {{B}}'.
            var host = Locate(Paragraph(Text("Schedule {{A}}\t4"), style: "TOC1") + Paragraph(Text("Body {{B}}")), StartAndEnd("{{", "}}"));

            Assert.Equal(new[] { "{{}} 1:5-9" }, Found(host.Result));
        }

        [Fact]
        public void MarkersInsideStartAndEndPatternsAndStartAndEndHitsThatAreAMarkerAreLeftOut()
        {
            // The underscores inside '{{__}}' are not reported on their own. 'c {{}} d' yields a
            // single entry although both the {{}} marker and the pair match it.
            var host = Locate(Paragraph(Text("a {{__}} b")) + Paragraph(Text("c {{}} d")), Marker("_", true), Marker("{{}}"), StartAndEnd("{{", "}}"));

            Assert.Equal(new[] { "{{}} 0:2-7", "{{}} 1:2-5" }, Found(host.Result));
        }

        [Fact]
        public void DescriptionIsCutAtTheMaximumLength()
        {
            // The user data must be stored before LoadFromDisk reads it into the new host.
            StoreUserData(true, false, Marker("[TBD]"));
            var host = new CheckerHost(Document(Paragraph(Text("[TBD] long text")) + Paragraph(Text("[TBD]"))), TermDefinitionStorage.LoadFromDisk()) { MaxLengthDescription = 9 };

            var items = host.Run().GroupsWordsIQ.Single().GroupsWordsIQ;

            // A limit of 9 cuts '[TBD] long text' to its first nine characters, while the shorter
            // '[TBD]' is left whole.
            Assert.Equal(new[] { "[TBD] lon", "[TBD]" }, items.Select(item => item.Text));
        }
    }
}

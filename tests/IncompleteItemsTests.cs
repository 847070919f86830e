/*
 * Runs the mark-as-complete menu command on located results. Each test locates items and snapshots
 * the Found strings. It then runs or inspects the command and compares the Found strings again, so
 * that only the intended item, if any, disappears.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Symenex.IQ.Build;
using Xunit;
using static Symenex.IncompleteItems.Tests.Host;

namespace Symenex.IncompleteItems.Tests
{
    public class IncompleteItemsTests
    {
        [Fact]
        public void MarkAsCompleteTakesTheItemOutOfTheResultAndKeepsTheOthers()
        {
            var host = LocateIncompleteItemsTests.LocateInSample();
            var before = Found(host.Result);
            // Flattens the items of every group in order and takes the third one, which in the
            // sample is the repeatable underscore item in paragraph 3 whose removal is checked
            // below.
            var item = host.Result.GroupsWordsIQ.SelectMany(group => group.GroupsWordsIQ).ElementAt(2);

            Assert.True(host.RunMenuCommand("MARK_AS_COMPLETE", item));

            Assert.Equal(before.Where(found => found != "___ (Repeatable) 3:24-29"), Found(host.Result));
        }

        [Fact]
        public void GroupWithoutWordsIsNeitherEnabledNorMarked()
        {
            var host = Locate(Paragraph(Text("[TBD]")), Marker("[TBD]"));
            // The entry is read as an array: slots 0 and 1 hold predicates over a group, and slot
            // 2 holds the menu caption.
            var entry = host.Result.DataDelegates[1]["MARK_AS_COMPLETE"];
            var empty = new GroupWordsIQ(new List<WordIQ>(), eGroupWordsIQType.ResultWithGroupWords, Dispatcher.CurrentDispatcher);

            Assert.False(((Function_Bool_1P_GroupWordsIQ)entry[1])(empty));
            Assert.False(((Function_Bool_1P_GroupWordsIQ)entry[0])(empty));
            Assert.Equal("Mark as complete", entry[2]);
            Assert.Single(Found(host.Result));
        }

        [Fact]
        public void OnlyMarkerResultsOfferTheMarkIncompleteMenu()
        {
            var host = Locate(Paragraph(Text("[TBD] <<name>>")), Marker("[TBD]"), StartAndEnd("<<", ">>"));
            var before = Found(host.Result);
            // ToDictionary throws if two groups share the same Text, so each pattern must form its
            // own group here.
            var menus = host.Result.GroupsWordsIQ.ToDictionary(group => group.Text, group => group.GroupsWordsIQ.Single().ShowMarkIncompleteMenu);

            Assert.True(menus["[TBD]"]);
            Assert.False(host.RunMenuCommand("MARK_AS_COMPLETE", host.Result.GroupsWordsIQ.Single(group => group.Text == "<<>>").GroupsWordsIQ.Single()));
            Assert.Equal(before, Found(host.Result));
        }
    }
}

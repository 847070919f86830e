/*
 * Contract for a finder of incomplete terms. It returns a flat list of start and end characters,
 * which the caller reads in pairs, and it groups those characters into word groups using shared
 * run data.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using Symenex.IQ.Build;

namespace Symenex.IncompleteItems.Interface
{
    public interface IIncompleteTermsFinder
    {
        List<GroupWordsIQ> GetGroupWords(List<CharacterIQ> patternLocations, Dispatcher dispatcher);
        List<CharacterIQ> FindInCompleteStartingAndEndingCharacters(List<ParagraphIQ> paragraphsIQ, DescriptionIQ descriptionIQ, eCompareType compareType);
        DataObjectIQ DataObjectIQ { get; set; }

    }
}

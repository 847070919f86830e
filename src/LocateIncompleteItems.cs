/*
 * Post-run preprocessor that marks incomplete items in a set of paragraphs. On the first call that
 * has paragraphs, Process runs the document's numbering-problem check. Then, if the run holds
 * incomplete-item descriptions, it widens the paragraphs with neighbours on each side and sorts
 * the descriptions into specific, repeatable and starting-and-ending markers. For each marker, the
 * shared finder returns start and end characters as consecutive pairs. Pairs that belong to a
 * marker of another kind are dropped, and the rest are grouped into words and locked as
 * definitions on that marker.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Symenex.Helpers;
using Symenex.IQ.Build;
using Symenex.IncompleteItems.Interface;

namespace Symenex.IncompleteItems
{
    public class LocateIncompleteItems : IPreProcessor
    {
        /// <summary>
        /// One finder is shared by every call. Process overwrites its DataObjectIQ each time before
        /// using it.
        /// </summary>
        private readonly IIncompleteTermsFinder _incompleteTermsFinder = new IncompleteTermsFinder();
        /// <summary>
        /// Set only after the numbering check has run with at least one paragraph, so a call with
        /// an empty paragraph list leaves the check for a later call.
        /// </summary>
        private bool _calledOnce;

        #region IPreProcessor Members

        public string Id
        {
            get { return GetType().Name; }
        }

        string[] IPreProcessor.PreProcessors
        {
            // An empty array rather than null, meaning no preprocessor has to run before this one.
            get { return new string[0]; }
        }

        public eRunScope RunScope
        {
            get { return eRunScope.Post; }
        }

        public void Process(DocumentIQ documentIQ, List<ParagraphIQ> paragraphsIQ, DataObjectIQ dataObjectIQ,Dispatcher dispatcher)
        {
            // Must be assigned before any finder call below, because the finder is handed the run
            // data through this property.
            _incompleteTermsFinder.DataObjectIQ = dataObjectIQ;
            var incompletedItems = dataObjectIQ.GetRunDescriptions(eDescriptionType.IncompleteItem);
            if (paragraphsIQ.Count > 0 &&
                _calledOnce == false)
            {
                bool suppressResultFromNumbering = false;
                // If the run data text does not parse as a boolean, TryParse leaves the value
                // false, so numbering results are not suppressed.
                bool.TryParse(dataObjectIQ.GetRunData("rd_SuppressResultFromNumbering").ToString(),
                              out suppressResultFromNumbering);
                // The numbering engine is reached through the first paragraph's document, so this
                // relies on the paragraphs belonging to one document.
                paragraphsIQ[0].Document.NumberingEngine.GetNumberingElementsWithNumberingProblems(
                    suppressResultFromNumbering);
                _calledOnce = true;
            }
            if (incompletedItems != null)
            {
                if (incompletedItems.Count>0)
                {
                    // The search covers the given paragraphs plus neighbours before and after
                    // them, not only the given ones.
                    List<ParagraphIQ> paragraphIQs = GetParagraphIQsWithAddedUpAndDownParagraphs(paragraphsIQ);
                    LocateTermDefinitionsAsIncompleteItem(dispatcher, incompletedItems, paragraphIQs, eCompareType.RegularExpression);
                }
            }
        }

        #endregion
        

        /// <summary>
        /// Builds the paragraphs in document order: neighbours above, then the given paragraphs,
        /// then neighbours below, with no duplicates. With a distance of 3 and input P10..P12, the
        /// upward walk gives [P8,P9,P10], P11 and P12 are appended, and the downward walk skips P12
        /// and adds P13 and P14, giving P8..P14. An empty input gives an empty list.
        /// </summary>
        private List<ParagraphIQ> GetParagraphIQsWithAddedUpAndDownParagraphs(List<ParagraphIQ> paragraphsIQ)
        {
            var paragraphIQs = new List<ParagraphIQ>();
            if (paragraphsIQ.Count > 0)
            {
                var firstParagraph = paragraphsIQ[0];
                var lastParagraph = paragraphsIQ[paragraphsIQ.Count - 1];
                AddParagraphsUp(firstParagraph, paragraphIQs);
                foreach (var paragraphIQ in paragraphsIQ)
                {
                    if (paragraphIQs.Contains(paragraphIQ)==false)
                    {
                        paragraphIQs.Add(paragraphIQ);
                    }
                }
                AddParagraphsDown(lastParagraph,paragraphIQs);
            }
            return paragraphIQs;
        }

        private static void AddParagraphsDown( ParagraphIQ paragraph,List<ParagraphIQ> paragraphs)
        {
            // The count includes the starting paragraph itself, so at most count − 1 new
            // paragraphs follow it. A count of zero adds nothing.
            var count = Common.MaxParagraphDistanceBetweenStartingAndEndingPattern;
            var nextParagraph = paragraph;
            // Stops early at the end of the document, where NextParagraph is null.
            while (count != 0 && (nextParagraph != null))
            {
                if (paragraphs.Contains(nextParagraph) == false)
                {
                    paragraphs.Add(nextParagraph);
                }
                nextParagraph = nextParagraph.NextParagraph;
                count--;
            }
        }

        private static void AddParagraphsUp(ParagraphIQ paragraph, List<ParagraphIQ> paragraphs)
        {
            var count = Common.MaxParagraphDistanceBetweenStartingAndEndingPattern;
            var previousParagraph = paragraph;
            // Walks backward from the starting paragraph, which counts as one step, and stops at
            // the document start where PreviousParagraph is null.
            while (count != 0 && (previousParagraph != null))
            {
                if (paragraphs.Contains(previousParagraph) == false)
                {
                    // Inserting at index 0 while walking backward keeps the list in document
                    // order.
                    paragraphs.Insert(0, previousParagraph);
                }
                previousParagraph = previousParagraph.PreviousParagraph;
                count--;
            }
        }

        /// <summary>
        /// Specific markers are processed first, then repeatable ones, then starting-and-ending
        /// ones. The first two kinds drop terms that sit inside a starting-and-ending marker's
        /// patterns. The third kind drops terms whose whole span spells out a specific marker.
        /// Every group that survives gets a definition lock on its marker.
        /// </summary>
        private void LocateTermDefinitionsAsIncompleteItem(Dispatcher dispatcher,IEnumerable<DescriptionIQ> listIncompletedItems, List<ParagraphIQ> paragraphsIQ, eCompareType compareType)
        {
            List<DescriptionIQ> specificMarkers;
            List<DescriptionIQ> repeatableMarkers;
            List<DescriptionIQ> startingAndEndingMarkers;
            GetMarkers(listIncompletedItems, out specificMarkers, out repeatableMarkers, out startingAndEndingMarkers);
            foreach (DescriptionIQ marker in specificMarkers)
            {
                LocateTermDefinitionsAsIncompleteItem(dispatcher,paragraphsIQ, compareType, marker,startingAndEndingMarkers);
            }
            foreach (DescriptionIQ marker in repeatableMarkers)
            {
                LocateTermDefinitionsAsIncompleteItem(dispatcher,paragraphsIQ, compareType, marker,startingAndEndingMarkers);
            }
            foreach (DescriptionIQ marker in startingAndEndingMarkers)
            {
                var incompleteTerms = _incompleteTermsFinder.FindInCompleteStartingAndEndingCharacters(paragraphsIQ, marker,
                                                                                                      compareType);
                //remove incomplete terms that have the start and ending pattern of a specific marker. They are not really 
                //incomplete.
                RemoveIncompleteTermsThatMatchSpecficMarkers(incompleteTerms, specificMarkers);
                var groupWordsIQs = _incompleteTermsFinder.GetGroupWords(incompleteTerms, dispatcher);
                foreach (var groupWordsIQ in groupWordsIQs)
                {
                    var lockSet = false;
                    marker.AddDefinitionLock(groupWordsIQ, ref lockSet);
                }
            }
        }

        /// <summary>
        /// Handles one specific or repeatable marker: find its start/end pairs, remove pairs
        /// enclosed by any starting-and-ending marker, then lock each resulting word group on the
        /// marker.
        /// </summary>
        private void LocateTermDefinitionsAsIncompleteItem(Dispatcher dispatcher, List<ParagraphIQ> paragraphsIQ, eCompareType compareType, DescriptionIQ marker,List<DescriptionIQ> startingAndEndingMarkers)
        {
            var incompleteTerms = _incompleteTermsFinder.FindInCompleteStartingAndEndingCharacters(paragraphsIQ, marker,
                                                                                                   compareType);
            RemoveIncompleteTermsThatAreSurroundedByStartingAndEndingMarkers(incompleteTerms, startingAndEndingMarkers);
            var groupWordsIQs = _incompleteTermsFinder.GetGroupWords(incompleteTerms, dispatcher);
            foreach (var groupWordsIQ in groupWordsIQs)
            {
                var lockSet = false;
                marker.AddDefinitionLock(groupWordsIQ, ref lockSet);
            }
        }

        /// <summary>
        /// The list holds start and end characters as consecutive pairs (even index start, odd
        /// index end), so its count must be even. A pair is removed when its span, start through
        /// end inclusive, matches a specific marker's pattern exactly.
        /// </summary>
        private void RemoveIncompleteTermsThatMatchSpecficMarkers(List<CharacterIQ> incompleteTerms, List<DescriptionIQ> specificMarkers)
        {
            // Walks pairs from the last one backward in steps of two, so a removal never shifts a
            // pair not yet visited. The end is removed before the start so that the start's index
            // stays valid.
            for (var lastIndex = incompleteTerms.Count - 1; lastIndex >= 0; lastIndex -= 2)
            {
                var startingCharacter = incompleteTerms[lastIndex - 1];
                var endingCharacter = incompleteTerms[lastIndex];
                if (CharactersMatchAnySpecificMarkers(startingCharacter, endingCharacter,specificMarkers))
                {
                    incompleteTerms.RemoveAt(lastIndex);
                    incompleteTerms.RemoveAt(lastIndex - 1);
                }
            }
        }

        private bool CharactersMatchAnySpecificMarkers(CharacterIQ startingCharacter, CharacterIQ endingCharacter,IEnumerable<DescriptionIQ> specificMarkers )
        {
            return specificMarkers.Any(specificMarker => CharactersMatchAnySpecificMarkers(startingCharacter, endingCharacter, specificMarker));
        }

        /// <summary>
        /// Compares the span from start through end, inclusive, character by character against the
        /// marker's pattern using its MatchFormat setting. It is true only if every character
        /// matches and the span is exactly as long as the pattern. With a 3-character pattern, a
        /// 3-character span returns true after the third match, a 4-character span returns false
        /// once the pattern is used up, and a 2-character span exits the loop and fails the check
        /// below.
        /// </summary>
        private bool CharactersMatchAnySpecificMarkers(CharacterIQ startingCharacter, CharacterIQ endingCharacter,DescriptionIQ specificMarker)
        {
            var characterPattern = IncompleteTermsFinder.GetPatternToSearch(specificMarker);
            var runningCharacter = startingCharacter;
            // The character after the end serves as the stop marker, so the end character itself
            // is compared.
            var characterIQInEndingIncompletePattern = endingCharacter.NextCharacter;
            int patternIndex = 0;
            while (runningCharacter != characterIQInEndingIncompletePattern)
            {
                if (IncompleteTermsFinder.CharacterAttributesAreTheSame(runningCharacter, characterPattern[patternIndex],
                                                                        specificMarker.IncompleteItem.MatchFormat,false)==false)
                {
                    return false;
                }
                runningCharacter = runningCharacter.NextCharacter;
                patternIndex++;
                if ((patternIndex == characterPattern.Count)&&(runningCharacter == characterIQInEndingIncompletePattern))
                {
                    return true;
                }
                if ((patternIndex == characterPattern.Count) && (runningCharacter != characterIQInEndingIncompletePattern))
                {
                    return false;
                }
            }
            // Reached when the span ran out before the pattern did, so the span is shorter than
            // the marker.
            if (patternIndex < characterPattern.Count)
            {
                return false;
            }
            return true;
        }

        private void RemoveIncompleteTermsThatAreSurroundedByStartingAndEndingMarkers(List<CharacterIQ> incompleteTerms, List<DescriptionIQ> startingAndEndingMarkers)
        {
            for (var i = incompleteTerms.Count - 1; i >= 0; i -= 2)
            {
                var startingCharacter = incompleteTerms[i - 1];
                var endingCharacter = incompleteTerms[i];
                if (SurroundingCharactersMatchAnyStartingAndEndingMarkers(startingCharacter, endingCharacter,startingAndEndingMarkers))
                {
                    incompleteTerms.RemoveAt(i);
                    incompleteTerms.RemoveAt(i - 1);
                }
            }
        }

        private bool SurroundingCharactersMatchAnyStartingAndEndingMarkers(CharacterIQ startingCharacter,CharacterIQ endingCharacter, IEnumerable<DescriptionIQ> startingAndEndingMarkers)
        {
            return startingAndEndingMarkers.Any(startingAndEndingMarker => SurroundingCharactersMatchAnyStartingAndEndingMarkers(startingCharacter, endingCharacter, startingAndEndingMarker));
        }

        /// <summary>
        /// True only when the characters just before the start spell the marker's starting pattern
        /// and the characters just after the end spell its ending pattern. Take a 2-character
        /// starting pattern AB: B is compared with the character before the start, then A with the
        /// one before that. The ending pattern is then compared forward from the character after
        /// the end.
        /// </summary>
        private static bool SurroundingCharactersMatchAnyStartingAndEndingMarkers(CharacterIQ startingCharacter, CharacterIQ endingCharacter, DescriptionIQ startingAndEndingMarker)
        {
            var startCharacterPattern = IncompleteTermsFinder.GetStartPatternToSearch(startingAndEndingMarker);
            var runningCharacter = startingCharacter.PreviousCharacter;
            // Runs the starting pattern from its last character backward, to match the walk
            // leftward from the term.
            for (var patternIndex = startCharacterPattern.Count-1; patternIndex >= 0 ; patternIndex--)
            {
                var character = startCharacterPattern[patternIndex];
                if (IncompleteTermsFinder.CharacterAttributesAreTheSame(character, runningCharacter, startingAndEndingMarker.IncompleteItem.MatchFormat,false)==false)
                {
                    return false;
                }
                runningCharacter = runningCharacter.PreviousCharacter;
            }
            // The ending pattern is checked only after the whole starting pattern has matched.
            runningCharacter = endingCharacter.NextCharacter;
            var endCharacterPattern = IncompleteTermsFinder.GetEndPatternToSearch(startingAndEndingMarker);
            foreach (var character in endCharacterPattern)
            {
                if (IncompleteTermsFinder.CharacterAttributesAreTheSame(character, runningCharacter, startingAndEndingMarker.IncompleteItem.MatchFormat,false)==false)
                {
                    return false;
                }
                runningCharacter = runningCharacter.NextCharacter;
            }
            return true;
        }

        /// <summary>
        /// The Repeatable flag wins over everything else, so a repeatable item with a starting
        /// pattern is still treated as repeatable. Otherwise, an empty or null StartingPattern
        /// makes a specific marker, and any other value makes a starting-and-ending marker.
        /// </summary>
        private static void GetMarkers(IEnumerable<DescriptionIQ> listIncompletedItems, out List<DescriptionIQ> specificMarkers, out List<DescriptionIQ> repeatableMarkers, out List<DescriptionIQ> startingAndEndingMarkers)
        {
            specificMarkers = new List<DescriptionIQ>();
            repeatableMarkers = new List<DescriptionIQ>();
            startingAndEndingMarkers = new List<DescriptionIQ>();
            foreach (var descriptionIQ in listIncompletedItems)
            {
                if (descriptionIQ.IncompleteItem.Repeatable)
                {
                    repeatableMarkers.Add(descriptionIQ);
                }
                else if (string.IsNullOrEmpty(descriptionIQ.IncompleteItem.StartingPattern))
                {
                    specificMarkers.Add(descriptionIQ);
                }
                else
                {
                    startingAndEndingMarkers.Add(descriptionIQ);
                }
            }
        }
    }
}

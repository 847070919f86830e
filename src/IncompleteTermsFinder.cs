/*
 * Finds incomplete-item placeholders in a set of paragraphs and reports each hit as two
 * CharacterIQ entries, its first and last character, stored next to each other in one flat list.
 * When the description has a StartingPattern, it is searched as a start/end pair: occurrences of
 * both patterns are found, the document characters are temporarily relabelled '[' and ']', paired
 * by paragraph and numbering rules, then relabelled back. Otherwise the Marker is searched as a
 * fixed or repeatable run. Each search is repeated with underscores swapped for underlined spaces
 * or tabs, or the reverse, and the results are appended. The start/end path reads TOC and TOA
 * paragraph lists from DataObjectIQ, so that property must be set first; GetGroupWords turns the
 * pair list into word groups.
 */
using Symenex.IQ.Build;
using System;
using System.Collections.Generic;
using System.Linq;
using Symenex.IncompleteItems.Interface;
using Symenex.SDS.Attributes;
using System.Windows.Threading;

namespace Symenex.IncompleteItems
{
    /// <summary>
    /// Keeps no search state between calls apart from DataObjectIQ; every list it builds is local
    /// to one call.
    /// </summary>
    class IncompleteTermsFinder : IIncompleteTermsFinder
    {
        /// <summary>
        /// Source of the run data that lists table-of-contents and table-of-authorities paragraphs
        /// by position hash. It is read only on the start/end pattern path.
        /// </summary>
        public DataObjectIQ DataObjectIQ { get; set; }
        /// <summary>
        /// Chooses the search by whether the description has a StartingPattern. Either way the
        /// result is a flat list whose items at 2k and 2k+1 are the first and last character of one
        /// hit.
        /// </summary>
        public List<CharacterIQ> FindInCompleteStartingAndEndingCharacters(List<ParagraphIQ> paragraphsIQ, DescriptionIQ descriptionIQ, eCompareType compareType) 
        {
            if (!string.IsNullOrEmpty(descriptionIQ.IncompleteItem.StartingPattern))
            {
                // A non-empty StartingPattern selects the paired start/end search.
                return FindIncompleteTermsForStartingAndEndingPattern(paragraphsIQ, descriptionIQ, compareType);
            }
            else
            {
                // With no StartingPattern, the Marker text is searched as a single fixed pattern.
                return FindIncompleteTermsForFixedPattern(paragraphsIQ, descriptionIQ,compareType);
            }
        }


        /// <summary>
        /// Runs the paired search once with the patterns as written. It then runs it again with one
        /// alternate spelling of the blank so that a placeholder typed the other way is also found.
        /// </summary>
        private List<CharacterIQ> FindIncompleteTermsForStartingAndEndingPattern(List<ParagraphIQ> paragraphsIQ, DescriptionIQ descriptionIQ,eCompareType compareType)
        {
            List<CharacterIQ> startPattern = GetStartPatternToSearch(descriptionIQ);
            List<CharacterIQ> endPattern = GetEndPatternToSearch(descriptionIQ);

            List<CharacterIQ> matchedPatterns = FindIncompleteTermsForStartingAndEndingPattern(paragraphsIQ, descriptionIQ.IncompleteItem.MatchFormat,compareType, startPattern, endPattern); 
               

            // A pattern that already mixes underscores and underlined spaces is searched only as
            // written.
            if (!PatternContainsUnderscoreAndUnderlinedSpace(startPattern) && !PatternContainsUnderscoreAndUnderlinedSpace(endPattern))
            {
                if (PatternContainsUnderscore(startPattern) || PatternContainsUnderscore(endPattern))
                {
                    // The replace helpers rewrite the pattern lists in place, so startPattern and
                    // endPattern now hold underlined spaces where the underscores were.
                    ReplaceUnderscoresWithUnerlinedSpaces(startPattern);
                    ReplaceUnderscoresWithUnerlinedSpaces(endPattern);

                    List<CharacterIQ> patternsWithUndelinedSpaces = FindIncompleteTermsForStartingAndEndingPattern(paragraphsIQ, descriptionIQ.IncompleteItem.MatchFormat,compareType, startPattern, endPattern);

                    matchedPatterns.AddRange(patternsWithUndelinedSpaces);

                    // The pattern lists are rebuilt from the description because the
                    // underlined-space replacement left no underscores for the tab replacement to
                    // find.
                    startPattern = GetStartPatternToSearch(descriptionIQ);
                    endPattern = GetEndPatternToSearch(descriptionIQ);

                    ReplaceUnderscoresWithUnderlinedTabs(startPattern);
                    ReplaceUnderscoresWithUnderlinedTabs(endPattern);

                    List<CharacterIQ> patternsWithUnderlinedTabs = FindIncompleteTermsForStartingAndEndingPattern(paragraphsIQ, descriptionIQ.IncompleteItem.MatchFormat,compareType, startPattern, endPattern);

                    matchedPatterns.AddRange(patternsWithUnderlinedTabs);
                }
                else if (PatternContainsUnderlinedSpaces(startPattern) || PatternContainsUnderlinedSpaces(endPattern))
                {
                    ReplaceUnderlinedSpacesWithUnderscores(startPattern);
                    ReplaceUnderlinedSpacesWithUnderscores(endPattern);
                    List<CharacterIQ> patternsWithUnderlines = FindIncompleteTermsForStartingAndEndingPattern(paragraphsIQ, descriptionIQ.IncompleteItem.MatchFormat,compareType, startPattern, endPattern);
                    matchedPatterns.AddRange(patternsWithUnderlines);
                }
            }            

            return matchedPatterns;
        }

        /// <summary>
        /// Collects first characters of start-pattern hits and last characters of end-pattern hits,
        /// merges them in document order, and pairs them. The document characters are relabelled
        /// '[' and ']' during pairing so that the pairing code only compares two symbols, and they
        /// are restored before returning.
        /// </summary>
        private List<CharacterIQ> FindIncompleteTermsForStartingAndEndingPattern(List<ParagraphIQ> paragraphsIQ, bool matchFormat,eCompareType compareType, List<CharacterIQ> startPattern, List<CharacterIQ> endPattern)
        {
            List<WordIQ> termsWithStartPattern = DocumentIQ.ApplyFilters(paragraphsIQ, startPattern, compareType,false);
            // Repeated words are dropped so that the character scanner, which walks words in list
            // order, does not pass over the same characters twice.
            RemoveDuplicateTerms(termsWithStartPattern);
            List<CharacterIQ> startingCharacters = GetStartingCharactersOfPattern(termsWithStartPattern, startPattern, matchFormat);

            List<WordIQ> termswWithEndPattern = DocumentIQ.ApplyFilters(paragraphsIQ, endPattern, compareType,false);
            RemoveDuplicateTerms(termswWithEndPattern);
            List<CharacterIQ> endingCharacters = GetEndingCharactersOfPattern(termswWithEndPattern, endPattern, matchFormat);

            // When both patterns are identical, every occurrence is found as both a start and an
            // end, so occurrences are made to alternate. With hits A, B, C and D, starts keep A
            // and C (indexes 0 and 2) and ends keep B and D (indexes 1 and 3), giving pairs A–B
            // and C–D.
            if (StartingPatternAndEndingPatternAreTheSame(startPattern, endPattern, matchFormat))
            {
                RemoveOddIndexCharacters(startingCharacters);
                RemoveEvenIndexCharacters(endingCharacters);
            }

            List<CharacterIQ> startingAndEndingCharacterOfPattern = new List<CharacterIQ>(startingCharacters);
            startingAndEndingCharacterOfPattern.AddRange(endingCharacters);
            // Pairing depends on document order, which the position comparer from DocumentIQ
            // provides.
            startingAndEndingCharacterOfPattern.Sort(DocumentIQ.GetCompareCharacterPosition());
            // A character that is both a start and an end character is kept only once.
            RemoveDuplicateCharacters(startingAndEndingCharacterOfPattern);

            // The copy keeps every relabelled character. The pairing step removes entries from the
            // working list, yet all of them still need their original character restored.
            List<CharacterIQ> copiedStartingAndEndingCharacterOfPattern = new List<CharacterIQ>(startingAndEndingCharacterOfPattern);

            ChangeStartingAndEndingCharactersToOpenAndCloseBrackets(startingAndEndingCharacterOfPattern, startingCharacters, endingCharacters);
            List<CharacterIQ> matchedPatterns = RemoveUnMatchedCharacterPatterns(startingAndEndingCharacterOfPattern, '[', ']');
            // Restores the document characters overwritten with '[' and ']'. This must run after
            // pairing and before the caller sees the document again.
            RevertStartingAndEndingCharacters(copiedStartingAndEndingCharacterOfPattern, startPattern, endPattern);

            return matchedPatterns;
        }

        /// <summary>
        /// Compares the two patterns position by position with CharacterAttributesAreTheSame. A
        /// length difference gives false, and two empty lists give true because the loop never
        /// runs.
        /// </summary>
        private bool StartingPatternAndEndingPatternAreTheSame(List<CharacterIQ> startPattern, List<CharacterIQ> endPattern, bool matchFormat)
        {
            bool allCharactersAreEqual = true;
            
            if (startPattern.Count == endPattern.Count)
            {
                for (int i = 0; i < startPattern.Count; i++)
                {
                    CharacterIQ startingCharacterIQ = startPattern[i];
                    CharacterIQ endingCharacterIQ = endPattern[i];

                    if (!CharacterAttributesAreTheSame(startingCharacterIQ, endingCharacterIQ, matchFormat))
                    {
                        allCharactersAreEqual = false;
                        break;
                    }
                }
            }
            else
            {
                allCharactersAreEqual = false;
            }

            return allCharactersAreEqual;    
        }

        /// <summary>
        /// Without matchFormat, only the character is compared, plus the underline style when
        /// checkUnderlineAttribute is set. With matchFormat, the character, underline, style,
        /// effect and highlight must all match, and checkUnderlineAttribute has no effect. Either
        /// argument being null gives false.
        /// </summary>
        public static bool CharacterAttributesAreTheSame(CharacterIQ first, CharacterIQ second, bool matchFormat,bool checkUnderlineAttribute = false)
        {
            if (first == null || second == null) return false;

            if (!matchFormat)
            {
                if (checkUnderlineAttribute)
                {
                    if (first.Character == second.Character && first.FontUnderlineStyle == second.FontUnderlineStyle)
                    {
                        return true;
                    }
                }
                else if (first.Character == second.Character)
                {
                    return true;
                }
            }
            else if (first.Character == second.Character && first.FontUnderlineStyle == second.FontUnderlineStyle &&
                first.FontStyle == second.FontStyle && first.FontEffect == second.FontEffect && first.FontHighlight == second.FontHighlight)
            {
               return true;
            }

            return false;
        }

        /// <summary>
        /// Iterates from the end so that removals do not shift indexes not yet visited. Five items
        /// keep indexes 0, 2 and 4.
        /// </summary>
        private void RemoveOddIndexCharacters(List<CharacterIQ> startingCharacters)
        {
            for (int i = startingCharacters.Count - 1; i >= 0; i--)
            {
                if (i % 2 != 0)
                {
                    startingCharacters.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Counterpart of RemoveOddIndexCharacters: five items keep indexes 1 and 3.
        /// </summary>
        private void RemoveEvenIndexCharacters(List<CharacterIQ> endingCharacters)
        {
            for (int i = endingCharacters.Count - 1; i >= 0; i--)
            {
                if (i % 2 == 0)
                {
                    endingCharacters.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Ends are relabelled first and starts second, so a character found in both lists ends up
        /// as '['. The change is made on the shared CharacterIQ objects, not on copies held by the
        /// list.
        /// </summary>
        private static void ChangeStartingAndEndingCharactersToOpenAndCloseBrackets(List<CharacterIQ> startingAndEndingCharacterOfPattern, List<CharacterIQ> startingCharacters, List<CharacterIQ> endingCharacters)
        {
            foreach (CharacterIQ startingAndEndingCharacterOfPatternIQ in startingAndEndingCharacterOfPattern)
            {
                if(endingCharacters.Contains(startingAndEndingCharacterOfPatternIQ))
                {
                    startingAndEndingCharacterOfPatternIQ.Character = ']';
                }
            }

            foreach (CharacterIQ startingAndEndingCharacterOfPatternIQ in startingAndEndingCharacterOfPattern)
            {
                if(startingCharacters.Contains(startingAndEndingCharacterOfPatternIQ))
                {
                    startingAndEndingCharacterOfPatternIQ.Character = '[';
                }
            }
        }

        /// <summary>
        /// Converts StartingPattern into a new character list on every call, so callers may modify
        /// the result. An empty or null pattern gives an empty list.
        /// </summary>
        public static List<CharacterIQ> GetStartPatternToSearch(DescriptionIQ descriptionIQ)
        {
            List<CharacterIQ> startPattern = new List<CharacterIQ>();
            if (!string.IsNullOrEmpty(descriptionIQ.IncompleteItem.StartingPattern))
            {
                TextExtendedIQ textExtendedIQ = new TextExtendedIQ(descriptionIQ.IncompleteItem.StartingPattern, eCompareTypeSpacesHyphenes.WSpHn);
                return textExtendedIQ.CharacterList;
            }
            return startPattern;
        }

        /// <summary>
        /// Same conversion for EndingPattern. An empty or null pattern gives an empty list.
        /// </summary>
        public static List<CharacterIQ> GetEndPatternToSearch(DescriptionIQ descriptionIQ)
        {
            List<CharacterIQ> endPattern = new List<CharacterIQ>();

            if (!string.IsNullOrEmpty(descriptionIQ.IncompleteItem.EndingPattern))
            {
                TextExtendedIQ textExtendedIQ = new TextExtendedIQ(descriptionIQ.IncompleteItem.EndingPattern, eCompareTypeSpacesHyphenes.WSpHn);
                return textExtendedIQ.CharacterList;
            }
            return endPattern;
        }

        /// <summary>
        /// Scans the characters of the listed words in order with one cursor into the pattern,
        /// carried across word boundaries. The cursor advances only when the text character matches
        /// and the next text character equals the next pattern character. At the last pattern
        /// position a match is recorded as the occurrence's first character. Example: for pattern
        /// "ab" in "xab", 'x' leaves the cursor at 0, 'a' moves it to 1, and 'b' completes the
        /// match, recording 'a'.
        /// </summary>
        private List<CharacterIQ> GetStartingCharactersOfPattern(List<WordIQ> termsWithStartPattern, List<CharacterIQ> startPattern, bool matchFormat)
        {
            List<CharacterIQ> startingCharacters = new List<CharacterIQ>();
            int currentIndexInStartPattern = 0;

            for (int currentWordIndex = 0; currentWordIndex < termsWithStartPattern.Count; currentWordIndex++)
            {
                for (int currentCharacterIndex = 0; currentCharacterIndex < termsWithStartPattern[currentWordIndex].CharactersList.Count; currentCharacterIndex++)
                {
                    CharacterIQ characterFromPattern = startPattern[currentIndexInStartPattern];
                    CharacterIQ characterFromText = termsWithStartPattern[currentWordIndex].CharactersList[currentCharacterIndex];

                    // Looking ahead at NextCharacter avoids entering a partial match that the
                    // following character would break.
                    if (currentIndexInStartPattern + 1 < startPattern.Count && characterFromText.NextCharacter.Character == startPattern[currentIndexInStartPattern + 1].Character)
                    {
                        if (CharacterAttributesAreTheSame(characterFromPattern, characterFromText, matchFormat))
                        {
                            currentIndexInStartPattern++;
                        }
                        else
                        {
                            currentIndexInStartPattern = 0;
                        }
                    }
                    else if (currentIndexInStartPattern + 1 == startPattern.Count)
                    {
                        if (CharacterAttributesAreTheSame(characterFromPattern, characterFromText, matchFormat))
                        {
                            // The match was detected on its last character, so the start is found
                            // by counting back pattern-length characters.
                            CharacterIQ startingCharacter = GetStartingCharacter(currentCharacterIndex, currentWordIndex, termsWithStartPattern, startPattern.Count);
                            startingCharacters.Add(startingCharacter);
                            currentIndexInStartPattern = 0;
                        }
                        else
                        {
                            currentIndexInStartPattern = 0;
                        }
                    }
                }
            }
            return startingCharacters;
        }

        /// <summary>
        /// Walks backwards from the matched end character, counting it as 1, through the current
        /// word and then each earlier listed word from its last character. It returns the character
        /// at which the count reaches the pattern length. Example: for length 3 with the end at
        /// index 1 of word 2, the count reaches 3 at the last character of word 1.
        /// </summary>
        private CharacterIQ GetStartingCharacter(int currentCharacterIndex, int currentWordIndex, List<WordIQ> termsWithStartPattern, int numberOfCharactersInPattern)
        {
            int countOfCharacters = 0;
            CharacterIQ startingCharacter = termsWithStartPattern[currentWordIndex].CharactersList[currentCharacterIndex];
            for (int i = currentWordIndex; i >= 0; i--)
            {
                // Once the walk moves to an earlier word, it restarts from that word's last
                // character instead of the original index.
                if (termsWithStartPattern[currentWordIndex] != termsWithStartPattern[i])
                {
                    currentCharacterIndex = termsWithStartPattern[i].CharactersList.Count - 1;
                }

                for (int j = currentCharacterIndex; j >= 0; j--)
                {
                    startingCharacter = termsWithStartPattern[i].CharactersList[j];
                    countOfCharacters++;
                    if (countOfCharacters == numberOfCharactersInPattern)
                    {
                        return startingCharacter;
                    }
                }
            }
            // Reached when fewer characters exist than the pattern length; the earliest character
            // visited is returned.
            return startingCharacter;
        }

        /// <summary>
        /// Same cursor scan as GetStartingCharactersOfPattern. Because detection happens on the
        /// last pattern character, that character itself is recorded and no backward walk is
        /// needed.
        /// </summary>
        private List<CharacterIQ> GetEndingCharactersOfPattern(IEnumerable<WordIQ> termsWithEndPattern, List<CharacterIQ> endPattern, bool matchFormat)
        {
            List<CharacterIQ> endingCharacters = new List<CharacterIQ>();
            int currentIndexInEndingPattern = 0;
            foreach (WordIQ wordIQ in termsWithEndPattern)
            {
                foreach (CharacterIQ characterFromText in wordIQ.CharactersList)
                {
                    CharacterIQ characterFromPattern = endPattern[currentIndexInEndingPattern];

                    if (currentIndexInEndingPattern + 1 < endPattern.Count && characterFromText.NextCharacter.Character == endPattern[currentIndexInEndingPattern + 1].Character)
                    {
                        if (CharacterAttributesAreTheSame(characterFromPattern, characterFromText, matchFormat))
                        {
                            currentIndexInEndingPattern++;
                        }
                        else
                        {
                            currentIndexInEndingPattern = 0;
                        }
                    }
                    else if (currentIndexInEndingPattern + 1 == endPattern.Count)
                    {
                        if (CharacterAttributesAreTheSame(characterFromPattern, characterFromText, matchFormat))
                        {
                            endingCharacters.Add(characterFromText);
                            currentIndexInEndingPattern = 0;
                        }
                        else
                        {
                            currentIndexInEndingPattern = 0;
                        }
                    }
                }
            }
            return endingCharacters;
        }

        /// <summary>
        /// Filters in a fixed order: characters in contents and authorities tables are dropped,
        /// brackets are paired by numbering, and pairs spread over too many paragraphs are
        /// discarded. The result keeps open/close pairs adjacent.
        /// </summary>
        private List<CharacterIQ> RemoveUnMatchedCharacterPatterns(List<CharacterIQ> sortedPatterns , char openBracket, char closeBracket)
        {
            RemovePatternsThatAreInTocAndToA(sortedPatterns);
            List<CharacterIQ> matchedPatterns = GetPatternsThatMatchesTheNumberingRules(sortedPatterns, openBracket, closeBracket);
            RemovePatternsThatFailParagraphDistanceRule(matchedPatterns);
            return matchedPatterns;
        }

        /// <summary>
        /// Iterates backwards so that RemoveAt does not skip the next item. A character is removed
        /// when its paragraph's position hash is a key in either run-data dictionary.
        /// </summary>
        private void RemovePatternsThatAreInTocAndToA(List<CharacterIQ> patterns)
        {
            for(int i=patterns.Count-1;i>=0;i--)
            {
                ParagraphIQ paragraphIQ = patterns[i].Word.Sentence.Paragraph;
                Dictionary<int, bool> tocParagraphsIQ = (Dictionary<int, bool>)DataObjectIQ.GetRunData("rd_dictionary_toc_paragraphs");
                Dictionary<int, bool> toaParagraphsIQ = (Dictionary<int, bool>)DataObjectIQ.GetRunData("rd_dictionary_toa_paragraphs");
                if(tocParagraphsIQ.ContainsKey(paragraphIQ.Position.ParagraphPositionHash) || toaParagraphsIQ.ContainsKey(paragraphIQ.Position.ParagraphPositionHash))
                {
                    patterns.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// Steps through the list from the end two at a time, treating index i-1 as the open
        /// character and i as its close. This relies on the even, paired list built by
        /// GetPatternsThatMatchesTheNumberingRules.
        /// </summary>
        private void RemovePatternsThatFailParagraphDistanceRule(List<CharacterIQ> matchedPatterns)
        {
            for (int i = matchedPatterns.Count-1; i >= 0; i -= 2)
            {
                ParagraphIQ openingParagraphIQ = matchedPatterns[i - 1].Word.Sentence.Paragraph;
                ParagraphIQ closingParagraphIQ = matchedPatterns[i].Word.Sentence.Paragraph;

                if (!ParagraphsAreWithinAllowedDistance(openingParagraphIQ, closingParagraphIQ))
                {
                    // The close is removed first so that index i-1 still points at its open.
                    matchedPatterns.RemoveAt(i);
                    matchedPatterns.RemoveAt(i-1);
                }
            }
        }

        /// <summary>
        /// Counts steps along NextParagraph from the open paragraph until the close paragraph or
        /// the end of the chain. The same paragraph gives 0, and open in P1 with close in P3 gives
        /// 2, accepted when the configured maximum is above 2.
        /// </summary>
        private bool ParagraphsAreWithinAllowedDistance(ParagraphIQ openBracketParagraphIQ, ParagraphIQ closeBracketParagraphIQ)
        {
            int countOfParagraphsBetweenTwoParagraphs = 0;
            for (ParagraphIQ currentParagraphIQ = openBracketParagraphIQ; currentParagraphIQ != null && currentParagraphIQ != closeBracketParagraphIQ; currentParagraphIQ = currentParagraphIQ.NextParagraph)
            {
                countOfParagraphsBetweenTwoParagraphs++;
            }
            return countOfParagraphsBetweenTwoParagraphs < Common.MaxParagraphDistanceBetweenStartingAndEndingPattern;

        }

        /// <summary>
        /// Takes open brackets from last to first and pairs each with the first later close bracket
        /// that passes the paragraph rules. Taking the last open first makes nested starts close at
        /// the nearest end. Matched pairs leave sortedPatterns and are inserted at the front of the
        /// result, so pairs come out ordered by their open character. An open with no acceptable
        /// close stays unmatched.
        /// </summary>
        private List<CharacterIQ> GetPatternsThatMatchesTheNumberingRules(List<CharacterIQ> sortedPatterns, char openBracket, char closeBracket)
        {
            List<CharacterIQ> matchedPatterns = new List<CharacterIQ>();
            // The next search starts at indexToSearchFrom - 1, which stays valid whether or not a
            // pair was removed, because removal only affects this index and later ones.
            for (int indexToSearchFrom = GetLastIndexOfOpenBracket(sortedPatterns, openBracket, sortedPatterns.Count - 1); indexToSearchFrom != -1; indexToSearchFrom = GetLastIndexOfOpenBracket(sortedPatterns, openBracket, indexToSearchFrom - 1))
            {
                int indexOfOpenBracket = indexToSearchFrom;

                ParagraphIQ openBracketParagraphIQ = sortedPatterns[indexOfOpenBracket].Word.Sentence.Paragraph;
                // The nearest earlier level-0 numbered paragraph marks the top-level section
                // containing the open bracket, or null when none exists.
                ParagraphIQ zeroLevelParagraph = GetZeroLevelParagraph(openBracketParagraphIQ);

                for (int iteratorIndex = indexToSearchFrom + 1; iteratorIndex < sortedPatterns.Count; iteratorIndex++)
                {
                    bool isTheCorrespodingCloseBracketFound = ((sortedPatterns[iteratorIndex].Character == closeBracket));
                    if (!isTheCorrespodingCloseBracketFound) continue;

                    ParagraphIQ closeBracketParagraphIQ = sortedPatterns[iteratorIndex].Word.Sentence.Paragraph;
                    bool bothTheBracketsAreInSameParagraph = (openBracketParagraphIQ == closeBracketParagraphIQ);
                    // Start and end in one paragraph always pair.
                    if (bothTheBracketsAreInSameParagraph)
                    {
                        AddAndRemoveMatchingPattern(sortedPatterns, matchedPatterns, indexOfOpenBracket, iteratorIndex);
                        break;
                    }

                    ParagraphIQ closeBracketZeroLevelParagraph = GetZeroLevelParagraph(closeBracketParagraphIQ);
                    // Two paragraphs with no level-0 ancestor both give null and so count as being
                    // in the same section.
                    bool bothParagraphsAreInSamePath = (zeroLevelParagraph == closeBracketZeroLevelParagraph);
                    if (bothParagraphsAreInSamePath)
                    {
                        // Looks back from the close paragraph for the nearest numbered paragraph
                        // at the open paragraph's level.
                        ParagraphIQ checkingParagraph = GetAncestorOfCloseBracketWithSameLevelAsOpenBracket(openBracketParagraphIQ, closeBracketParagraphIQ);
                        // Finding the open paragraph itself, or nothing, means no other heading of
                        // that level lies between the two, so they pair.
                        bool noCommonAncestorFound = (openBracketParagraphIQ == checkingParagraph || checkingParagraph == null);
                        if (noCommonAncestorFound)
                        {
                            AddAndRemoveMatchingPattern(sortedPatterns, matchedPatterns, indexOfOpenBracket, iteratorIndex);
                            break;
                        }

                        // A same-level heading lies between them, so the pair is accepted only
                        // when both paragraphs resolve to the same numbering level and that level
                        // exists (not -1).
                        int levelOfOpenBracketParagraph = GetLevelOfParagraph(openBracketParagraphIQ);
                        int levelOfCloseBracketParagraph = GetLevelOfParagraph(closeBracketParagraphIQ);
                        bool ancestorFoundAndComparingLevels = (levelOfOpenBracketParagraph == levelOfCloseBracketParagraph);

                        if (ancestorFoundAndComparingLevels && levelOfOpenBracketParagraph != -1)
                        {
                            AddAndRemoveMatchingPattern(sortedPatterns, matchedPatterns, indexOfOpenBracket, iteratorIndex);
                            break;
                        }
                    }
                    else
                    {
                        // Different top-level sections: the brackets pair only when both
                        // paragraphs resolve to level 0.
                        int levelOfOpenBracketParagraph = GetLevelOfParagraph(openBracketParagraphIQ);
                        int levelOfCloseBracketParagraph = GetLevelOfParagraph(closeBracketParagraphIQ);

                        bool bothParagraphsHaveNumberingElements = levelOfOpenBracketParagraph == levelOfCloseBracketParagraph && levelOfOpenBracketParagraph == 0;
                        if (bothParagraphsHaveNumberingElements)
                        {
                            AddAndRemoveMatchingPattern(sortedPatterns, matchedPatterns, indexOfOpenBracket, iteratorIndex);
                            break;
                        }
                    }                   
                }                
            }
            return matchedPatterns;
        }

        /// <summary>
        /// Walks back through PreviousParagraph from the close paragraph, including itself, and
        /// returns the first numbered paragraph whose level equals the open paragraph's level. It
        /// returns null when the walk runs off the start.
        /// </summary>
        private ParagraphIQ GetAncestorOfCloseBracketWithSameLevelAsOpenBracket(ParagraphIQ openBracketParagraphIQ, ParagraphIQ closeBracketParagraphIQ)
        {
            int levelOfOpenBracket = GetLevelOfParagraph(openBracketParagraphIQ);
            ParagraphIQ currentParagraphIQ;
            for (currentParagraphIQ = closeBracketParagraphIQ; currentParagraphIQ != null; currentParagraphIQ = currentParagraphIQ.PreviousParagraph)
            {
                bool paragraphHasNumberingElement = currentParagraphIQ.Document.NumberingEngine.NumberingElements.ContainsKey(currentParagraphIQ);

                if (paragraphHasNumberingElement)
                {
                    int levelOfCurrentParagraph = GetLevelOfParagraph(currentParagraphIQ);
                    if (levelOfOpenBracket == levelOfCurrentParagraph)
                    {
                        return currentParagraphIQ;
                    }
                }
            }
            return currentParagraphIQ;
        }


        /// <summary>
        /// A paragraph's level is read from IlvlGUI when its NumberingPattern flag is set and from
        /// Ilvl otherwise. The first numbered paragraph at level 0, searching back from and
        /// including the given one, is returned; null means none was found.
        /// </summary>
        private ParagraphIQ GetZeroLevelParagraph(ParagraphIQ paragraph)
        {
            ParagraphIQ currentParagraphIQ;
            for (currentParagraphIQ = paragraph; currentParagraphIQ != null; currentParagraphIQ = currentParagraphIQ.PreviousParagraph)
            {
                bool paragraphHasNumberingElement = currentParagraphIQ.Document.NumberingEngine.NumberingElements.ContainsKey(currentParagraphIQ);

                if (paragraphHasNumberingElement)
                {
                    if (currentParagraphIQ.NumberingPattern)
                    {
                        if (currentParagraphIQ.Document.NumberingEngine.NumberingElements[currentParagraphIQ].IlvlGUI == 0)
                        {
                            return currentParagraphIQ;
                        }
                    }
                    else if (currentParagraphIQ.Document.NumberingEngine.NumberingElements[currentParagraphIQ].Ilvl == 0)
                    {
                        return currentParagraphIQ;
                    }
                }
            }
            return currentParagraphIQ;
        }

        /// <summary>
        /// Both entries are inserted at index 0, close first, so the result reads open then close.
        /// The close is removed first because its index is higher, which keeps indexOfOpenBracket
        /// pointing at the open.
        /// </summary>
        private static void AddAndRemoveMatchingPattern(List<CharacterIQ> sortedPatterns, List<CharacterIQ> matchedPatterns, int indexOfOpenBracket, int indexOfCloseBracket)
        {
            matchedPatterns.Insert(0, sortedPatterns[indexOfCloseBracket]);
            matchedPatterns.Insert(0, sortedPatterns[indexOfOpenBracket]);
            sortedPatterns.RemoveAt(indexOfCloseBracket);
            sortedPatterns.RemoveAt(indexOfOpenBracket);
        }
    
        /// <summary>
        /// Scans backwards from the given index for the bracket character and returns -1 when none
        /// is found. An empty list passes -1 and the loop never runs.
        /// </summary>
        private int GetLastIndexOfOpenBracket(List<CharacterIQ> sortedPatterns, char startCharacter, int indexToSearchFrom)
        {
            for (int index = indexToSearchFrom; index >= 0; index--)
            {
                if (sortedPatterns[index].Character == startCharacter)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gives the level of the nearest numbered paragraph at or before the given one, read the
        /// same way as in GetZeroLevelParagraph. It returns -1 when no earlier paragraph is
        /// numbered.
        /// </summary>
        private int GetLevelOfParagraph(ParagraphIQ paragraphIQ)
        {
            for (ParagraphIQ currentParagraphIQ = paragraphIQ; currentParagraphIQ != null; currentParagraphIQ = currentParagraphIQ.PreviousParagraph)
            {
                
                bool paragraphHasNumberingElement = currentParagraphIQ.Document.NumberingEngine.NumberingElements.ContainsKey(currentParagraphIQ);
                if (paragraphHasNumberingElement)
                {
                    if(currentParagraphIQ.NumberingPattern)
                    {
                        return currentParagraphIQ.Document.NumberingEngine.NumberingElements[currentParagraphIQ].IlvlGUI;
                    }
                    return currentParagraphIQ.Document.NumberingEngine.NumberingElements[currentParagraphIQ].Ilvl;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reads the list two entries at a time as open/close pairs, so it expects the even-length
        /// output of the finder. Each pair becomes one GroupWordsIQ holding the open character's
        /// word and, if different, the close character's word. The selection runs from the open
        /// character index to the close character index.
        /// </summary>
        public List<GroupWordsIQ> GetGroupWords(List<CharacterIQ> patternLocations, Dispatcher dispatcher)
        {            
            List<GroupWordsIQ> groupWordsCollection = new List<GroupWordsIQ>();
            for (int index = 0; index < patternLocations.Count; index += 2)
            {
                CharacterIQ openCharacterIQ = patternLocations[index];
                CharacterIQ closeCharacterIQ = patternLocations[index + 1];
                List<WordIQ> groupWordsSource = new List<WordIQ>();

                WordIQ openCharacterWordIQ = openCharacterIQ.Word;
                WordIQ closeCharacterWordIQ = closeCharacterIQ.Word;
                groupWordsSource.Add(openCharacterWordIQ);
                groupWordsSource.Add(closeCharacterWordIQ);

                GroupWordsIQ groupWordsIQ = null;
                WordIQ previousSourceWord = null;

                // Only two words are visited: the first creates the group and the second is added
                // only when it is a different word, so a hit inside one word yields a one-word
                // group.
                foreach (WordIQ sourceWord in groupWordsSource)
                {
                    if (groupWordsIQ == null)
                    {
                        groupWordsIQ = new GroupWordsIQ(sourceWord, eGroupWordsIQType.NonDelete,dispatcher)
                        {
                            StartingCharIndexToSelect = openCharacterIQ.Position.CharacterIndex,
                            EndingCharIndexToSelect = closeCharacterIQ.Position.CharacterIndex
                        };
                    }
                    else if (previousSourceWord != null && sourceWord != previousSourceWord)
                    {
                        groupWordsIQ.AddWord(sourceWord, eGroupWordsIQType.NonDelete);
                    }
                    previousSourceWord = sourceWord;
                }
                if (groupWordsIQ != null)
                {
                    groupWordsCollection.Add(groupWordsIQ);
                }
            }
            return groupWordsCollection;
        }

        /// <summary>
        /// Searches the Marker as written, then searches alternate spellings of blanks and appends
        /// their hits. An underscore marker is also tried as underlined spaces and, for
        /// single-character or repeatable markers, as underlined tabs. An underlined-space marker
        /// is also tried as underscores.
        /// </summary>
        private List<CharacterIQ> FindIncompleteTermsForFixedPattern(List<ParagraphIQ> paragraphsIQ, DescriptionIQ descriptionIQ,eCompareType compareType)
        {
            List<CharacterIQ> pattern = GetPatternToSearch(descriptionIQ);

            List<CharacterIQ> incompleteTermsForFixedPattern = FindIncompleteTermsForFixedPattern(paragraphsIQ, descriptionIQ, compareType,pattern,false);
            
            if (!PatternContainsUnderscoreAndUnderlinedSpace(pattern))
            {
                if (PatternContainsUnderscore(pattern))
                {
                    ReplaceUnderscoresWithUnerlinedSpaces(pattern);
                    // checkUnderlineAttribute is set here so that, without format matching, an
                    // ordinary space does not count as the underlined space in the pattern.
                    List<CharacterIQ> incompleteUnderlinedSpaces = FindIncompleteTermsForFixedPattern(paragraphsIQ, descriptionIQ,compareType, pattern,true);
                    RemoveTermsThatAreFollowedByControlCharacters(incompleteUnderlinedSpaces);
                    incompleteTermsForFixedPattern.AddRange(incompleteUnderlinedSpaces);


                    // Rebuilt from the description because the list was changed in place to spaces
                    // and no underscores remain for the tab replacement.
                    pattern = GetPatternToSearch(descriptionIQ);
                    bool isCheckingSingleCharacterOrRepeatPatternsIsNeeded = (pattern.Count == 1 || descriptionIQ.IncompleteItem.Repeatable); // To comprimise for the time to run in acceptable time limit we are doing this check for repeating or single character patterns

                    if (isCheckingSingleCharacterOrRepeatPatternsIsNeeded)
                    {
                        ReplaceUnderscoresWithUnderlinedTabs(pattern);
                        List<CharacterIQ> incompleteUnderlinedTabs = FindIncompleteTermsForFixedPattern(paragraphsIQ, descriptionIQ,compareType, pattern, true);

                        incompleteTermsForFixedPattern.AddRange(incompleteUnderlinedTabs);
                    }
                }
                else if (PatternContainsUnderlinedSpaces(pattern))
                {
                    // The underscore spelling needs no underline check, so checkUnderlineAttribute
                    // is false.
                    ReplaceUnderlinedSpacesWithUnderscores(pattern);
                    List<CharacterIQ> incompleteUnderlinedCharacters = FindIncompleteTermsForFixedPattern(paragraphsIQ, descriptionIQ,compareType, pattern,false);

                    incompleteTermsForFixedPattern.AddRange(incompleteUnderlinedCharacters);
                }
            }

            return incompleteTermsForFixedPattern;
        }

        /// <summary>
        /// Works from the end in steps of two so that pairs stay aligned while both entries of a
        /// rejected pair are removed.
        /// </summary>
        private void RemoveTermsThatAreFollowedByControlCharacters(List<CharacterIQ> incompleteUnderlinedSpaces)
        {
            //incompleteUnderlinedSpaces is a list containing collection of character from start and end. Every two adjust items are of interest. 
            for (int currentIndex = incompleteUnderlinedSpaces.Count - 1; currentIndex >= 0; currentIndex-=2)
            {
                CharacterIQ characterIQAtEnd = incompleteUnderlinedSpaces[currentIndex];
                // A hit with no following character is kept.
                if (characterIQAtEnd.NextCharacter != null && characterIQAtEnd.NextCharacter.CharacterType == eCharacterType.ControlCharacter)
                {
                    //remove start and end
                    incompleteUnderlinedSpaces.RemoveAt(currentIndex);
                    incompleteUnderlinedSpaces.RemoveAt(currentIndex - 1);
                }
            }
        }

        /// <summary>
        /// Finds every hit of one pattern spelling. Repeatable markers, and a marker that is a
        /// single space, are widened to two copies of their first character so that runs of at
        /// least two are found. Repeatable markers then use the single-character run scanner, and
        /// all other markers use the sequence scanner.
        /// </summary>
        private List<CharacterIQ> FindIncompleteTermsForFixedPattern(List<ParagraphIQ> paragraphsIQ, DescriptionIQ descriptionIQ,eCompareType compareType,List<CharacterIQ> pattern,bool checkUnderlineAttribute)
        {
            List<CharacterIQ> patternToFindFixedLength = pattern;

            bool checkSingleCharacterOrRepeatingCharacterPattern = descriptionIQ.IncompleteItem.Repeatable;
            if (checkSingleCharacterOrRepeatingCharacterPattern)
            {
                // For example, a repeatable "_" marker is searched as "__", and a repeatable "ab"
                // is searched as "aa".
                patternToFindFixedLength = new List<CharacterIQ>(){pattern[0],pattern[0]};
            }
            else if(PatternASpace(patternToFindFixedLength))
            {
                patternToFindFixedLength = new List<CharacterIQ> { pattern[0], pattern[0] };
            }

            List<WordIQ> termsWithFixedPattern = DocumentIQ.ApplyFilters(paragraphsIQ, patternToFindFixedLength, compareType,false);
            bool checkPunctuationsAsWell = AllCharactersAreTheSamePunctuation(patternToFindFixedLength);
            bool ignorePunctuationsInPattern = ThereAreNoPunctuations(patternToFindFixedLength);
            // Repeated words are dropped only when the pattern has no punctuation or consists of
            // one repeated punctuation mark; for other patterns, duplicates are kept.
            if (ignorePunctuationsInPattern||checkPunctuationsAsWell)
            {
                RemoveDuplicateTerms(termsWithFixedPattern);
            }

            List<CharacterIQ> incompleteTermsForFixedPattern = checkSingleCharacterOrRepeatingCharacterPattern 
                ? GetTermsThatMatchesThePattern(termsWithFixedPattern, patternToFindFixedLength[0], descriptionIQ.IncompleteItem.MatchFormat, checkUnderlineAttribute) 
                : GetTermsThatMatchesThePattern(termsWithFixedPattern, patternToFindFixedLength, descriptionIQ.IncompleteItem.MatchFormat, checkUnderlineAttribute);

            if (checkSingleCharacterOrRepeatingCharacterPattern)
            {
                // The run scanner reports a lone matching character as a pair whose start and end
                // are the same object; such one-character runs are discarded.
                RemoveSingleCharacterTerms(incompleteTermsForFixedPattern);
            }
            return incompleteTermsForFixedPattern;
        }

        /// <summary>
        /// Steps through pairs from the end; a pair whose start and end are the same character is a
        /// run of length one and is removed, end before start.
        /// </summary>
        private void RemoveSingleCharacterTerms(List<CharacterIQ> incompleteTermsForFixedPattern)
        {
            for (int index = incompleteTermsForFixedPattern.Count - 1; index >= 0; index -= 2)
            {
                CharacterIQ endCharacterIQ = incompleteTermsForFixedPattern[index];
                CharacterIQ startCharacterIQ = incompleteTermsForFixedPattern[index - 1];

                if (endCharacterIQ == startCharacterIQ)
                {
                    incompleteTermsForFixedPattern.RemoveAt(index);
                    incompleteTermsForFixedPattern.RemoveAt(index - 1);
                }
            }
        }

        /// <summary>
        /// Converts the Marker text into a new character list on every call. An empty or null
        /// Marker gives an empty list.
        /// </summary>
        public static List<CharacterIQ> GetPatternToSearch(DescriptionIQ descriptionIQ)
        {
            List<CharacterIQ> pattern = new List<CharacterIQ>();
            if (!string.IsNullOrEmpty(descriptionIQ.IncompleteItem.Marker))
            {
                TextExtendedIQ textExtendedIQ = new TextExtendedIQ(descriptionIQ.IncompleteItem.Marker, eCompareTypeSpacesHyphenes.WSpHn);
                return textExtendedIQ.CharacterList;
            }
            return pattern;
        }

        /// <summary>
        /// Matches the pattern character by character across the listed words. The character that
        /// begins the current partial match is tracked, and previousCharacterInText remembers the
        /// last matched character so that adjacency can be tested through NextCharacter. Example:
        /// for "ab" in "ab", 'a' starts the match and is remembered; 'b' completes it and is
        /// adjacent, so the pair (a, b) is recorded.
        /// </summary>
        private List<CharacterIQ> GetTermsThatMatchesThePattern(IEnumerable<WordIQ> incompleteTerms, List<CharacterIQ> pattern, bool matchFormat, bool checkUnderlineAttribute)
        {
            List<CharacterIQ> matchedTerms = new List<CharacterIQ>();
            CharacterIQ previousCharacterInText = null;
            int currentIndexInPattern = 0;
            CharacterIQ firstCharacterOfMatch = null;
            foreach (WordIQ incompleteWord in incompleteTerms)
            {
                foreach (CharacterIQ characterIQ in incompleteWord.CharactersList)
                {
                    CharacterIQ characterFromPattern = pattern[currentIndexInPattern];
                    if (CharacterAttributesAreTheSame(characterFromPattern, characterIQ, matchFormat,checkUnderlineAttribute))
                    {
                        if (currentIndexInPattern == 0)
                        {
                            firstCharacterOfMatch = characterIQ;
                        }

                        currentIndexInPattern++;
                        if (currentIndexInPattern == pattern.Count)
                        {
                            // No remembered character means the match was not broken by a gap (for
                            // example a one-character pattern), so it is recorded directly.
                            if (previousCharacterInText == null)
                            {
                                CharacterIQ lastCharacterOfMatch = characterIQ;
                                matchedTerms.Add(firstCharacterOfMatch);
                                matchedTerms.Add(lastCharacterOfMatch);
                                currentIndexInPattern = 0;
                            }
                            else if (previousCharacterInText.NextCharacter == characterIQ)
                            {
                                CharacterIQ lastCharacterOfMatch = characterIQ;
                                matchedTerms.Add(firstCharacterOfMatch);
                                matchedTerms.Add(lastCharacterOfMatch);
                                currentIndexInPattern = 0;
                                previousCharacterInText = null;
                            }
                            else if (characterIQ.Character == pattern[0].Character)
                            {
                                currentIndexInPattern = 1;
                                firstCharacterOfMatch = characterIQ;
                                previousCharacterInText = characterIQ;
                            }
                            else
                            {
                                currentIndexInPattern = 0;
                                previousCharacterInText = null;
                            }
                        }
                        else if (previousCharacterInText != null&& previousCharacterInText.NextCharacter != characterIQ)
                        {
                            currentIndexInPattern = 1;
                            firstCharacterOfMatch = characterIQ;
                            previousCharacterInText = characterIQ;
                        }
                        else if(previousCharacterInText!= null && previousCharacterInText.NextCharacter == characterIQ)
                        {
                            if (currentIndexInPattern == pattern.Count)
                            {
                                CharacterIQ lastCharacterOfMatch = characterIQ;
                                matchedTerms.Add(firstCharacterOfMatch);
                                matchedTerms.Add(lastCharacterOfMatch);
                                currentIndexInPattern = 0;
                                previousCharacterInText = null;
                            }
                            else
                            {
                                previousCharacterInText = characterIQ;
                            }
                        }
                        else
                        {
                            previousCharacterInText = characterIQ;
                        }
                    }
                    else
                    {
                        // Any mismatch abandons the partial match.
                        currentIndexInPattern = 0;
                        previousCharacterInText = null;
                    }
                }
            }
            return matchedTerms;
        }

        /// <summary>
        /// Reports maximal runs of one character as start/end pairs. The start is added when a
        /// matching character does not follow the last matched one, and the end is added when a run
        /// breaks. Example: "__x_" gives (first _, second _) and (last _, last _); the second pair
        /// is later removed as a one-character run.
        /// </summary>
        private List<CharacterIQ> GetTermsThatMatchesThePattern(IEnumerable<WordIQ> incompleteTerms, CharacterIQ pattern, bool matchFormat, bool checkUnderlineAttribute)
        {
            List<CharacterIQ> matchedTerms = new List<CharacterIQ>();
            CharacterIQ previousCharacterInText = null;
            int currentIndexInPattern = 0;
            foreach (WordIQ incompleteWord in incompleteTerms)
            {
                foreach (CharacterIQ characterIQ in incompleteWord.CharactersList)
                {
 
                    if (CharacterAttributesAreTheSame(pattern, characterIQ, matchFormat,checkUnderlineAttribute))
                    {
                        // A gap while a run is open closes the run at the last matched character
                        // and opens a new one at this character, so the run flag stays at 1.
                        if (previousCharacterInText != null && previousCharacterInText.NextCharacter != characterIQ)
                        {
                            if (currentIndexInPattern == 1)
                            {
                                matchedTerms.Add(previousCharacterInText);
                                matchedTerms.Add(characterIQ);
                                currentIndexInPattern = 1;
                            }
                            else if (currentIndexInPattern == 0)
                            {
                                matchedTerms.Add(characterIQ);
                                currentIndexInPattern++;
                            }
                        }                       
                        else if(previousCharacterInText == null || previousCharacterInText.NextCharacter != characterIQ)
                        {
                            if (currentIndexInPattern == 0)
                            {
                                matchedTerms.Add(characterIQ);
                                currentIndexInPattern++;
                            }
                        }
                        previousCharacterInText = characterIQ;
                    }
                    else if (currentIndexInPattern == 1)
                    {
                        matchedTerms.Add(previousCharacterInText);
                        currentIndexInPattern = 0;
                    }
                }
            }
            // Closes a run that was still open when the input ended, keeping the output paired.
            if (currentIndexInPattern == 1 && previousCharacterInText != null)
            {
                matchedTerms.Add(previousCharacterInText);
            }
            return matchedTerms;
        }


        /// <summary>
        /// True only for a pattern that is exactly one space character.
        /// </summary>
        private bool PatternASpace(List<CharacterIQ> pattern)
        {
            if (pattern.Count == 1 && pattern[0].Character == ' ')
                return true;
            return false;
        }
        /// <summary>
        /// Every entry in the list has been relabelled, so '[' entries get back the first character
        /// of the start pattern and all others get the last character of the end pattern. These are
        /// the characters the finders recorded.
        /// </summary>
        private static void RevertStartingAndEndingCharacters(IEnumerable<CharacterIQ> matchedPatterns, List<CharacterIQ> startPattern, List<CharacterIQ> endPattern)
        {
            foreach (CharacterIQ characterIQ in matchedPatterns)
            {
                characterIQ.Character = characterIQ.Character == '[' ? startPattern[0].Character : endPattern[endPattern.Count - 1].Character;
            }
        }

        /// <summary>
        /// True only when the pattern uses both blank spellings.
        /// </summary>
        private bool PatternContainsUnderscoreAndUnderlinedSpace(IEnumerable<CharacterIQ> pattern)
        {
            return PatternContainsUnderscore(pattern) && PatternContainsUnderlinedSpaces(pattern);
        }

        private bool PatternContainsUnderscore(IEnumerable<CharacterIQ> pattern)
        {
            return pattern.Any(character => character.Character == '_');
        }

        /// <summary>
        /// Only a space with single underline style counts; other underline styles do not.
        /// </summary>
        private bool PatternContainsUnderlinedSpaces(IEnumerable<CharacterIQ> pattern)
        {
            return pattern.Any(character => character.Character == ' ' && 
                                          character.FontUnderlineStyle ==eFontUnderlineStyle.Single);
        }

        /// <summary>
        /// Each underscore becomes a new space character with single underline that copies the
        /// original's effect, style, track changes and field code. The caller's list is changed in
        /// place.
        /// </summary>
        private void ReplaceUnderscoresWithUnerlinedSpaces(List<CharacterIQ> pattern)
        {
            for (int i = pattern.Count - 1; i >= 0; i--)
            {
                if (pattern[i].Character == '_')
                {                    
                    CharacterIQ newCharacterIQ = new CharacterIQ(' ', string.Empty, string.Empty, string.Empty, string.Empty, pattern[i].FontEffect, pattern[i].FontStyle, eFontUnderlineStyle.Single, pattern[i].TrackChanges, pattern[i].FieldCode);

                    pattern.RemoveAt(i);
                    pattern.Insert(i, newCharacterIQ);
                }
            }
        }

        /// <summary>
        /// Inverse of the underscore replacement: each singly underlined space becomes an
        /// underscore with no underline.
        /// </summary>
        private void ReplaceUnderlinedSpacesWithUnderscores(List<CharacterIQ> pattern)
        {
            for (int i = pattern.Count - 1; i >= 0; i--)
            {
                if (pattern[i].Character == ' ' && pattern[i].FontUnderlineStyle == eFontUnderlineStyle.Single)
                {
                    CharacterIQ newCharacterIQ = new CharacterIQ('_', string.Empty, string.Empty, string.Empty, string.Empty, pattern[i].FontEffect, pattern[i].FontStyle, eFontUnderlineStyle.None, pattern[i].TrackChanges, pattern[i].FieldCode);

                    pattern.RemoveAt(i);
                    pattern.Insert(i, newCharacterIQ);
                }
            }
        }

        /// <summary>
        /// Like the underlined-space replacement, but each underscore becomes a tab with single
        /// underline.
        /// </summary>
        private void ReplaceUnderscoresWithUnderlinedTabs(List<CharacterIQ> pattern)
        {
            for (int i = pattern.Count - 1; i >= 0; i--)
            {
                if (pattern[i].Character == '_')
                {
                    CharacterIQ newCharacterIQ = new CharacterIQ('\t', string.Empty, string.Empty, string.Empty, string.Empty, pattern[i].FontEffect, pattern[i].FontStyle, eFontUnderlineStyle.Single, pattern[i].TrackChanges, pattern[i].FieldCode);

                    pattern.RemoveAt(i);
                    pattern.Insert(i, newCharacterIQ);
                }
            }
        }

        /// <summary>
        /// Walks from the end and keeps the first instance seen, which is the last one in list
        /// order. Equality is whatever HashSet uses for WordIQ.
        /// </summary>
        private void RemoveDuplicateTerms(IList<WordIQ> incompleteTerms)
        {
            var hashSetUniqueTerms = new HashSet<WordIQ>();
            for (int i = incompleteTerms.Count - 1; i >= 0; i--)
            {
                if (hashSetUniqueTerms.Contains(incompleteTerms[i]))
                {
                    incompleteTerms.RemoveAt(i);
                }
                else
                {
                    hashSetUniqueTerms.Add(incompleteTerms[i]);
                }
            }
        }

        /// <summary>
        /// Same backward de-duplication for characters; the last instance in list order survives.
        /// </summary>
        private void RemoveDuplicateCharacters(List<CharacterIQ> characterPatterns)
        {
            var hashSetUniqueCharacters = new HashSet<CharacterIQ>();
            for (int i = characterPatterns.Count - 1; i >= 0; i--)
            {                
                if (hashSetUniqueCharacters.Contains(characterPatterns[i]))
                {
                    characterPatterns.RemoveAt(i);
                }
                else
                {
                    hashSetUniqueCharacters.Add(characterPatterns[i]);
                }               
            }
        }

        /// <summary>
        /// An empty pattern gives true.
        /// </summary>
        private bool ThereAreNoPunctuations(IEnumerable<CharacterIQ> pattern)
        {
            return pattern.All(characterIQ => characterIQ.CharacterType != eCharacterType.PunctuationCharacter);
        }

        /// <summary>
        /// True when the pattern is non-empty and every character is punctuation equal to the
        /// first, for example "..."; an empty pattern gives false.
        /// </summary>
        private bool AllCharactersAreTheSamePunctuation(IEnumerable<CharacterIQ> pattern)
        {
            if (!pattern.Any()) return false;
            char firstCharacter = pattern.FirstOrDefault().Character;
            return pattern.All(characterIQ => characterIQ.CharacterType == eCharacterType.PunctuationCharacter && characterIQ.Character == firstCharacter);
        }
    }
}

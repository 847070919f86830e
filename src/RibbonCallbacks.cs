/*
 * Ribbon callback target that shows the incomplete-item menu and inserts a chosen item's marker at
 * the Word selection. Word must be called with the Word application object before MarkIncomplete,
 * because every insertion step reads _wordApp.Selection. The menu window receives this instance as
 * its handler, so a choice made there comes back through MarkIncomplete. An insertion builds the
 * marker as WordML, then places the right space, the marker and the left space at one point in
 * reverse order, and finally moves the caret past all three.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Word;
using Symenex.Helpers;
using Symenex.IncompleteItems.UI;
using Symenex.IncompleteItems.UI.Controls;
using Symenex.IncompleteItems.UI.Helpers;
using Symenex.IQ.Build;
using Symenex.IQ.Build.IncompleteItems.Settings;
using Symenex.IQ.Build.IncompleteItems.Settings.Interfaces;
using Symenex.Load;
using System.Windows;
using Cursor=Symenex.Helpers.Cursor;
using Application=Microsoft.Office.Interop.Word.Application;

namespace Symenex.IncompleteItems
{
    [CreatedBySymenex(Comment = "Library of functions to interact with ribbon")]
    public partial class RibbonCallbacks : IMarkIncompleteHandler
    {
        #region Member Variables

        /// <summary>
        /// Null until Word is called.
        /// </summary>
        private Application _wordApp;

        #endregion

        #region Public Methods

        [CreatedBySymenex( Comment = "Library of functions to interact with ribbon - Constructor")]
        public RibbonCallbacks()
        {
        }

        public void Word(object wordApp)
        {
            // A direct cast, so an object that does not implement the Application interface throws
            // InvalidCastException.
            _wordApp = (Application) wordApp;
        }

        [CreatedBySymenex( Comment = "Show Incomplete Menu")]
        public void ShowIncompleteMenu()
        {
            //Do not try to load settings inside word that actually belong in the word plugin. Word does not reload the plugin
            //We don't really need any other settings. Only the storage from the plugin database.
            var dataSet = new TermDefinitionStorage();
            var fileInfo = TermDefinitionStorage.USER_DATA_STORAGE_FILE;
            // When the storage file is missing, nothing is read and no menu appears.
            if (fileInfo.Exists)
            {
                dataSet.ReadXml(fileInfo.FullName);
                IAdapterFactory adapterFactory = new AdapterFactory(dataSet);
                ISettingsFactory settingsFactory = new SettingsFactory(adapterFactory);
                var settings = settingsFactory.CreateIncompleteItemsSettings();
                var menuWindow = new MarkIncompleteContextMenuWindow(this) { DataContext = settings, WindowStartupLocation = WindowStartupLocation.Manual };
                menuWindow.Show();
            }
        }

        public void MarkIncomplete(IncompleteItem item)
        {
            InsertToDoText(item);
        }

        private void InsertToDoText(IncompleteItem item)
        {
            string leftSpace, rightSpace;
            GetLeftAndRightSpace(out leftSpace, out rightSpace);
            var documentFragment = string.Empty;
            WordXmlDocumentCreator studioGenXmlCreator;
            // With no starting pattern, the fragment is the item's marker, split into runs first
            // if the item is repeatable. Otherwise the fragment is the starting pattern, then a
            // run of three spaces, then the ending pattern.
            if (string.IsNullOrEmpty(item.StartingPattern))
            {
                var marker = item.Marker;
                if (item.Repeatable)
                {
                    marker = MarkerHelper.GetMarkerWithThreeCharactersAsRuns(marker);
                }
                documentFragment = marker;
                studioGenXmlCreator = new WordXmlDocumentCreator(documentFragment);
            }
            else
            {
                // xml:space="preserve" keeps the three spaces between the starting and ending
                // patterns from being collapsed.
                string middleTempMarker = "<w:t xml:space=\"preserve\">   </w:t>";
                middleTempMarker = string.Format("<w:r>{0}</w:r>",middleTempMarker);
                documentFragment = item.StartingPattern + middleTempMarker + item.EndingPattern;
                studioGenXmlCreator = new WordXmlDocumentCreator(documentFragment);
            }
            var xmlDocument = studioGenXmlCreator.GetWordMlXmlDocument();
            // The font is captured before any text changes, so the marker takes the font found at
            // the original caret.
            Font existingFont = _wordApp.Selection.Font;
            // Replaces any selected text with the right space, or with nothing when no space is
            // needed. Each later insertion goes in before this point, so the final text reads left
            // space, marker, right space.
            _wordApp.Selection.Text = rightSpace;
            object collapseDirection = WdCollapseDirection.wdCollapseStart;
            _wordApp.Selection.Collapse(ref collapseDirection);
            object transform = Missing.Value;
            _wordApp.Selection.InsertXML(xmlDocument.InnerXml, ref transform);
            collapseDirection = WdCollapseDirection.wdCollapseStart;
            // After this collapse the selection sits at the start of the inserted marker, which
            // ApplyExistingFontToInsertion relies on.
            _wordApp.Selection.Collapse(ref collapseDirection);
            ApplyExistingFontToInsertion(documentFragment, existingFont);
            _wordApp.Selection.Text = leftSpace;
            collapseDirection = WdCollapseDirection.wdCollapseStart;
            // The caret now sits before the left space, which is the base position
            // SetSelectionAfterInsertedMarker counts from.
            _wordApp.Selection.Collapse(ref collapseDirection);
            SetSelectionAfterInsertedMarker(leftSpace, documentFragment, rightSpace);
        }

        private void ApplyExistingFontToInsertion(string markerToBeInserted, Font font)
        {
            var start = _wordApp.Selection.Start;
            var textExtendedIQ = new TextExtendedIQ(markerToBeInserted, eCompareTypeSpacesHyphenes.TreatAllHyphensAsNonRequired);
            // Relies on the selection being collapsed at the marker's start, before the left space
            // is inserted there.
            var end = textExtendedIQ.CharacterList.Count;
            var range =  _wordApp.Selection.Range;
            range.SetRange(start, start + end);
            // Only the font name is copied to the marker; other font attributes are left as Word
            // sets them.
            range.Font.Name = font.Name;
        }

        private void SetSelectionAfterInsertedMarker(string leftSpace, string markerToBeInserted, string rightSpace)
        {
            var start = _wordApp.Selection.Start;
            var textExtendedIQ = new TextExtendedIQ(markerToBeInserted, eCompareTypeSpacesHyphenes.TreatAllHyphensAsNonRequired);
            var end = textExtendedIQ.CharacterList.Count;
            // With a one-space left, a 3-character marker and a one-space right, the caret lands 5
            // characters past the start, just after the trailing space. With no right space, it
            // lands right after the marker.
            var positionToChange = leftSpace.Length +end+rightSpace.Length;
            var selection = _wordApp.Selection.Range;
            selection.SetRange(start+positionToChange, start + positionToChange);
            selection.Select();
        }

        /// <summary>
        /// Decides the spaces around the marker from the character left of the selection's start
        /// and the one right of its end.
        /// </summary>
        private void GetLeftAndRightSpace(out string leftSpace, out string rightSpace)
        {
            var selection = _wordApp.Selection;
            var leftRange = selection.Range;
            // Math.Max stops the range from starting before the document. At position 0 the left
            // range is empty.
            leftRange.SetRange(Math.Max(selection.Start - 1, 0), selection.Start);
            var rightRange = selection.Range;
            // The right range covers the one character after the selection's end.
            rightRange.SetRange(selection.End, selection.End + 1);
            var cursor = new Cursor(leftRange.Text, rightRange.Text);
            leftSpace = GetLeftSpace(cursor);
            rightSpace = GetRightSpace(cursor);
        }

        private string GetLeftSpace(Cursor cursor)
        {
            var leftSpace = string.Empty;
            // A space is added unless the cursor reports a space or tab, or a left parenthesis, to
            // the left.
            if ((cursor.SpaceOrTabToTheLeft() == false)&& (cursor.PreviousCharacterALeftParen()==false))
            {
                leftSpace = " ";
            }
            return leftSpace;
        }

        private string GetRightSpace(Cursor cursor)
        {
            var rightSpace = string.Empty;
            // A space is added unless the cursor reports a space or tab, an exclamation mark, a
            // period or a right parenthesis to the right.
            if ((cursor.SpaceOrTabToTheRight() == false) && (cursor.NextCharacterAnExclamationMark() == false) && (cursor.NextCharacterAPeriod() == false) && (cursor.NextCharacterARightParen() == false))
            {
                rightSpace = " ";
            }
            return rightSpace;
        }

        public void ResetHelpText()
        {
            // Works on the cached storage instance rather than reading the storage file, and turns
            // every show-help flag back on.
            var dataSet = TermDefinitionStorage.CachedInstance;
            dataSet.SetAllShowHelp(true);
        }
        #endregion
    }
}

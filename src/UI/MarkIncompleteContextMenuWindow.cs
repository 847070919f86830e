/*
 * Shows a WPF window whose list box is rebuilt from the incomplete items of each new DataContext,
 * and hands the item double-clicked to the handler given at construction, then closes. The list
 * stays empty until DataContext is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Symenex.IncompleteItems.UI.Controls;
using Symenex.IQ.Build.IncompleteItems.Settings;
using Symenex.IQ.Build.IncompleteItems.Settings.Interfaces;

namespace Symenex.IncompleteItems.UI
{
    /// <summary>
    /// Lists the incomplete items of its DataContext, an ISettings, and hands the one picked with
    /// a double click to the handler.
    /// </summary>
    public class MarkIncompleteContextMenuWindow : Window
    {
        private readonly IMarkIncompleteHandler _markIncompleteHandler;
        private readonly ListBox _incompleteItemsList = new ListBox();

        public MarkIncompleteContextMenuWindow(IMarkIncompleteHandler markIncompleteHandler)
        {
            _markIncompleteHandler = markIncompleteHandler;
            Title = "Incomplete items";
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = _incompleteItemsList;
            // Each new DataContext must be an ISettings; the list is cleared and filled again on
            // every change.
            DataContextChanged += (sender, e) => ListIncompleteItems((ISettings)e.NewValue);
            _incompleteItemsList.MouseDoubleClick += OnIncompleteItemPicked;
        }

        private void ListIncompleteItems(ISettings settings)
        {
            _incompleteItemsList.Items.Clear();
            foreach (var item in settings.IncompleteItems)
            {
                var text = string.IsNullOrEmpty(item.StartingPattern) ? item.Marker : item.StartingPattern + " " + item.EndingPattern;
                // Tag keeps the item itself, so the double-click handler can pass it on.
                _incompleteItemsList.Items.Add(new ListBoxItem { Content = text, Tag = item });
            }
        }

        private void OnIncompleteItemPicked(object sender, MouseButtonEventArgs e)
        {
            var picked = _incompleteItemsList.SelectedItem as ListBoxItem;
            // With nothing selected a double click does nothing and the window stays open.
            if (picked != null)
            {
                _markIncompleteHandler.MarkIncomplete((IncompleteItem)picked.Tag);
                Close();
            }
        }
    }
}

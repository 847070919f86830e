using Symenex.IQ.Build.IncompleteItems.Settings;

namespace Symenex.IncompleteItems.UI.Controls
{
    /// <summary>
    /// Receives the incomplete item picked in the menu window.
    /// </summary>
    public interface IMarkIncompleteHandler
    {
        void MarkIncomplete(IncompleteItem item);
    }
}

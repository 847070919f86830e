/*
 * Extends the recommended-settings contract with read-only access to an incomplete-items settings
 * object.
 */
using Symenex.IQ.Build.IncompleteItems.Settings.Interfaces;
using Symenex.IQ.Build.SettingsAssistant;

namespace Symenex.IncompleteItems.SettingsAssistant
{
    public interface IIncompleteItemsRecommendedSettings : IRecommendedSettings
    {
        ISettings Settings { get; }
    }
}

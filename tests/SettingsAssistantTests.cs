using System.Linq;
using Symenex.IncompleteItems.SettingsAssistant;
using Symenex.IQ.Build;
using Symenex.IQ.Build.SettingsAssistant;
using Unity;
using Xunit;
using static Symenex.IncompleteItems.Tests.Host;

namespace Symenex.IncompleteItems.Tests
{
    public class SettingsAssistantTests
    {
        private static ISettingsAssistant ResolveAssistant()
        {
            var container = new UnityContainer();
            container.AddExtension(new IncompleteItemsRegistration());
            // Single throws unless the extension registers exactly one assistant.
            return container.ResolveAll<ISettingsAssistant>().Single();
        }

        /// <summary>
        /// Reloads the user data from disk each time, so each assertion sees what the assistant
        /// stored rather than an earlier copy.
        /// </summary>
        private static DataObjectIQ Stored()
        {
            return new DataObjectIQ(TermDefinitionStorage.LoadFromDisk());
        }

        [Fact]
        public void RegisteredAssistantRecommendsTheStoredItemsAndStoresItsFlags()
        {
            StoreUserData(true, false, Marker("[TBD]"), StartAndEnd("{{", "}}"));
            var assistant = ResolveAssistant();
            var dataObjectIQ = Stored();

            Assert.True(assistant.IsRun(dataObjectIQ));
            var recommended = (IIncompleteItemsRecommendedSettings)assistant.Run(dataObjectIQ, null);
            // Items with no Marker contribute their StartingPattern, so the pair shows as '{{'.
            Assert.Equal(new[] { "[TBD]", "{{" }, recommended.Settings.IncompleteItems.Select(item => item.Marker ?? item.StartingPattern));
            // Running alone already stores the done flag, before Finish is called.
            Assert.True(Stored().SettingsAssistantIncompleteItemsDone);
            // Finishing with true stores the assistant as disabled, so it no longer runs.
            recommended.Finish(true);

            Assert.False(Stored().SettingsAssistantEnabled);
            Assert.False(assistant.IsRun(Stored()));
        }

        /// <summary>
        /// Both cases break the enabled-and-not-done condition: the first is disabled, the second
        /// already done.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void AssistantDoesNotRunWhenDisabledOrDone(bool enabled, bool done)
        {
            StoreUserData(enabled, done);

            Assert.False(ResolveAssistant().IsRun(Stored()));
        }

        [Fact]
        public void FinishingWithoutDoNotShowMeAgainKeepsTheAssistantEnabled()
        {
            StoreUserData(true, false);

            ResolveAssistant().Run(Stored(), null).Finish(false);

            Assert.True(Stored().SettingsAssistantEnabled);
        }
    }
}

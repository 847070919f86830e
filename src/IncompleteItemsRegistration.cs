/*
 * A Unity container extension that, once added to a container, registers
 * IncompleteItemsSettingsAssistant as an ISettingsAssistant under the name
 * "IncompleteItemsSettingsAssistant", so it can be resolved by that name.
 */
using Unity;
using Unity.Extension;
using Symenex.IQ.Build;
using Symenex.IQ.Build.SettingsAssistant;
using Symenex.IncompleteItems.SettingsAssistant;

namespace Symenex.IncompleteItems
{
    public class IncompleteItemsRegistration : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Container.RegisterType<ISettingsAssistant, IncompleteItemsSettingsAssistant>("IncompleteItemsSettingsAssistant");
        }
    }
}

/*
 * Exposes one Strings resource instance, created with this object, through a read-only property.
 */
using SocialNetwork.Localization;
namespace SocialNetwork.Localization
{
    public class LocalizedStrings
    {
        private Strings localizedresources = new Strings();

        public Strings LocalizedResources { get { return localizedresources; } }
    }
}

/*
 * Resolves through the Xamarin.Forms effect registry to the platform effect registered under this
 * resolution-group-qualified name.
 */
using Xamarin.Forms;

namespace DravaRo.Client.Effects
{
	public class EntryLineColorEffect : RoutingEffect
    {
		public EntryLineColorEffect() : base($"DravaRo.Client.Effects.{nameof(EntryLineColorEffect)}")
        {
        }
    }
}

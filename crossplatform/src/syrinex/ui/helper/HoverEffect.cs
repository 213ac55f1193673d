/*
 * Defines routing effects for Xamarin.Forms: HoverParentEffect resolves its platform effect by its
 * registered name and carries a settable parent view.
 */
using Xamarin.Forms;


namespace syrinex.ui.helper
{
    public class HoverParentEffect : RoutingEffect
    {
        public View parent { get; set; }

        public HoverParentEffect() : base("efficient.HoverParentEffect")
        {

        }
    }

}

internal class RoutingEffectOne : RoutingEffect
{
    public RoutingEffectOne() : base("")
    {
    }
}

internal class RoutingEffectTwo : RoutingEffect
{
    public RoutingEffectTwo() : base("")
    {
    }
}

/*
 * A routing effect that carries a tooltip string; its constructor resolves the effect by Module.Id
 * and the class name joined with a dot.
 */
using System.Runtime.CompilerServices;
namespace syrinex.ui.helper
{
    public class TooltipEffect : Xamarin.Forms.RoutingEffect
    {
        private string _tooltip;
        public string Tooltip {
            get {
                return _tooltip;
            }
            set {
                _tooltip = value;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TooltipEffect() : base($"{Module.Id}.{nameof(TooltipEffect)}")
        {
        }
    }
}

/*
 * Routing effect that carries a plain IsEditable flag, false by default.
 */
using Xamarin.Forms;

namespace syrinex.ui.helper
{
    public class ComboBoxIsEditableEffect : RoutingEffect
    {
        public bool IsEditable
        {
            get;
            set;
        }

        public ComboBoxIsEditableEffect() : base(Module.ac<string>(-983350191))
        {
        }
    }
}

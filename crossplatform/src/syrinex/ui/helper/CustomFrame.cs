/*
 * Frame subclass that keeps a reference to another view in DependentView.
 */
using Xamarin.Forms;

namespace syrinex.ui.helper
{
    public class CustomFrame : Frame
    {
        /// <summary>
        /// Nothing in this class reads the field; it only stores what the setter receives.
        /// </summary>
        private View _dependentView;

        public View DependentView
        {
            get
            {
                return _dependentView;
            }
            set
            {
                _dependentView = value;
            }
        }
    }
}

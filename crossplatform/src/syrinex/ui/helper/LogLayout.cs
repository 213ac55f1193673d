/*
 * Holds exactly one child, gives it the whole area, and logs every layout and measure pass under a
 * per-instance tag. The tag combines a counter shared by all instances with the automation id, or
 * a fallback string when that is null.
 */
using syrinex.logger;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace syrinex.ui.helper
{
    public class LogLayout : Layout<View>
    {
        private static int iLogLayoutTag = 0;
        private string iTag;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LogLayout()
        {
            // Interlocked keeps the counter unique when instances are created on several threads.
            var tag = System.Threading.Interlocked.Increment(ref iLogLayoutTag);
            var automationid = base.AutomationId ?? Module.q<string>(2072436074);
            iTag = string.Format(Module.v<string>(-714246234), tag, automationid);

        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Zero or several children throw instead of being laid out.
            if (Children.Count != 1) throw new InvalidOperationException(Module.ad<string>(-620545932) + Children.Count);
            var c = Children[0];
            var r = new Rectangle(x, y, width, height);

            Logger.Info3(iTag, string.Format(Module.ab<string>(-653492319), x, y, width, height));
            c.Layout(r);
            Logger.Info3(iTag, string.Format(Module.ad<string>(363007344), x, y, width, height));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var child = Children.FirstOrDefault();
            if (child == null)
                return new SizeRequest(new Size(0, 0));

            // Infinite or NaN constraints become 10000 so the child is measured against a finite
            // size; with no child, the layout requests zero.
            if (double.IsInfinity(widthConstraint) || double.IsNaN(widthConstraint))
                widthConstraint = 10000;
            if (double.IsInfinity(heightConstraint) || double.IsNaN(heightConstraint))
                heightConstraint = 10000;

            var measurement = child.Measure(widthConstraint, heightConstraint);
            Logger.Info3(iTag, string.Format(Module.aa<string>(-948923408), widthConstraint, heightConstraint, measurement));
            return measurement;
        }
    }
}

/*
 * Groups an expiry value, an attempt count, a label and an active flag, with no behavior of its
 * own.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

using Syncfusion.SfDataGrid.XForms;
using Syncfusion.Data;

internal class CachedRecord
{
  internal long Expiry;
  internal int Attempts;
  internal string Label;
  internal bool IsActive;

}

// Compile-only stand-in for the Syncfusion data grid's WPF renderer, which is licensed and not served: the call the
// WPF head (003) makes to register it.
namespace Syncfusion.SfDataGrid.XForms.WPF
{
    public class SfDataGridRenderer
    {
        public static void Init() { }
    }
}

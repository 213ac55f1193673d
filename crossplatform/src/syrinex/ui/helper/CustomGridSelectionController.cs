/*
 * Grid selection controller whose selection-change override has an empty body and never calls the
 * base method, so that handling is skipped.
 */
using Syncfusion.SfDataGrid.XForms;

namespace syrinex.ui.helper
{
	class CustomGridSelectionController : GridSelectionController
    {
        public  CustomGridSelectionController(SfDataGrid grid) : base(grid)
        {
        }

        protected override void OnSelectionChanged(string name, bool selected, bool raiseEvent) {
        }
    }
}

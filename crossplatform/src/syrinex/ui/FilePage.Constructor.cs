/*
 * Constructs the file page, a Grid, by first initializing its components and then applying its
 * styles.
 */
using System.Xml.Serialization;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.Data;
using syrinex.tasks.user;
using syrinex.tasks.code;
using syrinex.tasks.direct;
using syrinex.ui.dialog;
using syrinex.ui.helper;
using syrinex.mls;
using syrinex.mls.extract;
using syrinex.setting;
using syrinex.remote;


namespace syrinex.ui
{
    public partial class FilePage : Grid
    {
        public FilePage()
        {
        	InitializeComponent();

            // Called only after InitializeComponent, so any elements that call creates already
            // exist when the styles are applied.
            InitializeStyles();
        }
    }
}

namespace syrinex.ui {

    public sealed partial class SettingsPage {
    }

}

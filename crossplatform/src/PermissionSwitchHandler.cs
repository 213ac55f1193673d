/*
 * Keeps a photo-upload switch from turning on without photo permission: every switching event is
 * cancelled, and the code sets the switch state itself. Turning it off applies at once. Turning it
 * on checks permission and may ask the user in the app or send them to the system settings. After
 * an in-app request, a callback checks the permission again.
 */
using System;
using syrinex.platform;
using syrinex.resources.all;
using EfficientControls;
using Xamarin.Forms;

internal class PermissionSwitchHandler
{
    private long RepoID;
    private Page fromPage;
    private EfficientControls.Switch upload_enable;
    public PermissionSwitchHandler(long repolocal, EfficientControls.Switch uploadEnable)
    {
        RepoID = repolocal;
        upload_enable = uploadEnable;
        // The page is captured when the handler is built, so alerts show on whichever page was
        // current at that moment.
        fromPage = SyncStatePage.Current;
    }

    /// <summary>
    /// Called when the permission Switch is changed
    /// </summary>
    /// <param name="sender">The Switch</param>
    /// <param name="e">The details of the switch event</param>
    internal async void OnSwitching(object sender, SwitchingEventArgs e)
    {
        // Cancelling stops the user's toggle from applying directly, so only the assignments below
        // change the switch.
        e.Cancel = true;

        if (e.NewValue == false)
        {
            upload_enable.Switched = false;
            return;
        }
        
        switch (PlatformSupport.CheckPhotoPermission())
        {
            case PermissionStatus.HAVE_PERMISSION:
            {
                upload_enable.Switched = true;
                return;
            }
            
            case PermissionStatus.CAN_ASK_IN_APP:
            {
                var answer = await fromPage.DisplayAlert(Language.repo_permissionReq, Language.repo_permissionReqReasonFS, Language.repo_permissionReqOkBtn, Language.dlgCancel);
                if (answer == true)
                {
                    PlatformSupport.ObtainPhotoPermission(new Action(UpdateSwitchFromPermission));
                    return;
                }
                // If the user declines, nothing is assigned, so the cancelled switch stays off.
                break;
            }
            
            default:
            {
                var answer = await fromPage.DisplayAlert(Language.err, Language.repo_permPermanentFS, Language.repo_permissionReqOkBtn, Language.dlgCancel);
                if (answer == true)
                {
                    PlatformSupport.OpenAppPermissionSettings();
                    return;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Runs as the callback for ObtainPhotoPermission and turns the switch on only if permission is
    /// now held.
    /// </summary>
    private void UpdateSwitchFromPermission()
    {
        if (PlatformSupport.CheckPhotoPermission() == PermissionStatus.HAVE_PERMISSION)
        {
            upload_enable.Switched = true;
        }
    }
}

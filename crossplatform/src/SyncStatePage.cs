/*
 * Hosts a MainShellLayout as the content of a Xamarin.Forms page with no navigation bar, and
 * forwards title, navigation, menu-icon, overlay and theme requests to it. Each constructed page
 * becomes the static Current, which ShowViewOnce uses to reach the layout without an instance. A
 * process-wide counter acts as a block: once ShowViewOnce has pushed its view, the counter is
 * nonzero and the gated methods, including the back handler, stop changing the layout. The state,
 * size, theme and interactivity calls still pass through.
 */
using System;

internal class SyncStatePage : Xamarin.Forms.ContentPage {
    
    /// <summary>
    /// Set by each constructor call, so it refers to the most recently created page; it is null
    /// until the first one exists.
    /// </summary>
    private static SyncStatePage current;
    
    /// <summary>
    /// Shared by all pages: zero means unblocked, and any other value makes the gated methods
    /// return early. It is read with CompareExchange(ref x, 0, 0), which swaps 0 for 0 and so
    /// returns the current value atomically without changing it.
    /// </summary>
    private static long blockingViewCount;
    
    private MainShellLayout layout;
    
    internal static SyncStatePage Current {
        get {
            return current;
        }
        private set {
            current = value;
        }
    }
    
    internal SyncStatePage(System.Action callback) {
        this.layout = new MainShellLayout(callback);
        this.Content = this.layout;
        Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
        SyncStatePage.Current = this;
    }
    
    internal double GetViewWidth() {
        return this.layout.GetLayoutWidth();
    }
    
    internal double GetViewHeight() {
        return this.layout.GetLayoutHeight();
    }
    
    internal void ShowMessage(string title) {
        if ((System.Threading.Interlocked.CompareExchange(ref blockingViewCount, 0, 0) != 0)) {
            return;
        }
        this.layout.SetTitle(title);
    }
    
    internal void ShowView(Xamarin.Forms.View view, bool pinned) {
        if ((System.Threading.Interlocked.CompareExchange(ref blockingViewCount, 0, 0) != 0)) {
            return;
        }
        this.layout.PushPinnedPage(view, pinned);
    }
    
    internal void AddView(Xamarin.Forms.View view) {
        if ((System.Threading.Interlocked.CompareExchange(ref blockingViewCount, 0, 0) != 0)) {
            return;
        }
        this.layout.PushPage(view);
    }
    
    internal void Back() {
        if ((System.Threading.Interlocked.CompareExchange(ref blockingViewCount, 0, 0) != 0)) {
            return;
        }
        this.layout.PopPage();
    }
    
    internal void Hide() {
        if ((System.Threading.Interlocked.CompareExchange(ref blockingViewCount, 0, 0) != 0)) {
            return;
        }
        this.layout.DisableMenuIcon();
    }
    
    internal void Show() {
        if ((System.Threading.Interlocked.CompareExchange(ref blockingViewCount, 0, 0) != 0)) {
            return;
        }
        this.layout.EnableMenuIcon();
    }
    
    internal void ForceFullscreenOn() {
        if ((System.Threading.Interlocked.CompareExchange(ref blockingViewCount, 0, 0) != 0)) {
            return;
        }
        this.layout.ShowOverlay();
    }
    
    internal void ForceFullscreenOff() {
        if ((System.Threading.Interlocked.CompareExchange(ref blockingViewCount, 0, 0) != 0)) {
            return;
        }
        this.layout.HideOverlay();
    }
    
    internal bool IsSyncing() {
        return this.layout.IsOverlayShown();
    }
    
    /// <summary>
    /// The offsets 2 and 3 are passed to the layout as they are; these calls and SetState are not
    /// gated by the counter.
    /// </summary>
    internal void ShowSyncingState() {
        this.layout.SetMenuToggleOffset(2);
    }
    
    internal void ShowErrorState() {
        this.layout.SetMenuToggleOffset(3);
    }
    
    internal void SetState(int state) {
        this.layout.SetMenuToggleSpacing(state);
    }
    
    internal static void ShowViewOnce(Xamarin.Forms.View view) {
        MainShellLayout shellLayout = SyncStatePage.Current?.layout;
        if ((shellLayout == null)) {
            return;
        }
        // Only the caller that moves the count from 0 to 1 pushes the view; later callers just
        // raise the count.
        long count = System.Threading.Interlocked.Increment(ref blockingViewCount);
        if ((count != 1)) {
            // If increments wrap to a negative value, the count is reset to 1000 so it cannot
            // climb back through zero.
            if ((count < 0)) {
                System.Threading.Interlocked.Exchange(ref blockingViewCount, 1000);
            }
            return;
        }
        // This goes straight to the layout rather than through ShowView, which would now return
        // early because the count is 1.
        shellLayout.PushPinnedPage(view, false);
        shellLayout.UpdateMenuMode(true);
    }
    
    /// <summary>
    /// Returning true tells Xamarin.Forms the press was handled; false, when blocked, when the menu
    /// icon is disabled or when PopPage throws InvalidOperationException, keeps the default
    /// behaviour.
    /// </summary>
    protected override bool OnBackButtonPressed() {
        if ((System.Threading.Interlocked.CompareExchange(ref blockingViewCount, 0, 0) != 0)) {
            return false;
        }
        if ((this.layout.IsMenuIconDisabled() != false)) {
            return false;
        }
        try {
            this.layout.PopPage();
            return true;
        }
        catch (System.InvalidOperationException) {
            return false;
        }
    }
    
    internal void Refresh() {
        this.layout.ApplyTheme();
    }
    
    internal void SetInteractive(bool interactive) {
        this.layout.UpdateMenuMode(interactive);
    }
}

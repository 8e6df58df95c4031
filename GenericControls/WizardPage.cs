/*
 * A leaf page of the wizard tree whose key control is a clickable Label carrying KeyText.
 * Navigation goes through switchTo: it asks this page's PageLeaving handlers, picks a target, asks
 * the target's PageEntering handlers and then has Root go to the target. OnNext, OnBack and OnJump
 * differ only in how they choose the target. Cancel and Finish set closing flags on Root before
 * asking it to close, and return to this page when closing is declined. Entering and leaving
 * switch the status between Selected and Selectable, which restyles the Label.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls;

public class WizardPage : WizardComponent, IWizardPage, IWizardPageMouseInfo, IWizardPageBuddy
{
    public WizardPage()
    {
        KeyControl = new Label
        {
            Margin = new System.Windows.Thickness(10, 0, 0, 0),
            Foreground = Palette[NavigationStatus.Selectable],
            Background = PaletteBackground[NavigationStatus.Selectable],
            FontSize = 12,
            FontWeight = System.Windows.FontWeights.Normal,
            Padding = new System.Windows.Thickness(14, 2, 2, 2)
        };
        // Clicking the label asks Root for this page; Dispose removes this handler again.
        KeyControl.MouseLeftButtonDown += page_MouseLeftButtonDown;
    }

    public override void Dispose()
    {
        if (KeyControl != null) 
            KeyControl.MouseLeftButtonDown -= page_MouseLeftButtonDown;
        KeyControl = null;
        base.Dispose();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }
    protected override bool setKey(string s)
    {
        // Runs whenever KeyText is set and copies the key into the label made by the constructor.
        if (!base.setKey(s)) return false;
        (KeyControl as Label).Content = KeyText;
        return true;
    }

    void page_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args)
    {
        // Clicks on the page that is already selected are ignored. Failures in requestPage,
        // including a null Root, are swallowed.
        if (args.ChangedButton != System.Windows.Input.MouseButton.Left || Status == NavigationStatus.Selected) return;
        try { Root.requestPage(this); }
        catch { }
    }

    public override NavigationStatus Status
    {
        get => base.Status;
        set
        {
            base.Status = value;
            // Every status change restyles the key control immediately.
            updateKeyControl();
        }
    }
    public string Title { get; protected set; }
    public string Subtitle { get; protected set; }

    public virtual bool canFinalize => true;
    public virtual bool canCancel => true;

    public virtual string FinalizeButtonText => Properties.Resources.btnFinalizeText;
    protected bool switchTo(Func<IWizardComponent, IWizardPage> getTarget)
    {
        try
        {
            // A PageLeaving handler that returns false cancels the move.
            if (!OnPageLeaving()) return false;
            IWizardPage target = getTarget(this);
            // A missing or unselectable target is replaced by the next page, so a Back with
            // nothing selectable behind it moves forward instead.
            if (target == null || target.Status != NavigationStatus.Selectable) target = getNext(this);
            // A non-null target can veto the move through its OnPageEntering. A null target is
            // still passed to Root.gotoPage, and its result is returned.
            return target != null && !target.OnPageEntering() ? false : Root.gotoPage(target);
        }
        catch { }
        // Any exception during the switch ends up here as false.
        return false;
    }

    public virtual bool OnNext() => this.switchTo(getNext);
    public virtual bool OnBack() => switchTo(getBack);

    public virtual bool OnCancel()
    {
        try
        {
            // isClosing stays true only for the duration of this call; the finally block resets it
            // on every path while Root is reachable.
            Root.isClosing = true;
            // askForSave is true unless the wizard is on its first page, and it is computed again
            // after the leaving handlers have run.
            Root.askForSave = !Root.isFirstPage;
            if (!OnPageLeaving()) return false;
            Root.askForSave = !Root.isFirstPage;
            OnPageLeave();
            // If Root declines to close, the wizard goes back to this page, and the method still
            // reports true.
            if (!Root.close())
                Root.gotoPage(this);
            return true;
        }
        catch { }
        finally { if (Root != null) Root.isClosing = false; }
        return false;
    }

    public virtual bool OnFinish()
    {
        try
        {
            Root.isClosing = true;
            if (!OnPageLeaving()) return false;
            OnPageLeave();
            // Unlike Cancel, Finish sets saveAtCancel and clears askForSave before calling
            // Root.close.
            Root.saveAtCancel = true;
            Root.askForSave = false;
            if (!Root.close())
                Root.gotoPage(this);
            return true;
        }
        catch { }
        finally { if (Root != null) Root.isClosing = false; }
        return false;
    }

    public virtual bool OnFlush() => true;

    public virtual bool OnJump(IWizardPage target)
    {
        // The page is looked up again through Root by the target's runtime type, so the page
        // reached is whichever one Root finds for that type.
        return target == null || target.Status != NavigationStatus.Selectable
            ? false
            : this.switchTo(p => Root.findPageOfType(target.GetType()));
    }

    public class NavigationEventArgs(IWizardPage p) : EventArgs
    {
        public virtual IWizardPage TargetPage { get; private set; } = p;
    }

    public delegate void NavigationEventHandler(object sender, NavigationEventArgs e);
    public event NavigationEventHandler PageEnter;
    public event NavigationEventHandler PageLeave;
    protected void NotifyPageEnter()
    {
        if (PageEnter != null)
            PageEnter(this, new NavigationEventArgs(this));

    }
    protected void NotifyPageLeave()
    {
        if (PageLeave != null)
            PageLeave(this, new NavigationEventArgs(this));
    }
    public virtual void OnPageEnter()
    {
        // Setting Selected makes the label bold and shaded before the PageEnter handlers run.
        Status = NavigationStatus.Selected;
        NotifyPageEnter();
    }
    public virtual void OnPageLeave()
    {
        Status = NavigationStatus.Selectable;
        NotifyPageLeave();
    }

    public delegate bool NavigationQueryEventHandler(object sender, NavigationEventArgs e);
    public event NavigationQueryEventHandler PageEntering;
    public event NavigationQueryEventHandler PageLeaving;
    /// <summary>
    /// When several handlers are attached, a multicast delegate returns only the last handler's
    /// result, so that handler decides.
    /// </summary>
    protected bool QueryPageEnter() => PageEntering == null || PageEntering(this, new NavigationEventArgs(this));
    protected bool QueryPageLeave() => PageLeaving == null || PageLeaving(this, new NavigationEventArgs(this));
    public virtual bool OnPageEntering() => QueryPageEnter();
    public virtual bool OnPageLeaving() => QueryPageLeave();
    public virtual object getMouseInfo(System.Drawing.Point at) => null;
    public virtual bool hasMouseInfo => false;
    /// <summary>
    /// By default every configuration mode maps to this page's own type.
    /// </summary>
    public virtual Type Buddy(IWizardConfigMode configMode) => this.GetType();
    protected void SetWizardButtons(bool enable)
    {
        Wizard root = this.findWizard();
        // BeginInvoke posts the change to the wizard's dispatcher and returns at once; with no
        // Wizard ancestor nothing happens.
        root?.Dispatcher.BeginInvoke(() => root.SetButtonsInvoked(enable));
    }

    protected void SetWizardNextButton(bool enable)
    {
        Wizard root = this.findWizard();
        root?.Dispatcher.BeginInvoke(() => root.nextButton.IsEnabled = enable);
    }

    Wizard findWizard()
    {
        // The search starts at the parent, so a page is never its own wizard.
        IWizardComponent wc = Ancestor;
        for (; wc != null; wc = wc.Ancestor)
            if (wc is Wizard)
                break;
        return wc as Wizard;
    }
}

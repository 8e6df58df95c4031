/*
 * Groups wizard components under one collapsible Expander entry and acts as a branch in the
 * wizard's navigation tree. The constructor takes over the child list, makes itself each child's
 * Ancestor and places the children's key controls inside the Expander. Its status is derived from
 * the children. Next and back searches run through the children in order, descend into nested
 * catalogs and hand off to the Ancestor when the list is exhausted. Page lookups, key control
 * updates, final initialisation and disposal are forwarded to every child.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls;

public class WizardCatalog : WizardComponent, IWizardCatalog
{
    List<IWizardComponent> _descendants = [];
    public virtual List<IWizardComponent> Descendants
    {
        get => _descendants;
        private set
        {
            // Replacing the list disposes and clears the old children first; a null value leaves
            // the now empty list in place.
            foreach (IWizardComponent wc in _descendants)
                wc.Dispose();
            _descendants.Clear();
            if (value != null)
                _descendants = value;
        }
    }

    public WizardCatalog(string key, List<IWizardComponent> descendants)
    {
        KeyText = key;
        this.Descendants = descendants;
        KeyControl = new Expander()
        {
            Header = key,
            Margin = new Thickness(3, 3, 3, 3),
            FontSize = 12,
            Foreground = Palette[NavigationStatus.Selectable],
            Background = PaletteBackground[NavigationStatus.Selectable],
            IsExpanded = false
        };
        // A lone child's key control becomes the Expander content directly, with no StackPanel;
        // Dispose relies on this when it looks for a panel.
        if (1 == this.Descendants.Count)
        {
            this.Descendants[0].Ancestor = this;
            (KeyControl as Expander).Content = (this.Descendants[0] as WizardComponent).KeyControl;
        }
        else
        {
            StackPanel panel = new()
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(-5, 0, -5, 0)
            };
            (KeyControl as Expander).Content = panel;
            foreach (IWizardComponent wc in this.Descendants)
            {
                wc.Ancestor = this;
                panel.Children.Add((wc as WizardComponent).KeyControl);
            }
        }
    }

    public override NavigationStatus Status
    {
        get
        {
            // The result is the highest child status in enum order, or Inactive when there are no
            // children; the value stored by the base setter is not read here.
            NavigationStatus maxStatus = NavigationStatus.Inactive;
            foreach (IWizardNavigation navigateObject in Descendants)
                if (maxStatus < navigateObject.Status)
                    maxStatus = navigateObject.Status;
            return maxStatus;
        }
    }

    public override IWizardPage getNext(IWizardComponent Of)
    {
        // When Of is not a child, for example when a parent catalog passes itself in, IndexOf
        // gives -1 and the search starts at the first child.
        int i = Descendants.IndexOf(Of);
        for (i = i + 1; i < Descendants.Count; i++)
        {
            // A nested catalog is entered from its start whatever its own status is. If it holds
            // nothing selectable, its fallback asks this catalog to continue after it.
            if (Descendants[i] is IWizardCatalog)
                return (Descendants[i] as IWizardCatalog).getNext(this);
            // Pages that are not Selectable are skipped.
            if (Descendants[i] is IWizardPage && (Descendants[i] as IWizardPage).Status == NavigationStatus.Selectable)
                return Descendants[i] as IWizardPage;
        }
        // Nothing is left here, so the Ancestor is asked to continue after this catalog; with no
        // navigating Ancestor the result is null.
        return base.getNext(this);
    }

    public override IWizardPage getBack(IWizardComponent Of)
    {
        int i = Descendants.IndexOf(Of);
        // An unknown Of starts the backward search past the last child, so the last child is tried
        // first.
        if (i == -1) i = Descendants.Count;
        for (i = i - 1; i >= 0; i--)
        {
            if (Descendants[i] is IWizardCatalog)
                return (Descendants[i] as IWizardCatalog).getBack(this);
            if (Descendants[i] is IWizardPage && (Descendants[i] as IWizardPage).Status == NavigationStatus.Selectable)
                return Descendants[i] as IWizardPage;
        }
        return base.getBack(this);
    }

    public IWizardPage findPageOfControl(object sender)
    {
        foreach (IWizardComponent wc in Descendants)
        {
            // The search is depth-first, and the first child that reports a match wins.
            IWizardPage res = ((IWizardNavigation)wc).findPageOfControl(sender);
            if (res != null)
                return res;
        }
        return null;
    }

    public IWizardPage findPageOfType(Type type)
    {
        foreach (IWizardComponent wc in Descendants)
        {
            IWizardPage res = ((IWizardNavigation)wc).findPageOfType(type);
            if (res != null)
                return res;
        }
        return null;
    }

    public override void updateKeyControl()
    {
        base.updateKeyControl();
        foreach (IWizardComponent wc in Descendants)
        {
            ((IWizardNavigation)wc).updateKeyControl();
        }
    }

    public override void finalInitialisation()
    {
        foreach (IWizardComponent wc in Descendants)
            wc.finalInitialisation();
    }

    public override void Dispose()
    {
        // A panel exists only with several children. In the single-child case panel is null and
        // the child is only disposed.
        StackPanel panel = (KeyControl as Expander).Content as StackPanel;
        foreach (IWizardComponent wc in Descendants)
        {
            if (panel != null)
                panel.Children.Remove((wc as WizardComponent).KeyControl);
            wc.Dispose();
        }
        Descendants.Clear();
        KeyControl = null;
        // The base call clears Ancestor.
        base.Dispose();
    }
}

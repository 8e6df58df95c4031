/*
 * Base for every node of the wizard navigation tree, pages and catalogs alike. Each node holds its
 * parent in Ancestor, a key control shown in the navigation list, and a status. updateKeyControl
 * turns that status into visibility, colours and weight, using two palettes shared by all nodes.
 * By default getNext and getBack are handed up to the Ancestor, and Root climbs the Ancestor links
 * to the topmost node.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls;

public abstract class WizardComponent : UserControl, IWizardComponent, IWizardNavigation
{
    public IWizardComponent Ancestor { get; set; }
    string key;
    public string KeyText
    {
        get => key;
        // Goes through the virtual setKey so that a derived class can mirror the text on its key
        // control.
        protected set => setKey(value);
    }

    protected virtual bool setKey(string s)
    {
        key = s;
        return true;
    }
    /// <summary>
    /// Static, so every component shares these brushes, and a changed entry affects every node the
    /// next time it updates its key control.
    /// </summary>
    public static Dictionary<NavigationStatus, Brush> Palette = new()
    {
        [NavigationStatus.Inactive] = new SolidColorBrush(Color.FromRgb(214, 214, 217)),                         // light grey
        [NavigationStatus.NotSelectable] = new SolidColorBrush(Color.FromRgb(119, 120, 122)),                    // grey
        [NavigationStatus.Selectable] = new SolidColorBrush(Color.FromRgb(84, 85, 90)),
        [NavigationStatus.Selected] = new SolidColorBrush(Colors.White)                                        // white
    };
    public static Dictionary<NavigationStatus, Brush> PaletteBackground = new()
    {
        [NavigationStatus.Inactive] = new SolidColorBrush(Colors.Transparent),
        [NavigationStatus.NotSelectable] = new SolidColorBrush(Color.FromRgb(214, 214, 217)),
        [NavigationStatus.Selectable] = new SolidColorBrush(Colors.Transparent),
        [NavigationStatus.Selected] = new SolidColorBrush(Color.FromRgb(119, 120, 122))
    };

    protected WizardComponent()
    {
        // This runs the virtual Status setter before a derived constructor has created KeyControl,
        // which is why updateKeyControl returns early when KeyControl is null.
        Status = NavigationStatus.Selectable;
    }

    public virtual void finalInitialisation()
    {
    }

    public virtual void Dispose()
    {
        Ancestor = null;
    }
    public Control KeyControl { get; protected set; }

    public virtual NavigationStatus Status { get; set; }

    public virtual IWizardPage getNext(IWizardComponent wc)
    {
        IWizardNavigation nav = Ancestor as IWizardNavigation;
        // The wc argument is not used; this node passes itself so the Ancestor continues from its
        // position.
        return nav?.getNext(this);
    }

    public virtual IWizardPage getBack(IWizardComponent wc)
    {
        IWizardNavigation nav = Ancestor as IWizardNavigation;
        return nav?.getBack(this);
    }

    public IWizard Root
    {
        get
        {
            // Returns the topmost node only if it implements IWizard, otherwise null; a detached
            // node is its own top.
            for (IWizardComponent Ihm = this; Ihm != null; Ihm = Ihm.Ancestor)
                if (Ihm.Ancestor == null)
                    return Ihm as IWizard;
            return null;
        }
    }

    public IWizardPage findPageOfControl(object sender)
    {
        // Matches only when sender is this node's own key control, and only pages can be returned.
        return KeyControl != sender ? null : this as IWizardPage;
    }

    public IWizardPage findPageOfType(Type type)
    {
        // Matches when this node's runtime type is the given type, derives from it or implements
        // it.
        return !type.IsAssignableFrom(GetType()) ? null : this as IWizardPage;
    }

    public virtual void updateKeyControl()
    {
        if (KeyControl == null) return;
        switch (Status)
        {
            // Inactive hides the entry entirely and leaves its other styling as it was.
            case NavigationStatus.Inactive:
                KeyControl.Visibility = System.Windows.Visibility.Collapsed;
                return;
            case NavigationStatus.NotSelectable:
                KeyControl.Visibility = System.Windows.Visibility.Visible;
                KeyControl.Foreground = Palette[Status];
                KeyControl.Background = PaletteBackground[Status];
                KeyControl.FontWeight = System.Windows.FontWeights.Normal;
                break;
            default:
                KeyControl.Visibility = System.Windows.Visibility.Visible;
                KeyControl.Foreground = Palette[Status];
                // The grey selected background applies only to Label key controls, that is pages;
                // a selected Expander keeps the transparent background.
                KeyControl.Background = Status == NavigationStatus.Selected && KeyControl is Label ? PaletteBackground[NavigationStatus.Selected] : PaletteBackground[NavigationStatus.Selectable];
                KeyControl.FontWeight = Status == NavigationStatus.Selected ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
                break;
        }
    }
}

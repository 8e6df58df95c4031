/*
 * Declares contracts shared by the wizard and selection controls: index-based selection, mapping
 * between visual and data items, wizard master and configuration mode data, page navigation, mouse
 * info, an early left-button event, z-order and layout notifications, and attach and detach hooks
 * for WPF and Windows Forms hosting. Only interfaces and one status enum are declared here, so the
 * behaviour lives in the implementers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    /*  IndexableItemSelector
     * 
     */
    public interface IndexableItemSelector<IndexType> 
    {
        IndexType Unselected { get; }
        IndexType SelectedIndex { get; set; }
        IndexType GetIndex(object item);
        object GetItem(IndexType item, Type targetType);
        /// <summary>
        /// IndexType has no constraint, so == cannot be applied to it in generic code; implementers
        /// define index equality here instead.
        /// </summary>
        bool SameIndex(IndexType i1, IndexType i2);
        IList<IndexType> SelectedIndices { get; set; }
    }

    /// <summary>
    /// The Visual constraint limits view items to WPF visuals; GetDataItem maps such a view item
    /// back to its data item, with targetType passed along.
    /// </summary>
    public interface ItemView<ViewType> where ViewType : Visual
    {
        ViewType GetViewItemUnderCursor();
        ViewType GetViewItem(object item);
        object GetDataItem(ViewType viewItem, Type targetType);
    }

    public interface IWizardMaster{
        List<MenuDscr> Menu(int Mode);
        object LogoFile { get; }
        object KeyBackgroundFile { get; }
    };

    public interface IWizardConfigMode{
        string ConfigName { get; }
        object Image { get; }
    }

    /*  Navigation
     * 
     */
    public enum NavigationStatus { Inactive, NotSelectable, Selectable, Selected, /* states the TMEM configurator names */ ALL, Accessible, Active, Available, Blocked, CanAdvance, Completed, Disabled, Done, Editing, Enabled, Excluded, FINAL_ADJUSTMENT, FINISHED, FinishedIncomplete, Forbidden, Forward, Hidden, Hide, INVALID, Invisible, Locked, NotReady, NotSpecified, Optional, Passed, Permanent, Ready, Set_Active, Skip, Skipped, Started, Visited, VisitedDropped, needsUserInput, ok, unreachable, valid }

    public interface IWizardNavigation
    {
        NavigationStatus Status { get; set; }
        IWizard Root { get; }
        System.Windows.Controls.Control KeyControl { get; }
        IWizardPage getNext(IWizardComponent Of);
        IWizardPage getBack(IWizardComponent Of);
        IWizardPage findPageOfControl(object sender);
        IWizardPage findPageOfType(Type type);
        void updateKeyControl();
    }

    public interface IWizardPageMouseInfo {
        /// <summary>
        /// Fully qualified because both System.Drawing and System.Windows are imported and each
        /// defines a Point; this one is the System.Drawing struct.
        /// </summary>
        object getMouseInfo(System.Drawing.Point at);
        bool hasMouseInfo { get; }
    }

  

    public interface PrePreviewLeftButtonOwner
    {
        event MouseButtonEventHandler PrePreviewMouseLeftButtonDown;
    }
    /*  IControlUpdateZOrder 
     *  
     */
    public interface IControlUpdateZOrder { void UpdateControlsZOrder(); }

    /// <summary>
    /// Layout
    /// </summary>
    public interface ILayoutChanged
    {
        event EventHandler LayoutChanged;
    }


    public interface IWPFControlForHost
    {
        void OnAttached(WPFHostControl wrapper);
        void OnDetached(WPFHostControl wrapper);
    }

    public interface IHostAttachment
    {
        /// <summary>
        /// Takes a Windows Forms control, whereas IWPFControlForHost receives the WPFHostControl
        /// wrapper itself.
        /// </summary>
        void OnAttached(System.Windows.Forms.Control wrapper);
        void OnDetached(System.Windows.Forms.Control wrapper);
    }
}

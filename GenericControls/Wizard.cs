using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SmartFrame.WPF.Controls.Behaviours;
using System.Windows;
using SmartFrame.Basic;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// The object that wants to use the IWizard defines the interface it needs.
    /// An (internal) implementation class should implement that interface.
    /// If necessary (and/or sensible) several other implementations can be set up to solve the same basic need.
    /// </summary>
    public interface IWizard : IWizardCatalog,IWizardComponent,IDisposable,IWizardNavigation
    {
        void openPage(IWizardPage target);
        void closePage(IWizardPage target);
        bool requestPage(IWizardPage target);
        bool gotoPage(IWizardPage target);
        bool flushCurrentPage();
        bool close();
        bool saveAtCancel { get; set; }
        bool askForSave { get; set; }
        bool isFirstPage { get; set; }
        bool isAppDown { get; set; }
        bool isClosing { get; set; }
        void RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands type, string description);
        IWizardMaster Master { get;  }
        IWizardConfigMode ConfigMode { get; }
    }

    /// <summary>
    /// IDisposable also arrives through IWizardComponent. Listing it again adds no member.
    /// </summary>
    public interface IWizardCatalog : IWizardComponent, IDisposable, IWizardNavigation
    {
        List<IWizardComponent> Descendants { get; }
    }

    /// <summary>
    /// A page is itself an IWizardNavigation, so it answers getNext/getBack and Root like the
    /// wizard does.
    /// </summary>
    public interface IWizardPage : IWizardComponent,IDisposable, IWizardNavigation, IWizardPageMouseInfo, IWizardPageBuddy
    {
        string Title { get; }
        string Subtitle { get; }
        string FinalizeButtonText { get; }
        bool canFinalize { get; }
        bool canCancel { get; }
        bool OnNext();
        bool OnBack();
        bool OnCancel();
        bool OnFinish();
        bool OnFlush();
        bool OnJump(IWizardPage target);
        /// <summary>
        /// OnPageEntering and OnPageLeaving return bool while OnPageEnter and OnPageLeave return
        /// nothing. Only the first pair can report refusal to the caller.
        /// </summary>
        bool OnPageEntering();
        void OnPageEnter();
        bool OnPageLeaving();
        void OnPageLeave();
    }




    public interface IWizardPageBuddy
    {
        /// <summary>
        /// Returns a Type, not an instance, and may differ per configuration mode. The caller
        /// creates the object.
        /// </summary>
        Type Buddy(IWizardConfigMode configMode);
    }
}

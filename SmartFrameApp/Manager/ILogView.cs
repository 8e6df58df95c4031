/*
 * Contract for a disposable log window. It covers visibility, show, hide and select, a current
 * SwitchLevel, untyped settings, and view or settings refresh.
 */
using System;
using SmartFrame.App.View;

namespace SmartFrame.App.Manager
{
    public interface ILogView : IDisposable
    {
        bool IsVisible { get; }
        object Settings { get; set; }
        SmartFrameForm Form { get; }
        SwitchLevel CurrentLevel { get; set; }

        void Show();
        void Hide();
        void Select();

        void UpdateView();
        void UpdateSettings();
    }
}

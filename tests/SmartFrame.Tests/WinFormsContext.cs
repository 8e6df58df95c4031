using System.Windows.Forms;

namespace SmartFrame.Tests
{
    /// <summary>
    /// The tests have no UI thread. Mono gives every thread that makes a control a WinForms context, and all
    /// of them post to the thread that made the first control of the run, which runs no message loop here:
    /// a BackgroundWorker started under it never ends (its completion and IsBusy = false are never run), and
    /// whether the test's own thread happens to be that thread decides whether a test hangs. So controls made
    /// in the tests install no context; workers post their completion to the pool.
    /// </summary>
    static class WinFormsContext
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void DoNotInstall() => WindowsFormsSynchronizationContext.AutoInstall = false;
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// net48 lacks the attribute; the compiler takes it from any assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

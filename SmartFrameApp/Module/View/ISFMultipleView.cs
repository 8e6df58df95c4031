namespace SmartFrame.App.Module.View
{
    /// <summary>
    /// A view that may be shown several times; the views of one GroupName belong together.
    /// </summary>
    public interface ISFMultipleView
    {
        bool IsFirstView { get; set; }

        int SourceID { get; set; }

        string GroupName { get; }

        bool EnableMultipleView { get; }

        bool EnableOwnSubMenu { get; }
    }
}

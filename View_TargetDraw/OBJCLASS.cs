namespace SmartFrame.Modules.View.TargetDraw
{
    /// <summary>
    /// Object class numbers the views treat specially: 0 is the class of unclassified objects.
    /// </summary>
    public static class OBJCLASS
    {
        public const int UNCLASSIFIED = 0;
    }
}

using System.Drawing;
using SmartFrame.App.Properties;

namespace SmartFrame.App
{
    /// <summary>
    /// Images and icons that several windows share, taken from the program's resources once.
    /// </summary>
    public static class StaticResources
    {
        private static Icon sfTransparentIcon;
        private static Bitmap play;
        private static Bitmap question;

        public static Icon SF_Transparent_Icon => sfTransparentIcon ?? (sfTransparentIcon = Resources.SF_Transparent);

        public static Bitmap play1616_trans2 => play ?? (play = Resources.Play1616_trans2);

        public static Bitmap question32x32_bitmap => question ?? (question = Resources.question_32x32);
    }
}

/*
 * Generic state control that shows one image and tooltip per state. It creates an Image in the
 * base's main panel and, on a state change, looks up the state's wrapper.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using System.Windows;

namespace SmartFrame.WPF.Controls
{
    public class MultiImageStateControl<T> : GenericMultiStateControl<T, MultiImageStateWrapper>
	{
        protected Image Image { get; set; }

        public MultiImageStateControl()
        {
            Image = new Image();

            spMainArea.Children.Add(Image);
        }

        protected override void setToState(T state)
        {
            // A state missing from States leaves the current image and tooltip in place.
            if (!States.ContainsKey(state))
            {
                return;
            }

            this.Image.Source = States[state].Image;
            this.Image.ToolTip = string.IsNullOrEmpty(States[state].Text) ? null : States[state].Text;
        }
    }

    public class MultiImageStateWrapper
	{
		public BitmapSource Image { get; set; }
		public string Text { get; set; }

        public MultiImageStateWrapper(BitmapSource image, string text)
        {
            Image = image;
            // Frozen bitmaps can be shared across controls and threads; freezing is skipped when
            // the source cannot freeze.
            if (image.CanFreeze)
            {
                Image.Freeze();
            }
            Text = text;
        }
    }
}

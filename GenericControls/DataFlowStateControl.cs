/*
 * Shows one of three data-transfer states as a 16 by 16 icon with a tooltip. The static
 * constructor converts the resource bitmaps once and fills the States table that the base class
 * reads, mapping each enum value to an image and its tooltip text.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SmartFrame.WPF.Controls.Properties;

namespace SmartFrame.WPF.Controls
{
	public class DataFlowStateControl : MultiImageStateControl<DataFlowStateControl.DataFlowControlStates>
	{
		public enum DataFlowControlStates
		{
			NOT_AVAILABLE,
			OK,
			NOT_OK,
		}

		private static BitmapSource IMAGE_NOT_AVAILABLE;
		private static BitmapSource IMAGE_OK;
		private static BitmapSource IMAGE_NOT_OK;

		static DataFlowStateControl()
		{
			IMAGE_NOT_AVAILABLE = NativeHelper.ToBitmapSource(Properties.Resources.Cross);
			IMAGE_OK = NativeHelper.ToBitmapSource(Properties.Resources.arrow_color);
			IMAGE_NOT_OK = NativeHelper.ToBitmapSource(Properties.Resources.arrow_gray);

			States = new Dictionary<DataFlowControlStates, MultiImageStateWrapper>();
			// An empty text here makes the base class set no tooltip for this state.
			States.Add(DataFlowControlStates.NOT_AVAILABLE, new MultiImageStateWrapper(IMAGE_NOT_AVAILABLE, string.Empty));
			States.Add(DataFlowControlStates.OK, new MultiImageStateWrapper(IMAGE_OK, Properties.Resources.str_DatatransferOK));
			States.Add(DataFlowControlStates.NOT_OK, new MultiImageStateWrapper(IMAGE_NOT_OK, Properties.Resources.str_DatatransferNotOK));

		}

		public DataFlowStateControl()
		{
            // Fixes the icon at 16 by 16; the Image itself is created by the base constructor,
            // which runs before this line.
            Image.Height = 16;
            Image.Width = 16;
        }

		protected override void setToState(DataFlowControlStates state)
		{
			// Adds nothing; the base looks up the image and tooltip for the state.
			base.setToState(state);
		}
	}
}

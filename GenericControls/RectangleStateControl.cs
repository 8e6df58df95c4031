using System.Windows.Controls;
using System.Windows.Media;
using SmartFrame.WPF.Controls.Properties;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// <para>&lt;UserControl x:Class="Generic.UserControls.RectangleStateControl"</para>
    /// <para>             xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"</para>
    /// <para>             xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"</para>
    /// <para>             xmlns:sfColl="clr-namespace:System.Collections;assembly=mscorlib"</para>
    /// <para>             xmlns:sfControls="clr-namespace:SmartFrame.WPF.Controls;assembly=SmartFrame.WPF.Controls"</para>
    /// <para>             mc:Ignorable="d"</para>
    /// <para></para>
    /// <para>   d:DesignHeight="50" d:DesignWidth="300"&gt;</para>
    /// <para>    &lt;UserControl.Resources&gt;</para>
    /// <para>        &lt;sfColl:Hashtable x:Key="ResouceStates"&gt;</para>
    /// <para>            &lt;sfControls:MultiStateWrapper x:Key="{x:Static sfControls:EventState.Read}"</para>
    /// <para>                                           Text="{x:Static sfControls:_Messages.str_LabelState_Read}"</para>
    /// <para>                                           Brush="Transparent" /&gt;</para>
    /// <para>            &lt;sfControls:MultiStateWrapper x:Key="{x:Static sfControls:EventState.Unread}"</para>
    /// <para>                                           Text="{x:Static sfControls:_Messages.str_LabelState_Unread}"</para>
    /// <para>                                           Brush="{DynamicResource SBrushStateUnread}" /&gt;</para>
    /// <para>            &lt;sfControls:MultiStateWrapper x:Key="{x:Static sfControls:EventState.Requested}"</para>
    /// <para>                                           Text="{x:Static sfControls:_Messages.str_LabelState_Requested}"</para>
    /// <para>                                           Brush="{DynamicResource SBrushStateRequested}" /&gt;</para>
    /// <para>            &lt;sfControls:MultiStateWrapper x:Key="{x:Static sfControls:EventState.RequestedGlobally}"</para>
    /// <para>                                           Text="{x:Static sfControls:_Messages.str_LabelState_RequestedGlobally}"</para>
    /// <para>                                           Brush="{DynamicResource SBrushStateRequestedGlobally}" /&gt;</para>
    /// <para>            &lt;sfControls:MultiStateWrapper x:Key="{x:Static sfControls:EventState.PreProcessedOrTransfered}"</para>
    /// <para>                                           Text="{x:Static sfControls:_Messages.str_LabelState_PreProcessedOrTransfered}"</para>
    /// <para>                                           Brush="{DynamicResource SBrushStatePreProcessedOrTransfered}" /&gt;</para>
    /// <para>            &lt;sfControls:MultiStateWrapper x:Key="{x:Static sfControls:EventState.Processed}"</para>
    /// <para>                                           Text="{x:Static sfControls:_Messages.str_LabelState_Processed}"</para>
    /// <para>                                           Brush="{DynamicResource SBrushStateProcessed}" /&gt;</para>
    /// <para>        &lt;/sfColl:Hashtable&gt;</para>
    /// <para>    &lt;/UserControl.Resources&gt;</para>
    /// <para>    &lt;Grid x:Name="LayoutRoot" Background="Transparent"&gt;</para>
    /// <para>        &lt;StackPanel Name="spMainArea" HorizontalAlignment="Center" VerticalAlignment="Center" Orientation="Horizontal"&gt;</para>
    /// <para>        &lt;/StackPanel&gt;</para>
    /// <para>    &lt;/Grid&gt;</para>
    /// <para>&lt;/UserControl&gt;</para>
    /// </summary>
    public class RectangleStateControl<T> : GenericMultiStateControl<T, MultiStateWrapper> where T : System.Enum
    {
        /// <summary>
        /// Created in the constructor, so Radius and setToState may rely on it not being null.
        /// </summary>
        protected Border Border { get; set; }
        /// <summary>
        /// This passes straight through to the Border, which gives derived classes a way to round
        /// the corners without reaching into the Border.
        /// </summary>
        protected System.Windows.CornerRadius Radius 
        { 
            get { return this.Border.CornerRadius; }
            set { this.Border.CornerRadius = value; }
        }

        public RectangleStateControl()
            : base()
        {
            this.Border = new Border();
            // The box is a fixed 10 by 10 square with a black outline. Its light-gray background
            // and "not available" tooltip show the state before any known state is applied.
            this.Border.Height = 10;
            this.Border.Width = 10;
            this.Border.BorderThickness = new System.Windows.Thickness(1, 1, 1, 1);
            this.Border.BorderBrush = Brushes.Black;
            this.Border.Background = Brushes.LightGray;
            this.Border.ToolTip = Properties.Resources.str_LabelState_NA;

            // spMainArea comes from the base control's layout and has to exist before this runs,
            // so the base constructor is called first.
            this.spMainArea.Children.Add(this.Border);
        }

        /// <summary>
        /// Applies the look of the given state. A state with no entry in States leaves the box
        /// exactly as it was, tooltip included.
        /// </summary>
        protected override void setToState(T state)
        {
            if (!States.ContainsKey(state))
                return;

            // A Transparent brush is treated as "show nothing". The box is Hidden rather than
            // Collapsed, so it still keeps its space in the layout. The comparison uses Equals on
            // the shared Brushes.Transparent instance, so a separately created transparent brush
            // is painted instead of hidden.
            if (States[state].Brush.Equals(Brushes.Transparent))
            {
                this.Border.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.Border.Visibility = System.Windows.Visibility.Visible;
                // The background is only replaced for visible states, so a hidden box keeps its
                // previous color until a visible state comes along.
                this.Border.Background = States[state].Brush;
            }

            // The tooltip is updated even for hidden states, though a Hidden element does not show
            // tooltips.
            this.Border.ToolTip = States[state].Text;
        }
    }

}

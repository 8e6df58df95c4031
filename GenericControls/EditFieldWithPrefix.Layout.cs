/*
 * Keeps the grid inside the field in step with four dependency properties. A change of
 * PrefixWidth, InputWidth or PostfixWidth is written to the width of the grid column that holds
 * the Prefix, Input or Postfix element, and a change of PostfixHorizontalAlignment goes straight
 * to Postfix. The field's Content must be that Grid, or the cast in the callback throws.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
	/// <summary>
	/// Widths of the three columns (prefix, input, postfix) and the postfix alignment, so that
	/// a style can line up several fields.
	/// </summary>
	public partial class EditFieldWithPrefix
	{
		/// <summary>
		/// The callbacks run only when a value changes, so until a property is set away from its
		/// default (Auto, 1*, Auto, Stretch) the grid keeps the column widths it was built with.
		/// </summary>
		public static readonly DependencyProperty PrefixWidthProperty = DependencyProperty.Register("PrefixWidth", typeof(GridLength), typeof(EditFieldWithPrefix), new PropertyMetadata(GridLength.Auto, OnColumnWidthChanged));
		public static readonly DependencyProperty InputWidthProperty = DependencyProperty.Register("InputWidth", typeof(GridLength), typeof(EditFieldWithPrefix), new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnColumnWidthChanged));
		public static readonly DependencyProperty PostfixWidthProperty = DependencyProperty.Register("PostfixWidth", typeof(GridLength), typeof(EditFieldWithPrefix), new PropertyMetadata(GridLength.Auto, OnColumnWidthChanged));
		public static readonly DependencyProperty PostfixHorizontalAlignmentProperty = DependencyProperty.Register("PostfixHorizontalAlignment", typeof(HorizontalAlignment), typeof(EditFieldWithPrefix), new PropertyMetadata(HorizontalAlignment.Stretch, OnPostfixHorizontalAlignmentChanged));

		public GridLength PrefixWidth
		{
			get { return (GridLength)GetValue(PrefixWidthProperty); }
			set { SetValue(PrefixWidthProperty, value); }
		}

		public GridLength InputWidth
		{
			get { return (GridLength)GetValue(InputWidthProperty); }
			set { SetValue(InputWidthProperty, value); }
		}

		public GridLength PostfixWidth
		{
			get { return (GridLength)GetValue(PostfixWidthProperty); }
			set { SetValue(PostfixWidthProperty, value); }
		}

		public HorizontalAlignment PostfixHorizontalAlignment
		{
			get { return (HorizontalAlignment)GetValue(PostfixHorizontalAlignmentProperty); }
			set { SetValue(PostfixHorizontalAlignmentProperty, value); }
		}

		private static void OnColumnWidthChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			EditFieldWithPrefix field = (EditFieldWithPrefix)source;
			Grid grid = (Grid)field.Content;
			// The column is found through Grid.GetColumn of the element, so it follows wherever
			// the element sits; e.g. InputWidth set to 2* widens whichever column holds Input.
			grid.ColumnDefinitions[Grid.GetColumn(e.Property == PrefixWidthProperty ? (UIElement)field.Prefix : e.Property == InputWidthProperty ? (UIElement)field.Input : field.Postfix)].Width = (GridLength)e.NewValue;
		}

		private static void OnPostfixHorizontalAlignmentChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((EditFieldWithPrefix)source).Postfix.HorizontalAlignment = (HorizontalAlignment)e.NewValue;
		}
	}
}

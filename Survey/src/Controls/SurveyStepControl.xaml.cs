/*
 * Code-behind for a survey step: it gives each CheckBox and RadioButton a shared style from
 * resources as the option loads, and keeps the next button's visibility opposite to another
 * button's.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Survey.ViewModel;

namespace Survey.Controls
{
	/// <summary>
	/// SurveyStepControl.xaml 的交互逻辑
	/// </summary>
	public partial class SurveyStepControl : UserControl
	{
		public SurveyStepControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// FindResource searches this control and its ancestors, and throws if the key is missing.
		/// </summary>
		private void CheckBox_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as CheckBox).Style = (Style)this.FindResource("Style.CheckBox");
		}

		private void RadioButton_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as RadioButton).Style = (Style)this.FindResource("Style.RadioButton");
		}

		private void ItemsControl_Initialized(object sender, EventArgs e)
		{
		}

		private void Button_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
				next.Visibility = Visibility.Collapsed;
			else
				next.Visibility = Visibility.Visible;
		}
	}
}

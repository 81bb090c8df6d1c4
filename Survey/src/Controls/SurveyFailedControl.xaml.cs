/*
 * Collapses the survey error in the view model four seconds after this control becomes visible,
 * using a DispatcherTimer that is created on each show and stopped and detached on hide.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Threading;
using Survey.ViewModel;

namespace Survey.Controls
{
	/// <summary>
	/// SurveyFailedControl.xaml 的交互逻辑
	/// </summary>
	public partial class SurveyFailedControl : UserControl
	{
		DispatcherTimer timer;

		public SurveyFailedControl()
		{
			InitializeComponent();
		}

		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				timer = new DispatcherTimer();
				timer.Tick += new EventHandler(Timer_Tick);
				timer.Interval = TimeSpan.FromSeconds(4.00);
				timer.Start();
			}
			else
			{
				// If the control is hidden before it has ever been shown, no timer exists yet.
				if (timer == null)
					return;

				timer.Stop();
				timer.Tick -= Timer_Tick;
			}
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			(this.DataContext as SurveyViewModel).ErrorVisible = System.Windows.Visibility.Collapsed;
		}
	}
}

/*
 * Shows a rotating set of four panels, AD1 to AD4, while the installation runs. Each time the
 * control loads, it starts a three-second DispatcherTimer and tells its InstallingViewModel to
 * install. Each tick cross-fades from the current panel to the next over one second. ADid records
 * which panel is showing and cycles 1→2→3→4→1. Unloading stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Install.ViewModel;
namespace Install.View
{
    public partial class InstallingView : UserControl
    {
        private DispatcherTimer timer;
        /// <summary>
        /// Set to false on unload, when the timer is stopped; nothing else reads it.
        /// </summary>
        private bool _isLoaded = true;
        /// <summary>
        /// Number of the panel currently shown. Timer_Tick advances it, and values outside 1 to 4
        /// match no case.
        /// </summary>
        public int ADid { get; set; } = 1;
        public InstallingView()
        {
            InitializeComponent();
            this.Loaded += Control_Loaded;
            this.Unloaded += Control_Unloaded;
        }
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
            // A new timer is created on every load; the one from a previous load was stopped at
            // unload.
            timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(3)
            };
            timer.Tick += Timer_Tick;
            // Install is called on every Loaded event, right after the timer starts, and expects
            // the DataContext to be an InstallingViewModel.
            timer.Start();
            (this.DataContext as InstallingViewModel).Install();
        }
        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;
            timer?.Stop();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Fade length in seconds. With the three-second timer, each fade ends two seconds
            // before the next tick.
            var duration = 1;
            FrameworkElement fromPanel = AD1;
            FrameworkElement toPanel = AD2;
            // If ADid is outside 1 to 4, the defaults above fade AD1 into AD2 and ADid is left
            // unchanged, so every later tick repeats that fade.
            switch (ADid)
            {
                case 1:

                    fromPanel = AD1;
                    toPanel = AD2;
                    ADid += 1;
                    break;
                case 2:

                    fromPanel = AD2;
                    toPanel = AD3;
                    ADid += 1;
                    break;
                case 3:

                    fromPanel = AD3;
                    toPanel = AD4;
                    ADid += 1;
                    break;
                case 4:

                    // Wraps around: when ADid is 4, AD4 fades out, AD1 fades in, and ADid returns
                    // to 1.
                    fromPanel = AD4;
                    toPanel = AD1;
                    ADid = 1;
                    break;
            }
            // Four animations on Opacity: the zero-second key frames set the starting values (1
            // for the outgoing panel, 0 for the incoming one), and the key frames at duration set
            // the end values (0 and 1).
            var s = new Storyboard();
            var anim0 = new DoubleAnimationUsingKeyFrames();
            var keyFrame = new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                Value = 1
            };
            keyFrame.EasingFunction = GetEasingFunction();
            anim0.KeyFrames.Add(keyFrame);
            Storyboard.SetTarget(anim0, fromPanel);
            Storyboard.SetTargetProperty(anim0, new PropertyPath(UIElement.OpacityProperty));
            s.Children.Add(anim0);
            var anim1 = new DoubleAnimationUsingKeyFrames();
            var keyFrame1 = new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(duration)),
                Value = 0
            };
            keyFrame1.EasingFunction = GetEasingFunction();
            anim1.KeyFrames.Add(keyFrame1);
            Storyboard.SetTarget(anim1, fromPanel);
            Storyboard.SetTargetProperty(anim1, new PropertyPath(UIElement.OpacityProperty));
            s.Children.Add(anim1);
            var anim2 = new DoubleAnimationUsingKeyFrames();
            var keyFrame2 = new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                Value = 0
            };
            keyFrame2.EasingFunction = GetEasingFunction();
            anim2.KeyFrames.Add(keyFrame2);
            Storyboard.SetTarget(anim2, toPanel);
            Storyboard.SetTargetProperty(anim2, new PropertyPath(UIElement.OpacityProperty));
            s.Children.Add(anim2);
            var anim3 = new DoubleAnimationUsingKeyFrames();
            var keyFrame3 = new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(duration)),
                Value = 1
            };
            keyFrame3.EasingFunction = GetEasingFunction();
            anim3.KeyFrames.Add(keyFrame3);
            Storyboard.SetTarget(anim3, toPanel);
            Storyboard.SetTargetProperty(anim3, new PropertyPath(UIElement.OpacityProperty));
            s.Children.Add(anim3);
            s.Begin();
        }
        /// <summary>
        /// Returns a new CubicEase on each call, so each key frame gets its own instance.
        /// </summary>
        private IEasingFunction GetEasingFunction()
        {
            return new CubicEase
            {
                EasingMode = EasingMode.EaseInOut
            };
        }
    }
}

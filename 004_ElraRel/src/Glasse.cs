/*
 * Shows a busy indicator: a ring with a gradient stroke, placed in a canvas added to the given
 * container and spun forever by a storyboard, with the window optionally disabled meanwhile. start
 * builds the ring and sets the fields that the teardown paths use. The indicator is removed either
 * when the BackgroundWorker returned by start completes or when stop is called. Window_resize
 * keeps the ring vertically centred as the window height changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Diagnostics;

namespace ElraRel
{
    public class Glasse
    {
        Storyboard myStoryboard;
        private Window mainWindow;
        private StackPanel container;
        private BackgroundWorker asd;
        Canvas canvas = null;
        double WIDTH = 225; // width circle
        bool disableWindow=false;
        public Glasse(Window mainWindow, StackPanel container) {
            this.mainWindow = mainWindow;
            this.container = container;
        }
        public BackgroundWorker start()
        {
            return start(true, true);
        }
        public void start(bool disableWindow)
        {
            start(false, disableWindow);
        }
        /// <summary>
        /// Only creates the worker and wires its completion handler; it does not run it. With
        /// startdBackground false, the field is returned as it stands, which is null unless an
        /// earlier worker is still assigned.
        /// </summary>
        public BackgroundWorker start(bool startdBackground, bool disableWindow)
        {
            Debug.WriteLine("STARTONS");
            this.disableWindow = disableWindow;
            LinearGradientBrush gradientVert = new LinearGradientBrush();
            gradientVert.EndPoint = new Point(1, 0.5);
            gradientVert.StartPoint = new Point(0, 0.5);
            gradientVert.GradientStops.Add(new GradientStop(Colors.Gray, 0));
            // The stroke fades from gray at the left edge to mostly opaque white at the right, so
            // the rotation shows as a moving shade.
            gradientVert.GradientStops.Add(new GradientStop(Color.FromArgb(230, 255, 255, 255), 1));
            double h = mainWindow.Height;
            double w = mainWindow.Width;
            double w_2 = w / 2; 
            double h_2 = h / 2;
           
         
            Ellipse circle = new Ellipse();
            circle.Height = WIDTH;
            circle.Width = WIDTH;
            circle.Opacity = 0.7;
            circle.StrokeThickness = 25;
            circle.Stroke = gradientVert;
            Panel.SetZIndex(circle, 250);

            canvas = new Canvas();
            canvas.Height = WIDTH;
            canvas.Width = WIDTH;
            Debug.WriteLine("h:" + h);
            Debug.WriteLine("h_2:" + h_2);
            Debug.WriteLine("WIDTH:" + WIDTH);
            // The top margin centres the canvas vertically: a window 600 high gives (600 - 225) /
            // 2 = 187.5.
            canvas.Margin = new Thickness(0, ((h - WIDTH) / 2), 0, 0);
            Canvas.SetTop(circle, 0);
            Canvas.SetLeft(circle, 0);
            canvas.Children.Add(circle);
            container.Children.Add(canvas);

            RotateTransform myRotateTransform = new RotateTransform();
            myRotateTransform.Angle = 0;
            // Rotating about WIDTH / 2 = 112.5 on both axes spins the ring in place instead of
            // around its top-left corner.
            myRotateTransform.CenterX = WIDTH / 2;
            myRotateTransform.CenterY = WIDTH / 2;
            TransformGroup myTransformGroup = new TransformGroup();
            myTransformGroup.Children.Add(myRotateTransform);
            // The animation's property path treats RenderTransform as a RotateTransform, so the
            // circle is given the rotation itself.
            circle.RenderTransform = myRotateTransform;

            DoubleAnimation myAnimation = new DoubleAnimation();
            myAnimation.From = 0.0;
            myAnimation.To = 360;
            myAnimation.RepeatBehavior = RepeatBehavior.Forever;
            myAnimation.Duration = new Duration(TimeSpan.FromSeconds(1.5));
            Storyboard.SetTarget(myAnimation, circle);
            Storyboard.SetTargetProperty(myAnimation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            myStoryboard = new Storyboard();
            myStoryboard.Children.Add(myAnimation);
            myStoryboard.Begin();
            if (this.disableWindow) this.mainWindow.IsEnabled = false;
            if (startdBackground)
            {
                this.asd = new BackgroundWorker();
                asd.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerCompleted);
            }
            return asd;
        }
        public void BackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Debug.WriteLine("asd_RunWorkerCompleted");
            // myStoryboard is set only by start, so a completion before any start does nothing.
            // Unsubscribing and clearing asd keeps this handler from running again for the same
            // worker.
            if (myStoryboard != null)
            {
                myStoryboard.Stop();
                if (disableWindow) this.mainWindow.IsEnabled = true;
                this.container.Children.Remove(canvas);
                if (asd != null) asd.RunWorkerCompleted -= BackgroundWorkerCompleted;
                asd = null;
            }
        }
        public void Window_resize(object sender, SizeChangedEventArgs e) {
            // Before start there is no canvas to move.
            if (canvas == null) return;
            double h = mainWindow.Height;
            double w = mainWindow.Width;
            double w_2 = w / 2;
            double h_2 = h / 2;
            canvas.Margin = new Thickness(0, ((h - WIDTH) / 2), 0, 0);
        }
        /// <summary>
        /// Pauses rather than stops the animation and removes the ring. It leaves any worker
        /// untouched, so that worker's completion handler can still run later.
        /// </summary>
        public void stop() {
            if (canvas == null) return;
            myStoryboard.Pause();
            if (disableWindow) this.mainWindow.IsEnabled = true;
            container.Children.Remove(canvas);
        }
    }
}

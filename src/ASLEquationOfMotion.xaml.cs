/*
 * Hosts the equation-of-motion charts. It creates the view model, binds the layout root to it, and
 * rebinds four chart series whenever the view model swaps EquationValues between the live ring and
 * the last-breath copy. On each swap it rescales both time axes to the new collection's final
 * time. The trackball behavior ignores mouse movement, so the trackballs move only when MoveCursor
 * places them at the time shown in CurrentTime. Dispatcher shutdown is wired to the view model so
 * that its data pipe is closed.
 */
using System;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Security.Cryptography;
using PipeConnector;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace Plugin_ASLEquationOfMotion
{
    /// <summary>
    /// Interaction logic for ASLEquationOfMotion.xaml
    /// </summary>
    public partial class ASLEquationOfMotion : UserControl
    {
        public ASLEquationOfMotionViewModel viewModel { get; set; } //property

        /// <summary>
        /// A plain new ASLEquationOfMotion() binds to this overload rather than the
        /// optional-argument one, so the environment flag is false.
        /// </summary>
        public ASLEquationOfMotion()
        {
            CtorActions();
        }

        public ASLEquationOfMotion(Boolean LaerdalEnvironment = false)
        {
            CtorActions(LaerdalEnvironment);
        }

        /// <summary>
        /// The view model and its change handler are set up before InitializeComponent. The layout
        /// root binds to the view model, while the control is its own DataContext, so bindings
        /// outside the layout root reach members such as PIP.
        /// </summary>
        private void CtorActions(Boolean LaerdalEnvironment = false)
        {
            viewModel = new ASLEquationOfMotionViewModel(LaerdalEnvironment);
            viewModel.PropertyChanged += EquationOfMotionViewModel_PropertyChanged;
            InitializeComponent();
            layoutRoot.DataContext = viewModel;
            this.Dispatcher.ShutdownStarted += viewModel.EndViewModel;
            this.DataContext = this;
        }

        /// <summary>
        /// Only the EquationValues notification is handled. Each series is pointed at the new
        /// collection, and both axes end at the last sample's time rounded to one decimal, split
        /// into four intervals. For example, 80 samples at 50 per second end at 1.58, giving a
        /// maximum of 1.6 and an interval of 0.4. An empty collection leaves the axes unchanged.
        /// </summary>
        private void EquationOfMotionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EquationValues")
            {
                this.pmus_series.ItemsSource = viewModel.EquationValues;
                this.pvent_series.ItemsSource = viewModel.EquationValues;
                this.flow_series.ItemsSource = viewModel.EquationValues;
                this.volume_series.ItemsSource = viewModel.EquationValues;

                if (viewModel.EquationValues.Count > 0)
                {
                    int count = viewModel.EquationValues.Count;
                    double maxTime = Math.Round(viewModel.EquationValues[count - 1].Time, 1);
                    double interval = maxTime / 4;
                    PmusPventTimeAxis.Interval = interval;
                    PmusPventTimeAxis.Maximum = maxTime;
                    VolFlowTimeAxis.Interval = interval;
                    VolFlowTimeAxis.Maximum = maxTime;
                }
            }
        }

        /// <summary>
        /// Places both trackballs at the time in the CurrentTime label, at the height of value 0 on
        /// each chart's Y axis. If either X position is NaN, neither trackball moves.
        /// </summary>
        private void MoveCursor(object sender, EventArgs e)
        {
            double xPositionPmusPvent = PmusPventChart.ValueToPoint(PmusPventChart.PrimaryAxis, Convert.ToDouble(this.CurrentTime.Content));
            double yPositionPmusPvent = PmusPventChart.ValueToPoint(pmus_series.YAxis, 0);
            Point pPmusPvent = new Point(xPositionPmusPvent, yPositionPmusPvent);

            double xPositionVolFlow = VolFlowChart.ValueToPoint(VolFlowChart.PrimaryAxis, Convert.ToDouble(this.CurrentTime.Content));
            double yPositionVolFlow = VolFlowChart.ValueToPoint(volume_series.YAxis, 0);
            Point pVolFlow = new Point(xPositionVolFlow, yPositionVolFlow);

            if (Double.IsNaN(xPositionPmusPvent) == false && Double.IsNaN(xPositionVolFlow) == false)
            {
                PmusPventTrackBall.ShowTrackBall(pPmusPvent);
                VolFlowTrackBall.ShowTrackBall(pVolFlow);
            }
        }

        public string PIP { get; set; }
    }

    /// <summary>
    /// Class to display the trackball on a point outside the plot area. (From Syncfusion Samples)
    /// </summary>
    public class CustomTrackBallBehavior : ChartTrackBallBehavior
    {
        /// <summary>
        /// Overrides mouse move event to override default behavior.
        /// </summary>
        /// <param name="e"></param>

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Shows the trackball at the given point.
        /// </summary>
        /// <param name="point"></param>

        public void ShowTrackBall(Point point)
        {
            this.IsActivated = true;
            this.OnPointerPositionChanged(point);
        }

        /// <summary>
        /// Do not shows trackball line
        /// </summary>
        /// <param name="pointInfo"></param>

        protected override void AddTrackBall(Syncfusion.UI.Xaml.Charts.ChartPointInfo pointInfo)
        {
        }
    }
}

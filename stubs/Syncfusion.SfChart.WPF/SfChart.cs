// Stand-in for Syncfusion's WPF chart (Syncfusion.UI.Xaml.Charts), which no registry serves (paid
// licence). It holds only what the plug-in uses, so that the plug-in compiles and loads. It draws
// nothing.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Charts")]

namespace Syncfusion.UI.Xaml.Charts
{
    [ContentProperty("Series")]
    public class SfChart : Control
    {
        public List<ChartTrackBallBehavior> Behaviors { get; } = new List<ChartTrackBallBehavior>();
        public List<FastLineSeries> Series { get; } = new List<FastLineSeries>();
        public NumericalAxis PrimaryAxis { get; set; }
        public NumericalAxis SecondaryAxis { get; set; }

        /// <summary>
        /// Maps the value linearly from the axis range onto the chart's width (primary axis) or
        /// height (other axes, upwards). NaN where the axis or its range is not known.
        /// </summary>
        public double ValueToPoint(NumericalAxis axis, double value)
        {
            if (axis == null)
                return double.NaN;
            double fraction = (value - axis.Minimum) / (axis.Maximum - axis.Minimum);
            return axis == PrimaryAxis ? fraction * ActualWidth : (1 - fraction) * ActualHeight;
        }
    }

    public class NumericalAxis
    {
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public double Interval { get; set; } = double.NaN;
    }

    public class FastLineSeries : DependencyObject
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(FastLineSeries));

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public NumericalAxis YAxis { get; set; }
    }

    public class ChartPointInfo
    {
    }

    public class ChartTrackBallBehavior
    {
        public bool IsActivated { get; set; }

        protected virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Places an active trackball at the point.
        /// </summary>
        protected void OnPointerPositionChanged(Point point)
        {
            if (IsActivated)
                AddTrackBall(new ChartPointInfo());
        }

        protected virtual void AddTrackBall(ChartPointInfo pointInfo)
        {
        }
    }
}

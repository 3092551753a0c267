// Stand-in for the LiveCharts chart library (not served), which the PPG page uses to plot its
// samples. A renderer is not rebuilt: these are the members the page and its view name, holding
// the series, and the chart control draws nothing. Compiled into Verification.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts
{
    /// <summary>
    /// The series a chart shows.
    /// </summary>
    public class SeriesCollection : List<Wpf.LineSeries>
    {
    }

    /// <summary>
    /// The values of one series.
    /// </summary>
    public class ChartValues<T> : List<T>
    {
    }
}

namespace LiveCharts.Wpf
{
    public class LineSeries
    {
        public string Title { get; set; }
        public IList Values { get; set; }
    }

    /// <summary>
    /// Chart control bound to a SeriesCollection; it draws nothing.
    /// </summary>
    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart));

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }
    }
}

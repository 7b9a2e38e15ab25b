// Stand-in for ChartJs.Blazor 1.x: one line of a line chart, its look and its points.
using ChartJs.Blazor.ChartJS.Common.Enums;
using System.Collections.Generic;

namespace ChartJs.Blazor.ChartJS.LineChart
{
    public class LineDataset<T> : ILineDataset
    {
        private readonly List<T> data = new List<T>();

        public string Label { get; set; }
        public string BackgroundColor { get; set; }
        public string BorderColor { get; set; }
        public bool Fill { get; set; }
        public string PointBackgroundColor { get; set; }
        public int BorderWidth { get; set; }
        public int PointRadius { get; set; }
        public int PointBorderWidth { get; set; }
        public SteppedLine SteppedLine { get; set; }
        /// <summary>
        /// ID of the y axis (CartesianAxis.ID) the line is drawn against.
        /// </summary>
        public string YAxisID { get; set; }

        /// <summary>
        /// The points in the order they were added.
        /// </summary>
        public IReadOnlyList<T> Data => data;

        public void Add(T point)
        {
            data.Add(point);
        }

        public void AddRange(IEnumerable<T> points)
        {
            data.AddRange(points);
        }

        public void RemoveRange(int index, int count)
        {
            data.RemoveRange(index, count);
        }

        IEnumerable<object> ILineDataset.Points
        {
            get
            {
                foreach (var point in data)
                {
                    yield return point;
                }
            }
        }
    }
}

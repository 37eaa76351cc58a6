/*
 * Stands in for the Cross.Pie.Forms package (CrossPie pie chart). Nothing is drawn on the
 * desktop: the chart keeps its items, and Update takes the slices it would draw (each item's share
 * of the total) into Slices; Content is the view the app places inside the chart.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Cross.Pie.Forms
{
    public class PieItem
    {
        public string Title { get; set; }
        public float Value { get; set; }
        public float PenWidth { get; set; }
        public float Radian { get; set; }
        public Color Color { get; set; }
    }

    public class CrossPie : ContentView
    {
        readonly List<PieItem> items = new List<PieItem>();

        public bool IsPercentVisible { get; set; }

        /// <summary>
        /// What the last Update drew: each item's title with its percentage of the total.
        /// </summary>
        public IList<KeyValuePair<string, float>> Slices { get; private set; } = new List<KeyValuePair<string, float>>();

        public void Add(PieItem item)
        {
            items.Add(item);
        }

        public void Update()
        {
            float total = items.Sum(i => i.Value);
            Slices = items.Select(i => new KeyValuePair<string, float>(i.Title, total == 0 ? 0 : i.Value * 100 / total)).ToList();
        }
    }
}

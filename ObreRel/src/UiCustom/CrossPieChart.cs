/*
 * Shows a page whose whole content is a pie chart with four fixed task figures and percentages
 * hidden. A small text layout is placed inside the pie after the items are drawn.
 */
using System;
using Cross.Pie.Forms;
using Xamarin.Forms;

namespace ObreRel.UiCustom
{
    public class CrossPieChart : ContentPage
    {
        CrossPie Pie { get; set; }
        public CrossPieChart()
        {
            var layout = new StackLayout();
                layout.Children.Add(new Label { Text = "Welcome to Xamarin.Forms!" });

            // Pie must be assigned before AddItems runs, since AddItems adds to it.
            this.Content =  Pie = new CrossPie();
            AddItems();
            Pie.Content = layout;
        }

        private void AddItems()
        {
            Pie.Add(new PieItem() { Title = "Task in Danger", Value = 56, PenWidth = 10, Radian = 9, Color = Color.Red });
            Pie.Add(new PieItem() { Title = "No of Tasks", Value = 44, Color = Color.Aqua });
            Pie.Add(new PieItem() { Title = "Members", Value = 22, Color = Color.Aquamarine });
            Pie.Add(new PieItem() { Title = "Total Progress", Value = 10, Color = Color.Green });
            Pie.IsPercentVisible = false;
            // Update is called after every item and setting is in place, so the chart draws with
            // all four slices.
            Pie.Update();
        }
    }
}

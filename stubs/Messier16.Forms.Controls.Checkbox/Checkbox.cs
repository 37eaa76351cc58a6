/*
 * Stands in for the Messier16.Forms.Controls.Checkbox package (Checkbox). Checked binds two-way;
 * a user tap (its tap gesture, or Toggle for the host) flips Checked and raises CheckedChanged.
 * A value set by a binding raises nothing, as a list being filled is not a user's choice.
 */
using System;
using Xamarin.Forms;

namespace Messier16.Forms.Controls
{
    public class Checkbox : View
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(Checkbox), false, BindingMode.TwoWay);

        public event EventHandler CheckedChanged;

        public Checkbox()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Toggle();
            GestureRecognizers.Add(tap);
        }

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        /// <summary>
        /// Host hook: the user taps the box. Ignored while disabled.
        /// </summary>
        public void Toggle()
        {
            if (!IsEnabled)
                return;
            Checked = !Checked;
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

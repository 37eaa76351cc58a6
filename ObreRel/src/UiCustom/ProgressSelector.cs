/*
 * Chooses a team member row template by the member's total progress: High from 70%, Medium from
 * 40%, Low below that or when there is none.
 */
using System;
using Xamarin.Forms;
using ObreRel.Model;

namespace ObreRel.UiCustom
{
    public class ProgressSelector : DataTemplateSelector
    {
        public DataTemplate High { set; get; }
        public DataTemplate Medium { set; get; }
        public DataTemplate Low { set; get; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A missing progress converts to 0.
            var progress = Convert.ToDouble(((UserContact)item).TotalProgress);
            if (progress >= 70)
            {
                return High;
            }
            if (progress >= 40)
            {
                return Medium;
            }
            return Low;
        }
    }
}

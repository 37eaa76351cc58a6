/*
 * Chooses a cell template for each chat message: it uses Sender when ChatFrom equals the signed-in
 * account id and Receiver otherwise.
 */
using Xamarin.Forms;
using static ObreRel.Helper.Utilities;
using ObreRel.Model;

namespace ObreRel.UiCustom
{
    public class ChatDataSelector : DataTemplateSelector
    {
        public DataTemplate Sender { set; get; }
        public DataTemplate Receiver { set; get; }
         
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            int currentUserID = SQlLiteMobileUser.Accid;

            // The item must be a MessageDetials, or the cast throws.
            if (((MessageDetials)item).ChatFrom != currentUserID)
            {
                return Receiver;
            }
            else
            {
                return Sender;
            }
        }
    }
}

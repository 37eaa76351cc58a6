/*
 * Chooses a contact row template: Local for a phone contact that is not a company member
 * (Contact_ID -1), Common for a member who is also in the phone's contacts, Server for any other
 * member.
 */
using Xamarin.Forms;
using ObreRel.Model;

namespace ObreRel.UiCustom
{
    public class MyDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Common { set; get; }
        public DataTemplate Server { set; get; }
        public DataTemplate Local { set; get; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var contact = (UserContact)item;
            if (contact.Contact_ID == -1)
            {
                return Local;
            }
            if (contact.IsCommon == true)
            {
                return Common;
            }
            return Server;
        }
    }
}

/*
 * Picks the cell template for each UserContact in a list by its Contact_ID. Both templates are
 * built from ServerCell, so either branch gives the same cell type.
 */
using Xamarin.Forms;
using ObreRel.ViewCells;
using ObreRel.Model;


namespace ObreRel.ViewCells
{
    class ConDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate incomingDataTemplate;
        readonly DataTemplate outgoingDataTemplate;

        public ConDataTemplateSelector()
        {
            this.incomingDataTemplate = new DataTemplate(typeof(ServerCell));
            this.outgoingDataTemplate = new DataTemplate(typeof(ServerCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A Contact_ID of -1 selects the outgoing template and any other value the incoming
            // one. The cast throws if the item is not a UserContact.
            return ((UserContact)item).Contact_ID == -1 ? this.outgoingDataTemplate : this.incomingDataTemplate;
        }
    }
}

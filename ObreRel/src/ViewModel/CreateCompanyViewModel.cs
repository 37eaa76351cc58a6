/*
 * Binding context of the company sign-up page. The page's code-behind does the work itself (it
 * fills the pickers and posts the new company), so nothing is bound here.
 */
using System.ComponentModel;

namespace ObreRel.ViewModel
{
    public class CreateCompanyViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

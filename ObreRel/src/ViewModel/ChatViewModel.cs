/*
 * Declares a chat view model exposing the standard property-change event for data binding.
 */
using System.ComponentModel;

namespace ObreRel.ViewModel
{
    class ChatViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ChatViewModel()
        {

        }
    }
}

/*
 * Shows a fixed list of names in a list view and narrows it to the entries containing the search
 * bar text, ignoring case. Filtering reruns each time the text changes or the search button is
 * pressed, and blank text brings back the full list.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.SideMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Test : ContentPage
    {
        /// <summary>
        /// Full unfiltered list; filtering only assigns a new sequence to ItemsSource and never
        /// changes this collection.
        /// </summary>
        private readonly ObservableCollection<LVsearItem> Iitem;

        public Test()
        {
            // Must run first, since lvSearch and searchBar are created here from the XAML.
            InitializeComponent();

            Iitem = new ObservableCollection<LVsearItem> {
                new LVsearItem { SName = "C Sharp corner" },
                new LVsearItem { SName = "C Sharp" },
                new LVsearItem { SName = "C Sharp Programming" },
                new LVsearItem { SName = "Microsoft" },
                new LVsearItem { SName = "Xamarin" },
                new LVsearItem { SName = "Xamarin Forms" },
                new LVsearItem { SName = "Xamarin Native Application Development" }
            };

            lvSearch.ItemsSource = Iitem;
        }
        public class LVsearItem
        {
            public string SName { get; set; }
        }

        private void FilterNames()
        {
            var filter = searchBar.Text;
            lvSearch.BeginRefresh();

            // Null, empty or whitespace-only text counts as no filter.
            if (string.IsNullOrWhiteSpace(filter))
            {
                lvSearch.ItemsSource = Iitem;
            }
            else
            {
                // Both sides are lowercased, so "sharp" matches the first three names.
                lvSearch.ItemsSource = Iitem.Where(x => x.SName.ToLower().Contains(filter.ToLower()));
            }
            lvSearch.EndRefresh();
        }
        void OnSearchBarTextChanged(object sender, TextChangedEventArgs args)
        {
            FilterNames();
        }

        /// <summary>
        /// Runs the same filter as typing, so pressing search with unchanged text gives the same
        /// list.
        /// </summary>
        void OnSearchBarButtonPressed(object sender, System.EventArgs args)
        {
            FilterNames();
        }
    }
}

/*
 * Reads the device address book into a list of display names with one phone number each. The list
 * is cached in a static field after the first read that collects a contact. FindContacts returns
 * an empty list whatever the search string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.Model;
using ObreRel.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(ObreRel.Droid.UserContactsService))]


namespace ObreRel.Droid
{
    public class UserContactsService : IUserContactsService
    {
        /// <summary>
        /// Shared by all instances; once it is set, later calls return it without asking for
        /// permission again.
        /// </summary>
        static IEnumerable<UserContact> _contacts;
        readonly Xamarin.Contacts.AddressBook _book;

        public UserContactsService()
        {
            _book = new Xamarin.Contacts.AddressBook(Xamarin.Forms.Forms.Context.ApplicationContext);
        }

        List<UserContact> IUserContactsService.FindContacts(string InContactsString)
        {
            return new List<UserContact>();
        }

        async Task<IEnumerable<UserContact>> IUserContactsService.GetAllContacts()
        {
            if (_contacts != null)

                return _contacts;


            var contacts = new List<UserContact>();

            // If permission is refused, nothing is collected and the method returns the cached
            // value, which is null on a first call.
            await _book.RequestPermission().ContinueWith(delegate (Task<bool> t)
            {
                if (!t.Result)
                {
                    System.Console.WriteLine("Sorry ! Permission was denied by user or manifest !");
                    return;
                }

                // Collect all contacts with a phone number, ordered by display name
                foreach (Xamarin.Contacts.Contact c in _book)
                {
                    try
                    {
                        // Contacts without a phone are skipped, and only the first number is kept.
                        if (c.Phones.Count() > 0)
                            contacts.Add(new UserContact
                            {
                                Contact_DisplayName = c.DisplayName,
                                Contact_Number = c.Phones.FirstOrDefault().Number
                            });
                        // The sorted list is reassigned after each contact, so an exception on a
                        // later contact still leaves the earlier ones cached, sorted by display
                        // name.
                        _contacts = contacts
                        .OrderBy(uc => uc.Contact_DisplayName)
                        .ToList();
                    }
                    catch (Exception e)
                    {
                        return;
                    }

                }

            });
            return _contacts;
        }

        



    }


}

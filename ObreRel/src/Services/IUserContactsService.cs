using System.Collections.Generic;
using System.Threading.Tasks;
using ObreRel.Model;

namespace ObreRel.Services
{
    /// <summary>
    /// Platform service: the contacts stored on the device.
    /// </summary>
    public interface IUserContactsService
    {
        List<UserContact> FindContacts(string InContactsString);
        Task<IEnumerable<UserContact>> GetAllContacts();
    }
}

/*
 * The background refresh of the task lists after the sent list is shown, and the upload of a file
 * to an existing task.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.Model;

namespace ObreRel.DataSource
{
    public partial class TeamMemberDS
    {
        /// <summary>
        /// Refreshes the cached lists of the tasks I created and the tasks sent to me, so the next
        /// load of either list shows the server's state.
        /// </summary>
        public async Task GetCreatedandToStatistic()
        {
            await GetsentTask();
            await GetInboxTask(new ObservableCollection<TaskOfCurUser>());
        }

        /// <summary>
        /// Uploads a file to the task tid; fullresult carries the server's answer.
        /// </summary>
        public async Task<string> AttatchTask(int tid, int uid, byte[] file)
        {
            using (MRestService restService = new MRestService())
            {
                var result = await restService.UploadFiles(file, tid, "file", "file");
                fullresult = restService.fullresult;
                return result;
            }
        }
    }
}

using CYVOVAN.Core.Models.Mobile;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace Repository.Models.MobileModels
{
    /// <summary>
    /// Makes the scheduled booking of the booking control.
    /// </summary>
    public class BookingsModel
    {
        public ScheduledBooking Model { get; set; }

        /// <summary>
        /// Books the clinic on the date at the decimal hour (9.5 is 09:30) for 30 minutes and saves it
        /// for upload. False when no clinic is chosen or the save fails.
        /// </summary>
        public async Task<bool> LoadDetals(Clinics clinic, DateTime date, double time, string user, bool isFollowup, List<TorretecControl> controls)
        {
            if (clinic == null) return false;
            var start = date.Date.AddSeconds((int)(time * 60 * 60));
            Model = new ScheduledBooking
            {
                Id = Guid.NewGuid(),
                FacilityId = clinic.Id,
                StartTime = start,
                EndTime = start.AddMinutes(30),
                ChangedBy = user,
                Status = (int)StatusOptions.Active,
                ServerCreated = false
            };
            var repo = DependencyService.Get<IRepoService<SQLiteAsyncConnection>>();
            return await repo.InsertOrUpdate(Model, true);
        }
    }
}

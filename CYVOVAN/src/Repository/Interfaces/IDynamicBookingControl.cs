/*
 * Contract for a page model that receives a newly scheduled booking's id.
 */
using System;

namespace Repository.Interfaces
{
    public interface IDynamicBookingControl
    {
        Guid? NewScheduledBookingId { get; set; }
    }
}

/*
 * Links a facility to a project; both keys are nullable, so either side may be empty.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class FacilityProject
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
     
        public Guid? FacilityId { get; set; }
        public Guid? ProjectId { get; set; }

    }
}

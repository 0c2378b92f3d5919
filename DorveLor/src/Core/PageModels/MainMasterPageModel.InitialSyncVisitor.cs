using System;
using System.Linq;
using CYVOVAN.Core.Models.Mobile;
using Repository;
using CyvovanModelPerson = CYVOVAN.Core.Models.Mobile.Person;

namespace DorveLor.Core.PageModels
{
    public partial class MainMasterPageModel
    {
        // Moved out of Init (MainMasterPageModel.cs): another product's InitialSync visitor, left out of the build.
        void RegisterInitialSyncVisitor()
        {
            // Registered as the "InitialSync" download visitor. It returns other when any site id
            // can be found among posts, then jobs, then the first patient. It returns error when
            // none is found.
            _sync.RegisterCustomSyncDownloadVisitor("InitialSync", async (connection) =>
            {
                // Check if the user has not patient or consultations but has assigned resource
                var post = await connection.Table<Post>().Where(o => o.IsDeleted == 0).ToListAsync();
                var jobs = await connection.Table<Job>().Where(o => o.IsDeleted == 0).ToListAsync();
                var patients = await connection.Table<CyvovanModelPerson>().Where(o => o.IsDeleted == 0).FirstOrDefaultAsync();

                // Only the first assigned site id over all posts is used. A post whose
                // AssignedSites is null contributes nothing, although SelectMany then gets a null
                // sequence for it.
                var assignedSiteAccess = post.SelectMany(o => o.ResourceAssigned?.AssignedSites?.Select(x => (Guid?)x.SiteId))?.FirstOrDefault();

                if (assignedSiteAccess == null)
                    assignedSiteAccess = jobs
                        .Where(o => o.ResourceAssigned?.SelectedSite != null)
                        .Select(o => o.ResourceAssigned?.SelectedSite?.SiteId)
                        .FirstOrDefault();

                // Do this so it doesn't show patient app
                if (assignedSiteAccess == null)
                    assignedSiteAccess = patients?.ResourceAssigned.SelectedSite?.SiteId ?? patients?.ResourceAssigned.AssignedSites?.FirstOrDefault()?.SiteId;

                if (assignedSiteAccess != null)
                {
                    return ActioningState.other;
                }

                return ActioningState.error;
            });
        }
    }
}

using System;

namespace CYVOVAN.Core.Providers.Interfaces
{
    /// <summary>
    /// A page model that can refuse a switch to another project, for example while it holds
    /// unsaved data.
    /// </summary>
    public interface IProjectSwitcher
    {
        bool CanProjectBeSelected(Guid projectId);
    }
}

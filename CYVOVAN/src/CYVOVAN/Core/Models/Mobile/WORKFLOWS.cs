namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Workflow ids; COMPLETE is Repository.WorkFlows.Completed.
    /// </summary>
    public enum WORKFLOWS
    {
        COMPLETE = 8
    }
}

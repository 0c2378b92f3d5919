using System.Threading.Tasks;

namespace Torretec.Interfaces.Strategy
{
    /// <summary>
    /// One step of the app's start-up; Run does the step's work.
    /// </summary>
    public interface IStrategy
    {
        object Parameter { get; set; }
        object Result { get; }
        Task Run(bool backgroundInit = false);
    }
}

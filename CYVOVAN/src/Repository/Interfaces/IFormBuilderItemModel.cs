/*
 * Contract for a form-builder item: Init returns an object and Save returns a flag.
 */
namespace Repository.Interfaces
{
    public interface IFormBuilderItemModel
    {
        object Init();

        bool Save();
    }
}

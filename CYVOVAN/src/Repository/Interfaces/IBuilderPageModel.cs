/*
 * Contract for a form-builder page model: it lists missing required fields, tracks changes through
 * DirtyControls and ControlValues keyed by string, offers a reload flag and loads its details.
 */
using Torretec.Common.FormBuilder.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Repository.Interfaces
{
    public interface IBuilderPageModel
    {
        Task<List<TorretecControl>> GetMissingRequiredFields();
        System.Windows.Input.ICommand AddNewItemCommand { get; }
        bool DidDataChange();
        bool ReloadPending { get; set; }
        Task LoadDetails();
        List<string> DirtyControls { get; set; }
        System.Collections.ObjectModel.ObservableDictionary<string, object> ControlValues { get; set; }
    }
}

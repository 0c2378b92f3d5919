/*
 * Declares the state and operations a form context exposes. It holds string-keyed observable maps
 * for control values, visibility flags and validation messages. It also keeps a map of initial
 * values and a list of dirty control names. Two maps of async delegates are keyed by string:
 * context functions and custom validations.
 */
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Models;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using FreshMvvm;

namespace Torretec.Common.FormBuilder.Interfaces
{
    public interface ITorretecFormBuilderContext
    {

        FormBuilder FormBuilder { get; set; }

        ObservableDictionary<string, object> ControlValues { get; set; }

        ObservableDictionary<string, bool> ControlVisibility { get; set; }

        object CurrentItem { get; set; }

        ICommand CancelCommand { get; }

        IPageModelCoreMethods CoreMethods { get; set; }

        void ReverseInit(object returnedData);

        public event EventHandler<ReverseInitArgs> OnReverseInit;

        public Guid? CurrentModalControlId { get; set; }

        public bool IsControlsLoaded { get; set; }

        void SetupControlValues();

        Dictionary<string, object> InitialControlValues { get; set; }

        List<string> DirtyControls { get; set; }

        ObservableDictionary<string, string> ControlValidationMessages { get; set; }

        /// <summary>
        /// Each entry maps a string key to an async predicate that takes one object argument and
        /// yields a bool.
        /// </summary>
        Dictionary<string, Func<object, Task<bool>>> ContextFunctions { get; set; }

        bool ReloadPending { get; set; }

        Dictionary<string, Func<object, Task<bool>>> CustomValidations { get; set; }

    }
}

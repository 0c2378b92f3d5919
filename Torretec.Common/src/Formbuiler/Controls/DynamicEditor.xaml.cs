/*
 * Wraps the XAML-created MaterialEditor, txtEditor, as one multi-line field of a dynamic form that
 * a TorretecControl definition describes. The constructor copies the definition's label, required
 * flag, pattern and length limits onto the editor. It binds the validation message and the view's
 * visibility by path against the shared form context, and binds the editor's text through
 * IsDisabledChange and InitEditor. The definition's ValidationTriggered event runs the editor's
 * own validation check.
 */
using System;
using Torretec.Common.Formbuiler.CustomControls.Material;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicEditor : ContentView
    {
        /// <summary>
        /// Form context shared by every field; it also becomes the BindingContext, so each path
        /// binding in this view resolves against it.
        /// </summary>
        ITorretecFormBuilderContext MainContext { get; set; }
        MaterialEditor txtEditorControl;
        ReadonlyControlLabel readonlyControlLabel;
        /// <summary>
        /// Builds a multi-line input from one field definition. TorretecControl is assigned before
        /// IsDisabledChange because that path binds the text to the definition's BindingProperty.
        /// </summary>
        public DynamicEditor(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            // Multi-line input always gets the plain text keyboard, whatever the definition's
            // value type.
            txtEditor.KeyboardType = Keyboard.Text;
            TorretecControl = control;
            // BindingContext must be set before the bindings below so the text, visibility and
            // validation-message paths find the context at once.
            BindingContext = MainContext = context;
            // A null IsDisabled counts as enabled. The state goes straight to the editor, so the
            // IsDisabled property keeps its default of false.
            IsDisabledChange(control.IsDisabled ?? false);
            TorretecControl.ValidationTriggered += (a, b) =>
            {
                txtEditor.TriggerValidationCheck();
            };
            // For a BindingControlId of "notes" the path becomes ControlVisibility[notes], an
            // indexer lookup on the context.
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]");

            // Only an explicit true selects the non-material label; null or false keeps the
            // floating material label.
            if (control.DisableMaterialLabel == true)
            {
                this.txtEditor.NonMaterialLabel = control.Text;
            }
            else
            {
                this.txtEditor.Label = control.Text;
            }
            this.IsRequired = control.IsRequired ?? false;
            // The message comes from a context property named by the definition, so a validation
            // message the context changes shows up on the editor.
            txtEditor.SetBinding(BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty);
            // Pattern and length limits are copied only when the definition gives them; otherwise
            // the editor keeps its own defaults.
            if (!string.IsNullOrEmpty(control.Pattern))
                this.txtEditor.Pattern = control.Pattern;
            if (control.MaxLength != null)
                this.txtEditor.MaxLength = control.MaxLength;
            if (control.MinLength != null)
                this.txtEditor.MinLength = control.MinLength;
        }

        /// <summary>
        /// Reuses the XAML-created editor when there is one, and txtEditorControl refers to that
        /// same instance. TorretecControl must already be set, because its BindingProperty is read
        /// here.
        /// </summary>
        private void InitEditor()
        {
            if (txtEditor == null)
            {
                txtEditor = new MaterialEditor();
            }
            txtEditorControl = txtEditor;
            txtEditor.SetBinding(MaterialEditor.TextProperty, TorretecControl.BindingProperty);
        }
        public static BindableProperty IsDisabledProperty = BindableProperty.Create(
         nameof(IsDisabled),
         typeof(bool),
         typeof(DynamicEntry),
         false,
         BindingMode.TwoWay);
        /// <summary>
        /// Bindings write through SetValue and skip this setter, so only direct assignments reach
        /// IsDisabledChange; an unchanged value returns early.
        /// </summary>
        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }
            set
            {
                if (IsDisabled == value) { return; }

                SetValue(IsDisabledProperty, value);
                IsDisabledChange(value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Each call re-runs InitEditor, which re-applies the text binding from the current
        /// definition before the enabled state is set.
        /// </summary>
        void IsDisabledChange(bool value)
        {
            InitEditor();
            if (txtEditor == null)
            {
                InitEditor();
            }
            // Enabled is the inverse of disabled: true disables input.
            txtEditor.IsEnabled = !value;
        }
        private TorretecControl _torretecControl;
        public TorretecControl TorretecControl
        {
            get => _torretecControl;
            set
            {
                // Assigning the same definition again raises no change notification; a new
                // definition is not rebound until IsDisabledChange runs.
                if (object.Equals(_torretecControl, value))
                {
                    return;
                }

                _torretecControl = value;
                OnPropertyChanged();
            }
        }
        private static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {

        }
        public static BindableProperty IsRequiredProperty = BindableProperty.Create(
            nameof(IsRequired),
            typeof(bool),
            typeof(DynamicEditor),
            false,
            BindingMode.TwoWay
        , null, new BindableProperty.BindingPropertyChangedDelegate(isrequiredChanged));
        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                if (IsRequired == value) { return; }

                SetValue(IsRequiredProperty, value);
                OnPropertyChanged();
            }
        }
    }
}

/*
 * Describes one form-builder control: its type, caption, validation limits, styling, nested and
 * action controls, and optional setup objects for lookups, popups, dates, formulas, multi-instance
 * sections and online search. BindingControlId builds a unique key from the parent id, instance
 * number and control id, and the two binding properties place that key into indexer paths on the
 * form's ControlValues and ControlValidationMessages. Alias properties below read and write the
 * same backing properties and are left out of JSON so each value is serialized once. The
 * converters DateValue and DoubleValue read Value, which is DefaultValue.
 */
using System;
using System.Collections.Generic;
using Torretec.Common.FormBuilder.Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.Models
{

    public class TorretecControl
    {
        /// <summary>
        /// Every new control gets a fresh Guid; JSON deserialization then replaces it with the
        /// stored ControlId.
        /// </summary>
        public TorretecControl()
        {
            ControlId = Guid.NewGuid();
        }

        public Guid ControlId { get; set; }

        public Guid? ParentControlId { get; set; }

        public TorretecControlType ControlType { get; set; }

        public TorretecValueType ValueType { get; set; }

        public string Text { get; set; }

        public string Hint { get; set; }

        /// <summary>
        /// This uses the same key as BindingProperty, so a control's value and its message are
        /// found under matching entries.
        /// </summary>
        public string ValidationMessageBindingProperty => $"ControlValidationMessages[{BindingControlId}]";

        public string BindingProperty => $"ControlValues[{BindingControlId}]";

        /// <summary>
        /// Each part present is followed by "___". With a parent id P and InstanceNum 2 the key is
        /// "P___2___" plus ControlId; with neither, it is just ControlId. This keeps repeated
        /// instances of one control apart.
        /// </summary>
        public string BindingControlId => $"{(ParentControlId.HasValue ? ParentControlId.ToString() + "___" : "")}{(InstanceNum.HasValue ? InstanceNum.ToString() + "___" : "")}{ControlId}";

        public string PropertyName { get; set; }

        public bool? IsRequired { get; set; }

        public bool? IsDisabled { get; set; }

        public bool? IsReadonly { get; set; }

        public bool? IsViewModelProperty { get; set; }

        public object DefaultValue { get; set; }

        public string GroupName { get; set; }

        public string FormIdentifier { get; set; }

        public string GroupIdentifier { get; set; }

        public int? InstanceNum { get; set; }

        public string Pattern { get; set; }

        public int? MaxLength { get; set; }

        public int? MinLength { get; set; }

        public object MinValue { get; set; }

        public object MaxValue { get; set; }

        public string Prefix { get; set; }

        public string Postfix { get; set; }

        public string MaxValueMessage { get; set; }

        public string MinValueMessage { get; set; }

        public bool? Excluded { get; set; }

        public View CustomControl { get; set; }

        public Guid? GroupId { get; set; }

        public string ClassName { get; set; }

        public event EventHandler ValidationTriggered;

        public LookupSetup LookupSetup { get; set; }

        public PopupSetup PopupSetup { get; set; }

        public DateSetup DateSetup { get; set; }

        public FormulaSetup FormulaSetup { get; set; }

        public MultiInstanceSetup MultiInstanceSetup { get; set; }

        public List<ControlVisibilityDependent> ControlVisibilityDependents { get; set; }

        public List<TorretecControl> InnerControls { get; set; }

        public List<ControlLookup> ControlLookups { get; set; }

        public TorretecOnlineSearchParams TorretecOnlineSearchParams { get; set; }

        public string BackgroundColor { get; set; }

        public string TextColor { get; set; }

        public List<TorretecControl> InnerActionControls { get; set; }

        /// <summary>
        /// Each delegate receives this control and the form-builder context and returns a bool.
        /// </summary>
        public List<Func<TorretecControl, ITorretecFormBuilderContext, bool>> Actions { get; set; }

        public bool? DoNotAddView { get; set; }

        public bool? DisableMaterialLabel { get; set; }

        public bool? AllowNA { get; set; }

        /// <summary>
        /// EventArgs is passed as null, and nothing happens when there are no subscribers.
        /// </summary>
        public void TriggerValidation()
        {
            ValidationTriggered?.Invoke(this, null);
        }

        public int GroupSequence { get; set; }
        public int ControlSequence { get; set; }

        public Dictionary<string, string> CustomSettings { get; set; }

        /// <summary>
        /// The server's form-builder control type, when the control came from a server form.
        /// </summary>
        public int? FormBuilderControlTypeId { get; set; }

        /// <summary>
        /// Set when the control only carries an error and is not itself a missing field.
        /// </summary>
        public bool? ErrorOnly { get; set; }

        public string ReferenceName { get; set; }

        public bool IsQiControl { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsHidden { get; set; }

        /// <summary>
        /// The caption to name the control in a message; the property name when it has no caption.
        /// </summary>
        /// <summary>
        /// The caption with an asterisk when the control is required.
        /// </summary>
        [JsonIgnore]
        public string FormattedLabelWithAsterix => IsRequired == true ? $"{Text} *" : Text;

        /// <summary>
        /// The value a value control (such as a slider) shows, and the copy kept of it when the form
        /// was last stored.
        /// </summary>
        public object TypedValue { get; set; }

        public object StoredTypedValue { get; set; }

        [JsonIgnore]
        public string FormattedLabelWithEmptySentence => string.IsNullOrWhiteSpace(Text) ? PropertyName : Text;

        // Names the questionnaire forms use for the properties above.
        [JsonIgnore]
        public Guid Id { get => ControlId; set => ControlId = value; }

        [JsonIgnore]
        public string Header { get => Text; set => Text = value; }

        [JsonIgnore]
        public string Message { get => Hint; set => Hint = value; }

        [JsonIgnore]
        public bool? IsReadOnly { get => IsReadonly; set => IsReadonly = value; }

        [JsonIgnore]
        public bool IsEnabled { get => IsDisabled != true; set => IsDisabled = !value; }

        [JsonIgnore]
        public List<ControlLookup> LookupValues { get => ControlLookups; set => ControlLookups = value; }

        [JsonIgnore]
        public object Value { get => DefaultValue; set => DefaultValue = value; }

        /// <summary>
        /// The control's value as a date (now when it has none).
        /// </summary>
        [JsonIgnore]
        public DateTime DateValue => Value == null ? DateTime.Now : Convert.ToDateTime(Value, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The control's value as a number (0 when it has none).
        /// </summary>
        [JsonIgnore]
        public double DoubleValue => Value == null ? 0 : Convert.ToDouble(Value, System.Globalization.CultureInfo.InvariantCulture);

        [JsonIgnore]
        public List<ControlVisibilityDependent> VisibilityDependents { get => ControlVisibilityDependents; set => ControlVisibilityDependents = value; }
    }


    /// <summary>
    /// Holds a format string and the ids of controls whose values are used with it.
    /// </summary>
    public class MultiInstanceSetup
    {
        public string StringFormat { get; set; }

        public List<Guid> ControlValueIds { get; set; }

    }

    /// <summary>
    /// The delegates let the owner supply filtering, the initial value and change handling for
    /// lookup controls.
    /// </summary>
    public class LookupSetup
    {
        public bool? ShowFilter { get; set; }

        public string CascadeBindingControlId { get; set; }

        public bool? InitialFilterLoad { get; set; }

        public bool? LookupsHasSeperateBindings { get; set; }

        public Func<Formbuiler.Controls.DynamicSearchPopup, string, string, System.Threading.Tasks.Task<List<ControlLookup>>> OnFilter { get; set; }

        public Func<Formbuiler.Controls.DynamicBindablePicker, string, System.Threading.Tasks.Task<ControlLookup>> GetInitialValue { get; set; }

        public Func<Formbuiler.Controls.DynamicBindablePicker, string, System.Threading.Tasks.Task<ControlLookup>> OnItemChanged { get; set; }
    }

    public class PopupSetup
    {
        public Color HeaderBackgroundColor { get; set; }

        public bool ShowCloseButton { get; set; }

        public Color? OverlayBackgroundColor { get; set; }

        public Thickness? Margin { get; set; }
    }

    public class LookupFilterEventArgs
    {
        public string OldValue { get; set; }

        public string NewValue { get; set; }
    }

    /// <summary>
    /// Bounds and default for date controls; all are optional.
    /// </summary>
    public class DateSetup
    {
        public DateTime? MinValue { get; set; }

        public DateTime? MaxValue { get; set; }

        public DateTime? DefaultDate { get; set; }

        public bool? MaxValueIsCurrentDate { get; set; }

        public bool? MinValueIsCurrentDate { get; set; }

        public bool? ShowSetCurrentDateTime { get; set; }
    }

    /// <summary>
    /// Holds a formula, the ids of the controls it reads, and the id of the control that receives
    /// the result.
    /// </summary>
    public class FormulaSetup
    {
        public string Formula { get; set; }

        public List<Guid> FormulControlIds { get; set; }

        public Guid ControlIdToSetResult { get; set; }
    }

    /// <summary>
    /// Describes the API search URL, the result type name, and which properties supply the key,
    /// display and detail text.
    /// </summary>
    public class TorretecOnlineSearchParams
    {
        public string ApiSearchUrl { get; set; }

        public string

         TypeAssemblyQualifiedName
        { get; set; }

        public string KeyPropertyName { get; set; }

        public string DisplayPropertyName { get; set; }

        public string DetailDisplayPropertyName { get; set; }

        public string ImageSource { get; set; }
    }
}

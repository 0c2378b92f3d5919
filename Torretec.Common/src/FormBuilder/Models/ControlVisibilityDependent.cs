using System;
using System.Collections.Generic;

namespace Torretec.Common.FormBuilder.Models
{
    /// <summary>
    /// A rule on a control that depends on the value of another control (ControlId): it decides
    /// the control's visibility, or a value to set on it.
    /// </summary>
    public class ControlVisibilityDependent
    {
        public Guid ControlId { get; set; }

        public Guid? ParentControlId { get; set; }

        public int? InstanceNum { get; set; }

        /// <summary>
        /// The key of the control the rule reads, built like TorretecControl.BindingControlId.
        /// </summary>
        public string BindingControlId => $"{(ParentControlId.HasValue ? ParentControlId.ToString() + "___" : "")}{(InstanceNum.HasValue ? InstanceNum.ToString() + "___" : "")}{ControlId}";

        public VisibilityDependentType Type { get; set; }

        public DependantType DependantType { get; set; }

        public object Value { get; set; }

        public string QuestionValue { get; set; }

        public int DependentGroup { get; set; }

        public Dictionary<string, object> DependentGroupData { get; set; }

        public Guid? FormId { get; set; }

        public BasedOnPoints BasedOnPoints { get; set; }

        public CountPositives CountPositive { get; set; }

        public CountPositivesOnChange CountPositivesOnChange { get; set; }

        public List<PointCalc> PointCalcs { get; set; }

        /// <summary>
        /// The rule sets a value rather than deciding visibility.
        /// </summary>
        public bool SetValue => DependantType == DependantType.SetValue;

        public bool IsVisibilityCheck => DependantType == DependantType.Visibility || DependantType == DependantType.NestedVisibility;
    }
}

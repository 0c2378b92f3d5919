/*
 * Lists the comparison and calculation kinds for visibility dependencies, numbered implicitly from
 * 0 to 22 in declaration order. The trailing members are aliases that reuse earlier values, so
 * they add no numbers; EqualTo and Equals are the same value, 0.
 */
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Models.Interfaces;
using NCalc;

namespace Torretec.Common.FormBuilder.Models
{
    public enum VisibilityDependentType
    {
        Equals = 0,
        GreaterThan,
        LessThan,
        GreaterThanOrEquals,
        LessThanOrEquals,
        NotEquals,
        Contains,
        NotContains,
        EqualsPropertyItem,
        NotEqualsPropertyItem,
        None,
        PointsCalc,
        BasedOnPoints,
        CountPositive,
        Sum,
        CountPositiveOnChange,
        IncrementFieldChange,
        HasAnyPermissions,
        SetValue,
        CalculatePointsAfterSave,
        TotalPointsAfterSave,
        CountPositiveAfterSave,
        MappedPropertyItemId,

        // Names the questionnaire mapping and the woundcare forms use for the members above.
        EqualTo = Equals,
        /// <summary>
        /// Because aliases share values, Enum.ToString on a shared value such as 5 may give either
        /// name, while parsing either name yields the same value.
        /// </summary>
        NotEqual = NotEquals,
        GreaterThanOrEqual = GreaterThanOrEquals,
        LessThanOrEqual = LessThanOrEquals,
        PointCalc = PointsCalc,
        SumOfControl = Sum,
        IncrementFieldOnChange = IncrementFieldChange,
        PermissionControl = HasAnyPermissions
    }
}

/*
 * Kinds of control dependency, numbered 0 to 2, then 5 and 6; no member has 3 or 4.
 */
namespace Torretec.Common.FormBuilder.Models
{
    public enum DependantType
    {
        Visibility = 0,
        SetValue,
        AfterSave,
        NestedVisibility = 5,
        PatientKnowledgeBase = 6
    }
}

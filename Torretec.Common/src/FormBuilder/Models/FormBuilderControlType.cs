namespace Torretec.Common.FormBuilder.Models
{
    /// <summary>
    /// The server form builder's control types, as compared with TorretecControl.FormBuilderControlTypeId.
    /// </summary>
    public enum FormBuilderControlType
    {
        Label = 1,
        Multiline = 2,
        CheckboxGroup = 3,
        Signature = 4,
        Image = 5,
        Video = 6,
        File = 7,
        LabelButton = 8
    }
}

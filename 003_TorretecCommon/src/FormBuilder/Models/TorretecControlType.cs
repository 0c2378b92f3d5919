namespace Torretec.Common.FormBuilder.Models
{
    /// <summary>
    /// Entry is 1 and each later member takes the next number, so Label is 2 and BookingControl is
    /// 33. Inserting or reordering members changes every later value.
    /// </summary>
    public enum TorretecControlType
    {
        Entry = 1,
        Label,
        Image,
        Editor,
        DatePicker,
        Switch,
        BindablePicker,
        CheckboxList,
        GpsCapture,
        CustomYesNoCheckBox,
        CurrentTime,
        ImageMap,
        ImageWithGps,
        OcrImage,
        VoiceNote,
        GpsDraggablePin,
        FormBindablePicker,
        CustomSwitch,
        CustomSwitchWithDetail,
        AutoComplete,
        QRScan,
        ImageGallery,
        Signature,
        DynamicCustomYesNoWIthFileUpload,
        MultipleInstance,
        MultiCheckbox,
        RadioButton,
        Button,
        Popup,
        LabelNoFrame,
        Time,
        StringOrBarcode,
        BookingControl
    }
}

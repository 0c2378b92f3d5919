/*
 * Turns form-control descriptions into Xamarin.Forms views and supplies the helpers those forms
 * need. GetFormControl picks a view class from a control's ControlType, and
 * GetFormControlTypeDefault gives the starting value for a control type. GetControlLabel builds a
 * caption row that marks required fields, and GetKeyboardType maps a value type to an on-screen
 * keyboard. All members are static and keep no shared state, so they can be called in any order.
 */
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder
{
    public class ControlFactory
    {
        /// <summary>
        /// A non-null CustomControl wins over ControlType, and that same instance is returned
        /// as-is, with no new view built. Otherwise each call builds a new view from the control
        /// and the builder context.
        /// </summary>
        public static View GetFormControl(TorretecControl torretecControl, ITorretecFormBuilderContext context)
        {
            if (torretecControl.CustomControl != null)
            {
                return torretecControl.CustomControl;
            }

            switch (torretecControl.ControlType)
            {
                case TorretecControlType.Entry:
                    return new DynamicEntry(torretecControl, context);

                case TorretecControlType.StringOrBarcode:
                    return new DynamicEntryOrBarcode(torretecControl, context);

                case TorretecControlType.Switch:
                    return new DynamicCheckbox(torretecControl, context);

                case TorretecControlType.CustomSwitch:
                // Both custom switch variants share one view class, so any difference between them
                // has to be handled inside CustomToggleSwitch.
                case TorretecControlType.CustomSwitchWithDetail:
                    return new CustomToggleSwitch(torretecControl, context);

                case TorretecControlType.DatePicker:
                    return new DynamicDatePicker(torretecControl, context);

                case TorretecControlType.Time:
                    return new DynamicTimePicker(torretecControl, context);

                case TorretecControlType.AutoComplete:
                    return new DynamicSearch(torretecControl, context);

                case TorretecControlType.RadioButton:
                    return new DynamicRadioGroup(torretecControl, context);

                case TorretecControlType.ImageGallery:
                    // The two false arguments are passed as fixed values, so every gallery made
                    // here gets the same settings for them.
                    return new DynamicImageGallery(torretecControl, context, false, false);

                case TorretecControlType.MultiCheckbox:
                    return new DynamicMultipleCheckbox(torretecControl, context);

                case TorretecControlType.CustomYesNoCheckBox:
                    return new DynamicButtonPicker(torretecControl, context);

                case TorretecControlType.Image:
                    return new DynamicImage(torretecControl, context);

                case TorretecControlType.DynamicCustomYesNoWIthFileUpload:
                    return new DynamicCustomYesNoWIthFileUpload(torretecControl, context);

                case TorretecControlType.Editor:
                    return new DynamicEditor(torretecControl, context);

                case TorretecControlType.LabelNoFrame:
                    return new DynamicLabelNoFrame(torretecControl, context);

                case TorretecControlType.BindablePicker:
                    return new DynamicBindablePicker(torretecControl, context);

                case TorretecControlType.MultipleInstance:
                    return new DynamicMultipleInstance(torretecControl, context);
                case TorretecControlType.Popup:
                    return new DynamicPopup(torretecControl, context);

                case TorretecControlType.Button:
                    return new DynamicButton(torretecControl, context);

                case TorretecControlType.Signature:
                    return new DynamicSignatureView(torretecControl, context);

                // Any type without its own case, including Label, GpsCapture and CheckboxList,
                // falls back to a DynamicLabel rather than throwing.
                default:
                    return new DynamicLabel(torretecControl, context);
            }
        }

        /// <summary>
        /// Text-like types start as an empty string, Switch as false, and the list types as new
        /// empty collections. Every other type, listed or not, starts as null. A new collection is
        /// made on each call, so two controls never share one default list.
        /// </summary>
        public static object GetFormControlTypeDefault(
            TorretecControlType controlType)
        {
            switch (controlType)
            {
                case TorretecControlType.Label:
                case TorretecControlType.Entry:
                case TorretecControlType.GpsCapture:
                case TorretecControlType.StringOrBarcode:
                    return "";

                case TorretecControlType.Image:
                    return "";

                case TorretecControlType.Editor:
                    return "";

                case TorretecControlType.DatePicker:
                case TorretecControlType.Time:
                    return null;

                case TorretecControlType.Switch:
                    return false;

                case TorretecControlType.BindablePicker:
                    return null;

                case TorretecControlType.CheckboxList:
                    return new List<string>();

                case TorretecControlType.DynamicCustomYesNoWIthFileUpload:
                    return null;

                case TorretecControlType.ImageGallery:
                    // Each gallery entry pairs a photo item with a geolocator Position, so the
                    // default is an empty list of such pairs.
                    return new List<System.Tuple<PhotoPageModelItem, Plugin.Geolocator.Abstractions.Position>>();

                case TorretecControlType.Signature:
                    return null;

                case TorretecControlType.MultipleInstance:
                    return new System.Collections.ObjectModel.ObservableCollection<MultiInstanceModel>();

                case TorretecControlType.BookingControl:
                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns a horizontal row holding an optional asterisk and then the caption, so the
        /// asterisk appears left of the text.
        /// </summary>
        public static StackLayout GetControlLabel(TorretecControl dynamicControl)
        {
            StackLayout templabel = new StackLayout() { Orientation = StackOrientation.Horizontal };
            // Right padding is 40 only when there is caption text. For example, Text "Name" gives
            // Thickness(0,0,40,0), while null or "" gives zero padding.
            templabel.Padding =
                 new Thickness(0, 0, (string.IsNullOrEmpty(dynamicControl.Text) ? 0 : 40), 0);
            // IsRequired is nullable, and GetValueOrDefault treats null as not required, so no
            // asterisk is added.
            if (dynamicControl.IsRequired.GetValueOrDefault())
            {
                Label required = new Label() { Text = "*" };
                required.HorizontalOptions = LayoutOptions.Start;
                required.TextColor = Color.FromHex("#e53935");
                templabel.Children.Add(required);
            }
            Label text = new Label() { Text = dynamicControl.Text };
            text.HorizontalOptions = LayoutOptions.Start;
            text.TextColor = Color.FromHex("#212121");
            templabel.Children.Add(text);
            return templabel;
        }

        /// <summary>
        /// Int and Decimal both get the numeric keyboard. Text, and any value type without a case,
        /// gets the text keyboard.
        /// </summary>
        public static Keyboard GetKeyboardType(TorretecValueType valueType)
        {
            switch (valueType)
            {
                case TorretecValueType.Text:
                    return Keyboard.Text;

                case TorretecValueType.Int:
                case TorretecValueType.Decimal:
                    return Keyboard.Numeric;

                case TorretecValueType.Email:
                    return Keyboard.Email;

                case TorretecValueType.Telephone:
                    return Keyboard.Telephone;

                default:
                    return Keyboard.Text;
            }
        }
    }
}

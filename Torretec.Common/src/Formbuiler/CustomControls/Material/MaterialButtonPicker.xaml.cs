/*
 * A row of tappable, single-select Material buttons built from a string list, with the chosen
 * button's position exposed as a nullable SelectedIndex. IsChecked is a nullable-bool view of the
 * same choice. The change callbacks of the two properties set each other, so binding either one
 * keeps both in step. Setting ItemsSource rebuilds the frames and the Buttons list that the
 * SelectedIndex callback recolours. Each tap writes the tapped item's position to SelectedIndex.
 */
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialButtonPicker : BaseMaterialContentView
    {
        public static BindableProperty FrameColorProperty = BindableProperty.Create("FrameColor", typeof(Color?), typeof(MaterialButtonPicker), Color.FromHex("#FFFFFF01FFFFFF01FFFFFF01FFFFFF01"), BindingMode.TwoWay, null, null, null, null);

        public Color FrameColor
        {
            get => (Color)GetValue(FrameColorProperty);
            set
            {
                if (FrameColor == value)
                {
                    return;
                }
                SetValue(FrameColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Label TextLabel;

        /// <summary>
        /// Maps the bool onto a two-button layout: true selects index 1, false selects index 0,
        /// null clears the selection. Any change also clears ValidationMessage and reruns
        /// TriggerTextColor.
        /// </summary>
        public static BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(bool?), typeof(MaterialButtonPicker), defaultValue: null, BindingMode.TwoWay, null,
          (a, o, n) =>
          {
              ((MaterialButtonPicker)a).ValidationMessage = null;
              if (o == n)
              {
                  return;
              }

              ((MaterialButtonPicker)a).TriggerTextColor();

              if (n == null)
              {
                  ((MaterialButtonPicker)a).SelectedIndex = null;
              }
              if (n is bool)
              {
                  bool newValue = (bool)n;
                  ((MaterialButtonPicker)a).SelectedIndex = newValue ? 1 : 0;
              }
          });

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set
            {
                if (IsChecked == value)
                {
                    return;
                }
                SetValue(IsCheckedProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recolours every button white with black text, then highlights the new index, and maps
        /// back to IsChecked: index 1 gives true, any other int gives false, null gives null.
        /// Example with two items: tapping the second sets SelectedIndex to 1, which sets IsChecked
        /// to true, whose callback sets SelectedIndex to 1 again, and the setter skips that as
        /// equal.
        /// </summary>
        public static BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int?), typeof(MaterialButtonPicker), defaultValue: null, BindingMode.TwoWay, null,
          (a, o, n) =>
          {
              ((MaterialButtonPicker)a).ValidationMessage = null;
              if (o == n)
              {
                  return;
              }
              var obj = (MaterialButtonPicker)a;
              foreach (var btn in obj.Buttons)
              {

                  btn.Item1.BackgroundColor = Color.White;
                  btn.Item2.TextColor = Color.Black;
              }

              if (obj.Buttons != null && obj.Buttons.Count > 0 && n != null && (int)n >= 0 && (int)n < obj.Buttons.Count)
              {
                  // An index outside Buttons leaves no button highlighted.
                  // The highlight colour comes from the hidden "color" label, so it follows the
                  // PrimaryBlue resource.
                  obj.Buttons[(int)n].Item1.BackgroundColor = obj.color.BackgroundColor;
                  obj.Buttons[(int)n].Item2.TextColor = Color.White;
              }

              obj.TriggerTextColor();

              if (n == null)
              {
                  obj.IsChecked = null;
              }

              if (n is int)
              {
                  int newValue = (int)n;
                  obj.IsChecked = (newValue == 1 ? true : false);
              }
          });

        public int? SelectedIndex
        {
            get => (int?)GetValue(SelectedIndexProperty);
            set
            {
                if (SelectedIndex == value)
                {
                    return;
                }
                SetValue(SelectedIndexProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The callback passes only the new list, so every change discards and rebuilds all
        /// buttons.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IList), typeof(MaterialButtonPicker), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
               ((MaterialButtonPicker)bindable).OnItemsSourceChanged((IList)newVal));

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set
            {
                if (ItemsSource == value)
                {
                    return;
                }
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }
        private StackLayout _publicMainStack;
        public StackLayout PublicMainStack
        {
            get => _publicMainStack;
            set
            {
                if (_publicMainStack == value)
                {
                    return;
                }
                _publicMainStack = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds one frame and its label per ItemsSource entry, in list order, so a position here
        /// equals a SelectedIndex value.
        /// </summary>
        public List<Tuple<Frame, Label>> Buttons = new List<Tuple<Frame, Label>>();

        /// <summary>
        /// Clears the old buttons first, so a null list leaves the picker empty.
        /// </summary>
        private void OnItemsSourceChanged(IList list)
        {


            ButtonStack.Children.Clear();
            Buttons.Clear();
            if (list == null)
            {
                return;
            }
            foreach (var lookup in list)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                var frame = new Frame
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.White,
                    HasShadow = true,
                    Visual = VisualMarker.Material,
                    CornerRadius = 10,
                };

                var stack = new StackLayout { };

                // Each item is cast to string, so the list must hold strings or nulls, and any
                // other item type throws here.
                var text = new Label
                {
                    Text = (string)lookup,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.Black
                };
                stack.Children.Add(text);
                tapGestureRecognizer.Tapped += (s, e) =>
               {
                   // The position is looked up again at tap time with IndexOf, so duplicate
                   // entries all resolve to the first match: in ["A", "A"] tapping the second
                   // gives 0.
                   SelectedIndex = list.IndexOf(lookup);
               };
                frame.GestureRecognizers.Add(tapGestureRecognizer);
                Buttons.Add(new Tuple<Frame, Label>(frame, text));
                frame.Content = stack;
                ButtonStack.Children.Add(frame);
            }
            // Rebuilding does not change SelectedIndex, so its callback does not run; this block
            // reapplies the highlight to the new buttons, using the same colours as that callback.
            if (SelectedIndex.HasValue && SelectedIndex.Value >= 0 && SelectedIndex.Value < Buttons.Count)
            {
                Buttons[SelectedIndex.Value].Item1.BackgroundColor = color.BackgroundColor;
                Buttons[SelectedIndex.Value].Item2.TextColor = Color.White;
            }


        }

        public MaterialButtonPicker()
        {
            // Must run first, because lblLabel and MainStack are only assigned by
            // InitializeComponent.
            InitializeComponent();
            TextLabel = lblLabel;
            PublicMainStack = MainStack;


        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Reruns TriggerTextColor after the base handling, just as the IsChecked and
            // SelectedIndex callbacks do.
            TriggerTextColor();
        }
    }
}

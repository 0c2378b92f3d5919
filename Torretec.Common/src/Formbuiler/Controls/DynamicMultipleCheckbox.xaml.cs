/*
 * Shows a form field as a list of checkbox rows, one per lookup option, and keeps a set of chosen
 * Guid ids in step with those boxes. The constructor binds the control to the form context and
 * then assigns ControlLookups, whose change handler rebuilds every row and first marks options
 * whose ids are already in SelectedIds. In the usual mode each box's change handler adds or
 * removes its id in SelectedIds, while a new SelectedIds value checks or unchecks the boxes
 * through SetChecked. When the lookup setup asks for separate bindings, each box instead binds
 * TwoWay to its own property on the context, and SelectedIds is not bound.
 */
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Primitives;
using Torretec.Common.Converters;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicMultipleCheckbox : BaseMaterialContentView
    {
        /// <summary>
        /// Serves as this view's BindingContext and as the source for each checkbox in
        /// separate-bindings mode.
        /// </summary>
        ITorretecFormBuilderContext MainContext;

        #region Public Properties

        public static BindableProperty SelectedIdsProperty =
            BindableProperty.Create(nameof(SelectedIds), typeof(ObservableCollection<Guid>), typeof(ControlLookup),
            new ObservableCollection<Guid>(), propertyChanged: (c, o, n) =>
              {
                  var control = (DynamicMultipleCheckbox)c;
                  // Ids that arrive before the options exist are not lost: the ControlLookups
                  // handler reads SelectedIds again when the rows are built.
                  if (control.ControlLookups == null) return;
                  var _List = n as ObservableCollection<Guid>;
                  // A null or empty list means nothing is selected, so every option still checked
                  // is unchecked along with its box.
                  if (n == null || (_List != null && _List.Count == 0))
                  {
                      if (control.ControlLookups != null && control.ControlLookups.Any(q => q.Checked))
                      {
                          // ToList takes a snapshot first, because SetChecked changes the Checked
                          // flags that the Where filter reads.
                          foreach (var item in control.ControlLookups.Where(q => q.Checked).ToList())
                          {
                              SetChecked(control, item, false);
                          }
                      }
                  }
                  else
                  {
                      var _SelectedIds = n as ObservableCollection<Guid>;
                      if (_SelectedIds != null)
                          foreach (var check in _SelectedIds)
                          {
                              // Guid.ToString gives lowercase hyphenated text, so the option Id
                              // must be in that same form, with any letter case, to match; for
                              // example Id "AB12…" matches Guid "ab12…".
                              var found = control.ControlLookups.FirstOrDefault(p => p.Id.ToLower() == check.ToString().ToLower());
                              if (found != null)
                                  SetChecked(control, found, true);
                          }
                  }
              }, defaultBindingMode: BindingMode.OneWay);

        // Sets the option's Checked flag and the shown checkbox with it: rows are built in the same
        // order as ControlLookups, so the option's index finds its row.
        static void SetChecked(DynamicMultipleCheckbox control, ControlLookup item, bool isChecked)
        {
            item.Checked = isChecked;
            // SetChecked can raise the box's IsCheckedChanged handler; when it checks a box, that
            // handler finds the id already in SelectedIds and adds nothing.
            var index = control.ControlLookups.IndexOf(item);
            if (index >= 0 && index < control.InstanceStack.Children.Count
                && control.InstanceStack.Children[index] is StackLayout row
                && row.Children.FirstOrDefault() is RadCheckBox box)
                box.IsChecked = isChecked;
        }

        public static BindableProperty ControlLookupsProperty =
            BindableProperty.Create(nameof(ControlLookups), typeof(ObservableCollection<ControlLookup>), typeof(ControlLookup),
            default(ObservableCollection<ControlLookup>), propertyChanged: (c, o, n) =>
              {
                  var control = (DynamicMultipleCheckbox)c;
                  // Rows are rebuilt from scratch on every new collection, so boxes for the old
                  // options and their handlers drop out of the layout.
                  control.InstanceStack.Children.Clear();
                  if (n == null) return;
                  var _Lookups = n as ObservableCollection<ControlLookup>;
                  if (_Lookups != null)
                  {
                      if (control.SelectedIds != null)
                      {
                          foreach (var sel in control.SelectedIds)
                          {
                              var found = _Lookups.FirstOrDefault(q => q.Id.ToLower() == sel.ToString().ToLower());
                              if (found != null)
                              {
                                  found.Checked = true;
                              }
                          }
                      }

                      foreach (var instance in _Lookups)
                      {
                          var stack = new StackLayout { Orientation = StackOrientation.Horizontal };
                          var chk = new RadCheckBox { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };
                          // TorretecControl must already be set when this runs; the constructor
                          // assigns it before ControlLookups for this reason.
                          if (control.TorretecControl.LookupSetup?.LookupsHasSeperateBindings == true)
                          {
                              // The binding path is the option's Id, so the context needs a
                              // property with that name for the box to read or write.
                              chk.SetBinding(RadCheckBox.IsCheckedProperty, (instance.Id ?? "") + "", BindingMode.TwoWay);
                              chk.BindingContext = control.MainContext;
                          }
                          else
                          {
                              chk.IsCheckedChanged += (sender, e) =>
                              {
                                  var _lookup = control.ControlLookups.First(q => q == instance);
                                  // Assigning a new empty collection runs the SelectedIds change
                                  // handler, which unchecks any checked options, and its TwoWay
                                  // binding passes the new collection to the context.
                                  if (control.SelectedIds == null) control.SelectedIds = new ObservableCollection<Guid>();
                                  // FirstOrDefault on Guid values gives Guid.Empty when nothing
                                  // matches, so Guid.Empty stands for "not selected yet".
                                  var _check = control.SelectedIds.FirstOrDefault(q => q.ToString().ToLower() == instance.Id.ToLower());
                                  if (e.NewValue == true)
                                  {
                                      // Adding only when the id is missing keeps SelectedIds free
                                      // of duplicates.
                                      if (_check == System.Guid.Empty)
                                      {
                                          // new Guid throws a FormatException when the option Id
                                          // is not Guid text.
                                          control.SelectedIds.Add(new Guid(instance.Id));
                                      }
                                  }
                                  else
                                  {
                                      if (_check != System.Guid.Empty)
                                          control.SelectedIds.Remove(_check);
                                  }
                                  _lookup.Checked = e.NewValue == true;
                              };
                              // Set after the handler is attached, so a box that starts checked
                              // runs the handler once and syncs SelectedIds.
                              chk.IsChecked = instance.Checked;
                          }
                          stack.Children.Add(chk);
                          Label childLabel = new Label
                          {
                              Text = instance.DisplayText ?? "",
                              VerticalOptions = LayoutOptions.Center,
                              VerticalTextAlignment = TextAlignment.Center,
                              HorizontalOptions = LayoutOptions.FillAndExpand
                          };
                          var label = childLabel;
                          var tg = new TapGestureRecognizer();
                          stack.GestureRecognizers.Add(tg);
                          // Tapping anywhere on the row, label included, flips the box, which then
                          // runs the same change logic as tapping the box itself.
                          tg.Tapped += (g, r) =>
                          {
                              chk.IsChecked = !chk.IsChecked;
                          };
                          stack.Children.Add(label);
                          control.InstanceStack.Children.Add(stack);
                      }
                  }
              }
    );

        public ObservableCollection<ControlLookup> ControlLookups
        {
            get => (ObservableCollection<ControlLookup>)GetValue(ControlLookupsProperty);
            set
            {
                // The equality check skips SetValue and the extra PropertyChanged when the same
                // collection is assigned again.
                if (Equals(ControlLookups, value))
                {
                    return;
                }
                SetValue(ControlLookupsProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Private, so it changes only through its binding to the context or from the handlers in
        /// this class.
        /// </summary>
        private ObservableCollection<Guid> SelectedIds
        {
            get => (ObservableCollection<Guid>)GetValue(SelectedIdsProperty);
            set
            {
                if (Equals(SelectedIds, value))
                {
                    return;
                }
                SetValue(SelectedIdsProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A plain field, not a bindable property, so it is set only by code and is never a binding
        /// target.
        /// </summary>
        TorretecControl _torretecControl;

        public TorretecControl TorretecControl
        {
            get { return _torretecControl; }
            set
            {
                if (Equals(_torretecControl, value))
                {
                    return;
                }
                _torretecControl = value;
                OnPropertyChanged();
            }
        }

        public static BindableProperty IsRequiredProperty =
            BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(DynamicMultipleCheckbox), false, BindingMode.OneWay);
        public static BindableProperty IsDisabledProperty =
            BindableProperty.Create(nameof(IsDisabled), typeof(bool), typeof(DynamicMultipleCheckbox), false, BindingMode.OneWay);

        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }
            set
            {
                if (IsDisabled == value)
                {
                    return;
                }
                SetValue(IsDisabledProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                if (IsRequired == value)
                {
                    return;
                }
                SetValue(IsRequiredProperty, value);
                OnPropertyChanged();
            }
        }

        #endregion

        public DynamicMultipleCheckbox(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            MainContext = context;
            BindingContext = MainContext;
            TorretecControl = control;
            // In separate-bindings mode the checked state lives in one context property per
            // option, so there is no id list to bind.
            if (control.LookupSetup?.LookupsHasSeperateBindings != true)
                this.SetBinding(SelectedIdsProperty, control.BindingProperty ?? "", BindingMode.TwoWay);
            // Visibility comes from the context's ControlVisibility indexer, looked up by this
            // control's BindingControlId.
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]", BindingMode.TwoWay);
            lbl.Text = control.Text;
            IsRequired = control.IsRequired == true;
            // The validation label's visibility and text both follow the same context property
            // named by ValidationMessageBindingProperty.
            lblValidation.SetBinding(IsVisibleProperty, control.ValidationMessageBindingProperty, converter: new InverseNullOrEmptyConverter());
            lblValidation.SetBinding(Xamarin.Forms.Label.TextProperty, control.ValidationMessageBindingProperty, BindingMode.TwoWay);

            // A new collection is made, but it holds the same ControlLookup objects, so Checked
            // flags set by this control also show on the TorretecControl's options.
            ControlLookups = new ObservableCollection<ControlLookup>(control.ControlLookups);
            ControlLookups.CollectionChanged += ControlLookups_CollectionChanged;
        }

        private void ControlLookups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

        }

        Dictionary<MultiInstanceModel, RadExpander> Expanders = new Dictionary<MultiInstanceModel, RadExpander>();
    }
}

/*
 * Records, plays back and deletes one voice note inside a Xamarin.Forms view, without opening a
 * popup. Audio work goes through an IAudioService taken from the FreshTinyIoC container. The
 * bindable VoiceNoteItem holds the note's path and duration, and its TwoWay binding carries new or
 * cleared items back to the bound source. OpenVoiceNoteCommand gets permissions, starts recording
 * and runs a one-second status timer until StopRecordingCommand stores the path and duration;
 * PlayCommand, PauseCommand and DeleteCommand then work on that item. The IsRecording, IsPlaying
 * and Show* flags and RecordingStatus are notify properties that decide which buttons show and
 * what status text reads.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FreshTinyIoC;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialVoiceNoteNoPopup : BaseMaterialContentView
    {
        /// <summary>
        /// Resolved once in the constructor and used by every command; the static VoiceNoteItem
        /// change handler cannot reach it and resolves its own service.
        /// </summary>
        private IAudioService _audio;
        /// <summary>
        /// The change handler turns the NamedSize into a point size: it passes the enum name
        /// through FontSizeConverter (NamedSize.Large becomes "Large", then the platform's size for
        /// it) and sets the result on the title element on the main thread.
        /// </summary>
        public static BindableProperty TitleFontSizeProperty =
            BindableProperty.Create(propertyName: "TitleFontSize",
                returnType: typeof(NamedSize),
                declaringType: typeof(MaterialVoiceNoteNoPopup),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindingObject, oldValue, newValue) =>
                {
                    var myFontSizeConverter = new FontSizeConverter();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((MaterialVoiceNoteNoPopup)bindingObject).title.FontSize = (double)myFontSizeConverter.ConvertFromInvariantString(newValue.ToString());
                    });
                });
        /// <summary>
        /// The equality check skips SetValue, and so the change handler and the notifications, when
        /// the value is unchanged.
        /// </summary>
        public NamedSize TitleFontSize
        {
            get => (NamedSize)GetValue(TitleFontSizeProperty);
            set
            {
                if (TitleFontSize == value)
                {
                    return;
                }
                SetValue(TitleFontSizeProperty, value);
                OnPropertyChanged(nameof(TitleFontSize));
            }
        }

        /// <summary>
        /// Has no change handler, so setting it only stores the value and raises the notification.
        /// </summary>
        public static BindableProperty ButtonTextColorProperty = BindableProperty.Create(propertyName: "ButtonTextColor",
                returnType: typeof(Color),
                declaringType: typeof(MaterialVoiceNoteNoPopup),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);
        public Color ButtonTextColor
        {
            get => (Color)GetValue(ButtonTextColorProperty);
            set
            {
                if (ButtonTextColor == value)
                {
                    return;
                }
                SetValue(ButtonTextColorProperty, value);
                OnPropertyChanged(nameof(ButtonTextColor));
            }
        }

        public static BindableProperty ButtonColorProperty = BindableProperty.Create(propertyName: "ButtonColor",
               returnType: typeof(Color),
               declaringType: typeof(MaterialVoiceNoteNoPopup),
               defaultValue: null,
               defaultBindingMode: BindingMode.OneWay);
        public Color ButtonColor
        {
            get => (Color)GetValue(ButtonColorProperty);
            set
            {
                if (ButtonColor == value)
                {
                    return;
                }
                SetValue(ButtonColorProperty, value);
                OnPropertyChanged(nameof(ButtonColor));
            }
        }

        /// <summary>
        /// Compared ordinally, so "Record" and "record" count as different values.
        /// </summary>
        public static BindableProperty ButtonTextProperty = BindableProperty.Create(propertyName: "ButtonText",
               returnType: typeof(string),
               declaringType: typeof(MaterialVoiceNoteNoPopup),
               defaultValue: default(string),
               defaultBindingMode: BindingMode.OneWay);
        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set
            {
                if (string.Equals(ButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(ButtonTextProperty, value);
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        /// <summary>
        /// Like ButtonTextColor, this class only stores it and raises a notification.
        /// </summary>
        public static BindableProperty TitleTextColorProperty = BindableProperty.Create(propertyName: "TitleTextColor",
               returnType: typeof(Color),
               declaringType: typeof(MaterialVoiceNoteNoPopup),
               defaultValue: null,
               defaultBindingMode: BindingMode.OneWay);
        public Color TitleTextColor
        {
            get => (Color)GetValue(TitleTextColorProperty);
            set
            {
                if (TitleTextColor == value)
                {
                    return;
                }
                SetValue(TitleTextColorProperty, value);
                OnPropertyChanged(nameof(TitleTextColor));
            }
        }

        public static BindableProperty FontFamilyProperty = BindableProperty.Create(propertyName: nameof(FontFamily),
               returnType: typeof(string),
               declaringType: typeof(MaterialVoiceNote),
               defaultValue: default(string),
               defaultBindingMode: BindingMode.OneWay);
        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set
            {
                if (string.Equals(FontFamily, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(FontFamilyProperty, value);
                OnPropertyChanged(nameof(FontFamily));
            }
        }

        /// <summary>
        /// On every change the handler clears ValidationMessage first, null included. It stops
        /// there for a null item, a value of another type or an empty Path. Otherwise it fills a
        /// missing Duration from the service and shows the duration with play and delete buttons on
        /// the main thread. An exception in this part is caught and leaves the display as it was.
        /// </summary>
        public static BindableProperty VoiceNoteItemProperty = BindableProperty.Create(propertyName: "VoiceNoteItem",
               returnType: typeof(VoiceNoteModelItem),
               declaringType: typeof(MaterialVoiceNoteNoPopup),
               defaultValue: null,
               defaultBindingMode: BindingMode.TwoWay,
               propertyChanged: (a, e, newVal) =>
               {
                   ((MaterialVoiceNoteNoPopup)a).ValidationMessage = null;

                   if (newVal == null)
                   {
                       return;
                   }

                   var voiceNote = newVal as VoiceNoteModelItem;

                   if (voiceNote == null)
                   {
                       return;
                   }

                   if (string.IsNullOrEmpty(voiceNote.Path))
                   {
                       return;
                   }

                   try
                   {
                       if (voiceNote.Duration == null)
                       {
                           var _player = FreshTinyIoCContainer.Current.Resolve<IAudioService>();
                           // The service returns the length as text; "mm\\:ss" escapes the colon
                           // as TimeSpan custom formats require, so "01:05" parses to 1 minute 5
                           // seconds, and text in any other shape throws into the catch below.
                           voiceNote.Duration =
                               TimeSpan.ParseExact(_player.GetVoiceNoteLength(voiceNote.Path), "mm\\:ss",
                                   CultureInfo.CurrentCulture, TimeSpanStyles.None);
                       }
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           ((MaterialVoiceNoteNoPopup)a).RecordingStatus = voiceNote.sDuration;
                           ((MaterialVoiceNoteNoPopup)a).ShowPlay = true;
                           ((MaterialVoiceNoteNoPopup)a).ShowDelete = true;
                       });
                   }
                   catch (Exception e2)
                   {
                   }
               });
        /// <summary>
        /// Besides VoiceNoteItem, the setter also announces StopRecordingCommand, which makes
        /// bindings read the command getter again and get a new Command instance.
        /// </summary>
        public VoiceNoteModelItem VoiceNoteItem
        {
            get => (VoiceNoteModelItem)GetValue(VoiceNoteItemProperty);
            set
            {
                if (object.Equals(VoiceNoteItem, value))
                {
                    return;
                }
                SetValue(VoiceNoteItemProperty, value);

                OnPropertyChanged(nameof(StopRecordingCommand));
                OnPropertyChanged(nameof(VoiceNoteItem));
            }
        }

        /// <summary>
        /// Defaults to true. By the time the handler runs, the new value is already stored, so
        /// reading control.RecordingEnabled gives it; the handler shows or hides btnContainer to
        /// match.
        /// </summary>
        public static BindableProperty RecordingEnabledProperty = BindableProperty.Create(propertyName: "RecordingEnabled",
               returnType: typeof(bool),
               declaringType: typeof(MaterialVoiceNoteNoPopup),
               defaultValue: true,
               defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
               {
                   var control = (MaterialVoiceNoteNoPopup)bindable;

                   if (control.RecordingEnabled)
                   {
                       Device.BeginInvokeOnMainThread(() => { control.btnContainer.IsVisible = true; });
                   }
                   else
                   {
                       Device.BeginInvokeOnMainThread(() => { control.btnContainer.IsVisible = false; });
                   }
               });
        public bool RecordingEnabled
        {
            get => (bool)GetValue(RecordingEnabledProperty);
            set
            {
                if (RecordingEnabled == value)
                {
                    return;
                }
                SetValue(RecordingEnabledProperty, value);

                OnPropertyChanged(nameof(RecordingEnabled));
            }
        }

        /// <summary>
        /// Drives CanShowDelete on the main thread; the CanShowDelete getter also checks this flag,
        /// so turning it off hides delete even before the queued update runs.
        /// </summary>
        public static BindableProperty DeleteEnabledProperty = BindableProperty.Create(propertyName: "DeleteEnabled",
               returnType: typeof(bool),
               declaringType: typeof(MaterialVoiceNoteNoPopup),
               defaultValue: true,
               defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
               {
                   var control = (MaterialVoiceNoteNoPopup)bindable;
                   if (control.DeleteEnabled)
                   {
                       Device.BeginInvokeOnMainThread(() => { control.CanShowDelete = true; });
                   }
                   else
                   {
                       Device.BeginInvokeOnMainThread(() => { control.CanShowDelete = false; });
                   }
               });

        public bool DeleteEnabled
        {
            get => (bool)GetValue(DeleteEnabledProperty);
            set
            {
                if (DeleteEnabled == value)
                {
                    return;
                }
                SetValue(DeleteEnabledProperty, value);

                OnPropertyChanged(nameof(CanShowDelete));
                OnPropertyChanged(nameof(DeleteEnabled));
            }
        }
        /// <summary>
        /// A new Command is built each time the property is read. If a recording is already
        /// running, the command does nothing. recordReleasedBeforeRecord is reset before the
        /// permission await and checked after it. If StopRecordingCommand ran during the await, it
        /// set the flag, and recording never starts.
        /// </summary>
        public ICommand OpenVoiceNoteCommand => new Command<object>(async (img) =>
        {
            try
            {
                if (IsRecording)
                {
                    return;
                }
                recordReleasedBeforeRecord = false;
                await CheckMicrophonePermission();
                if (recordReleasedBeforeRecord)
                {
                    //record started but already released
                    return;
                }

                //Start Recording with timer showing

                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRecording = true;
                    ShowRecord = false;
                    ShowPlay = false;
                    ShowDelete = false;
                    ShowRecord = false;
                });

                // The name is made once, as a GUID plus ".wav", and kept, so later recordings in
                // the same control, even after a delete, reuse it.
                if (string.IsNullOrEmpty(AudioFileName))
                {
                    AudioFileName = Guid.NewGuid() + ".wav";
                }

                _audio.InitRecoreder(AudioFileName);

                // A new item gets only an Id here. Assigning it through the setter sends it to the
                // TwoWay source and runs the change handler, which returns early because Path is
                // still empty.
                if (VoiceNoteItem == null)
                {
                    VoiceNoteItem = new VoiceNoteModelItem()
                    {
                        Id = Guid.NewGuid(),

                    };
                }
                _audio.StartRecorder();

                // The shown time counts timer ticks, not the recorder's own position: after three
                // ticks the status reads "Recording 00:03". Returning IsRecording keeps the timer
                // alive, and it stops on the first tick after StopRecordingCommand clears the
                // flag.
                TimeSpan length = new TimeSpan(0, 0, 0);
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    length += TimeSpan.FromSeconds(1);

                    if (IsRecording)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                      {
                          RecordingStatus = "Recording " + length.ToString("mm\\:ss");
                      });
                    }
                    return IsRecording;
                });
            }
            catch (Exception e)
            {
                // Clears IsRecording so the next start is not refused. The exception is passed in
                // MaterialVoiceNoteErrorEventArgs; OnError is a plain EventHandler, so handlers
                // must cast the args to read it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRecording = false;
                });
                OnError?.Invoke(this, new MaterialVoiceNoteErrorEventArgs()
                {
                    Exception = e
                });
            }
        });

        /// <summary>
        /// The flag is set before the IsRecording check, so a stop that arrives while
        /// OpenVoiceNoteCommand is still awaiting permissions cancels the start even though nothing
        /// is recording yet.
        /// </summary>
        public ICommand StopRecordingCommand => new Command(() =>
        {
            try
            {
                recordReleasedBeforeRecord = true;
                if (!IsRecording)
                {
                    return;
                }

                IsRecording = false;
                ShowPlay = true;
                _audio.StopRecorder();

                // Path is written straight onto the existing item, not through the VoiceNoteItem
                // setter, so the property-changed handler does not run for it.
                VoiceNoteItem.Path = _audio.GetVoiceNotePathOnPhone(AudioFileName);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Duration is read again from the saved file, with the same "mm\\:ss" parse as
                    // the change handler, and the status switches from the running count to the
                    // item's sDuration.
                    VoiceNoteItem.Duration = TimeSpan.ParseExact(_audio.GetVoiceNoteLength(VoiceNoteItem.Path), "mm\\:ss", CultureInfo.CurrentCulture, TimeSpanStyles.None);

                    RecordingStatus = VoiceNoteItem.sDuration;
                });

                ShowDelete = true;
                // Raised straight after the stop, without waiting for the main-thread block above
                // that fills in Duration.
                OnDoneRecording?.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                // After a failed stop the play and delete buttons are hidden so nothing acts on a
                // half-written item; the error goes out the same way as in OpenVoiceNoteCommand.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowDelete = false;
                    ShowPlay = false;

                });

                OnError?.Invoke(this, new MaterialVoiceNoteErrorEventArgs()
                {
                    Exception = e
                });
            }

        });

        /// <summary>
        /// Ends playback through StopVoiceNote, the same call DeleteCommand uses. Clearing
        /// IsPlaying ends PlayCommand's timer on its next tick, and the status goes back to the
        /// full duration read from the file.
        /// </summary>
        public ICommand PauseCommand => new Command(async () =>
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsPlaying = false;
                ShowPlay = true;
                ShowPause = false;

                VoiceNoteItem.Duration = TimeSpan.ParseExact(_audio.GetVoiceNoteLength(VoiceNoteItem.Path), "mm\\:ss", CultureInfo.CurrentCulture, TimeSpanStyles.None);

                RecordingStatus = VoiceNoteItem.sDuration;
            });
            _audio.StopVoiceNote();
        });
        /// <summary>
        /// The whole body runs on the main thread. A null item returns without changing the
        /// buttons. Any exception thrown while starting playback is shown as a toast saying the
        /// note has no content, and no OnError is raised.
        /// </summary>
        public ICommand PlayCommand => new Command(async () =>
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (VoiceNoteItem == null)
                    {
                        return;
                    }

                    ShowPlay = false;
                    ShowPause = true;

                    _audio.PlayVoiceNote(VoiceNoteItem.Path);
                    // Each press of play adds this handler to the service's finished event;
                    // nothing in this class removes it.
                    _audio.OnFinishedPlayingEvent += _player_OnFinishedPlayingEvent;
                    IsPlaying = true;

                    TimeSpan length = new TimeSpan(0, 0, 0);
                    // Same tick-count approach as recording: after two ticks with a 01:05 note the
                    // status reads "Playing 00:02 / " followed by the item's sDuration.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        length += TimeSpan.FromSeconds(1);
                        if (IsPlaying)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                RecordingStatus = "Playing " + length.ToString("mm\\:ss") + " / " + VoiceNoteItem?.sDuration;
                            });
                        }
                        return IsPlaying;
                    });
                }
                catch (Exception e)
                {
                    UserDialogs.Instance.Toast("Voice note does not contain any content");
                }
            });
        });
        /// <summary>
        /// Called by the audio service when playback ends. It puts the view back into its idle
        /// state on the main thread: the status shows the full duration again, or null if the item
        /// has been cleared.
        /// </summary>
        void _player_OnFinishedPlayingEvent(object sender, bool e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsPlaying = false;
                RecordingStatus = VoiceNoteItem?.sDuration;
                ShowPause = false;
                ShowPlay = true;
            });
        }
        public ICommand DeleteCommand => new Command(() =>
        {
            // Stops any playback, then clears the model reference. Through the TwoWay binding the null reaches the
            // source, and the property-changed handler only clears the validation message.
            if (IsPlaying)
            {
                IsPlaying = false;
                _audio.StopVoiceNote();
            }
            VoiceNoteItem = null;

            // ShowDelete = false also sets CanShowDelete through its setter. The status is set to
            // an empty string, not null.
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowDelete = false;
                ShowPlay = false;
                ShowPause = false;
                RecordingStatus = "";
            });
            // Raised after the item is cleared; AudioFileName is kept.
            OnDelete?.Invoke(this, new EventArgs());
        });

        /// <summary>
        /// A plain notify property, not bindable; both timers, the change handler and the commands
        /// write to it.
        /// </summary>
        private string _recordingStatus;
        public string RecordingStatus
        {
            get => _recordingStatus;
            set
            {
                if (string.Equals(_recordingStatus, value, StringComparison.Ordinal))
                {
                    return;
                }
                _recordingStatus = value;
                OnPropertyChanged("RecordingStatus");
            }
        }

        /// <summary>
        /// Changing the name also announces StopRecordingCommand, so bindings pick up a new command
        /// instance.
        /// </summary>
        private string _audioFileName;
        public string AudioFileName
        {
            get => _audioFileName;
            set
            {
                if (string.Equals(_audioFileName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _audioFileName = value;
                OnPropertyChanged(nameof(StopRecordingCommand));
                OnPropertyChanged("AudioFileName");
            }
        }

        /// <summary>
        /// Gates both recording commands and keeps the recording timer running; it also announces
        /// StopRecordingCommand.
        /// </summary>
        private bool _isRecording;
        public bool IsRecording
        {
            get => _isRecording;
            set
            {
                if (_isRecording == value)
                {
                    return;
                }
                _isRecording = value;
                OnPropertyChanged(nameof(StopRecordingCommand));
                OnPropertyChanged("IsRecording");
            }

        }

        /// <summary>
        /// Keeps the playback timer running; PauseCommand, DeleteCommand and the finished handler
        /// clear it.
        /// </summary>
        private bool _isPlaying;
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (_isPlaying == value)
                {
                    return;
                }
                _isPlaying = value;

                OnPropertyChanged("IsPlaying");
            }
        }

        /// <summary>
        /// Starts true; OpenVoiceNoteCommand sets it false and nothing in this class sets it back.
        /// </summary>
        private bool _showRecord = true;
        public bool ShowRecord
        {
            get => _showRecord;
            set
            {
                if (_showRecord == value)
                {
                    return;
                }
                _showRecord = value;
                OnPropertyChanged("ShowRecord");
            }
        }

        private bool _showPlay;
        /// <summary>
        /// Set by StopRecordingCommand and cleared by OpenVoiceNoteCommand before its permission
        /// await, so the start can tell a stop arrived during that await.
        /// </summary>
        private bool recordReleasedBeforeRecord;

        public bool ShowPlay
        {
            get => _showPlay;
            set
            {
                if (_showPlay == value)
                {
                    return;
                }
                _showPlay = value;

                OnPropertyChanged("ShowPlay");
            }
        }

        private bool _showPause;
        public bool ShowPause
        {
            get => _showPause;
            set
            {
                if (_showPause == value)
                {
                    return;
                }

                _showPause = value;
                OnPropertyChanged("ShowPause");
            }
        }

        private bool _showDelete;
        /// <summary>
        /// Also passes the value to CanShowDelete, which stores false whenever DeleteEnabled is
        /// off.
        /// </summary>
        public bool ShowDelete
        {
            get => _showDelete;
            set
            {
                if (_showDelete == value)
                {
                    return;
                }
                _showDelete = value;

                OnPropertyChanged(nameof(CanShowDelete));
                OnPropertyChanged("ShowDelete");
                CanShowDelete = value;
            }
        }

        private bool _canShowDelete;
        /// <summary>
        /// The getter is worked out from DeleteEnabled and _showDelete rather than read from
        /// _canShowDelete: with DeleteEnabled false and ShowDelete true it returns false. The
        /// backing field is only used by the setter to detect changes.
        /// </summary>
        public bool CanShowDelete
        {
            get
            {
                if (!DeleteEnabled)
                {
                    return false;
                }
                return _showDelete;
            }
            set
            {
                if (_canShowDelete == value)
                {
                    return;
                }

                if (!DeleteEnabled)
                {
                    //if you can't show it, no need to check values
                    _canShowDelete = false;
                    OnPropertyChanged(nameof(CanShowDelete));
                    return;
                }
                _canShowDelete = value;
                OnPropertyChanged(nameof(CanShowDelete));
            }
        }

        #region Events

        /// <summary>
        /// All three are plain EventHandler events. OnDelete and OnDoneRecording pass empty
        /// EventArgs, and OnError passes MaterialVoiceNoteErrorEventArgs.
        /// </summary>
        public event EventHandler OnDelete;
        public event EventHandler OnError;
        public event EventHandler OnDoneRecording;
        #endregion

        /// <summary>
        /// Checks microphone, storage-write and storage-read permissions in that order, with
        /// Xamarin.Essentials, and requests each one that is not granted. The request results are
        /// not examined, and it returns true in every case.
        /// </summary>
        async Task<bool> CheckMicrophonePermission()
        {
            var permission = new Xamarin.Essentials.Permissions.Microphone();

            if ((await permission.CheckStatusAsync()) != Xamarin.Essentials.PermissionStatus.Granted)
            {
                await permission.RequestAsync();
            }

            var permissionwrite = new Xamarin.Essentials.Permissions.StorageWrite();

            if ((await permissionwrite.CheckStatusAsync()) != Xamarin.Essentials.PermissionStatus.Granted)
            {
                await permissionwrite.RequestAsync();
            }

            var permissionread = new Xamarin.Essentials.Permissions.StorageRead();

            if ((await permissionread.CheckStatusAsync()) != Xamarin.Essentials.PermissionStatus.Granted)
            {
                await permissionread.RequestAsync();
            }

            return true;
        }

        /// <summary>
        /// InitializeComponent must run first so the named XAML elements exist. Setting btnLabel
        /// and btnContainer's BindingContext to this makes their bindings resolve against this
        /// control's properties, not the context inherited from the page.
        /// </summary>
        public MaterialVoiceNoteNoPopup()
        {
            InitializeComponent();

            btnLabel.BindingContext = this;
            btnContainer.BindingContext = this;
            _audio = FreshTinyIoCContainer.Current.Resolve<IAudioService>();
        }

        /// <summary>
        /// Runs the base handling first so the new context is passed on, then calls
        /// TriggerTextColor.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            TriggerTextColor();
        }
    }
}

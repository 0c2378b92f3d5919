// Stand-in for Telerik.XamarinForms.ConversationalUI: RadChat lists its messages (converted through its item converter) and sends what is typed in its entry.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace Telerik.XamarinForms.ConversationalUI
{
    public class Author
    {
        public string Name { get; set; }
        public string Avatar { get; set; }
        public object Data { get; set; }
    }

    public abstract class ChatItem
    {
        public Author Author { get; set; }
        public object Data { get; set; }
    }

    public class TextMessage : ChatItem
    {
        public string Text { get; set; }
    }

    public abstract class PickerContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class ItemPickerContext : PickerContext
    {
        IEnumerable itemsSource;
        object selectedItem;

        public IEnumerable ItemsSource { get => itemsSource; set { itemsSource = value; OnPropertyChanged(); } }
        public object SelectedItem { get => selectedItem; set { if (Equals(selectedItem, value)) return; selectedItem = value; OnPropertyChanged(); } }
    }

    public class PickerItem : ChatItem
    {
        public PickerContext Context { get; set; }
        public string HeaderText { get; set; }
    }

    public class ChatItemConverterContext
    {
        internal ChatItemConverterContext(RadChat chat) { Chat = chat; }
        public RadChat Chat { get; }
    }

    public interface IChatItemConverter
    {
        ChatItem ConvertToChatItem(object dataItem, ChatItemConverterContext context);
        object ConvertToDataItem(object message, ChatItemConverterContext context);
    }

    public enum AutoScrollMode { Never, WhenLastItemIsVisible, Always }

    public class SendMessageEventArgs : EventArgs
    {
        internal SendMessageEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    public class ChatEntry : Entry
    {
    }

    public class RadChat : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadChat), null, propertyChanged: (b, o, n) => ((RadChat)b).OnItemsSourceChanged(o, n));
        public static readonly BindableProperty AuthorProperty = BindableProperty.Create(nameof(Author), typeof(Author), typeof(RadChat), null);
        public static readonly BindableProperty ItemConverterProperty = BindableProperty.Create(nameof(ItemConverter), typeof(IChatItemConverter), typeof(RadChat), null, propertyChanged: (b, o, n) => ((RadChat)b).ShowMessages());
        /// <summary>
        /// Only Always scrolls here, after each rebuild, so the default WhenLastItemIsVisible never
        /// scrolls, unlike Telerik's RadChat, which follows new messages while the last one is in
        /// view.
        /// </summary>
        public static readonly BindableProperty AutoScrollModeProperty = BindableProperty.Create(nameof(AutoScrollMode), typeof(AutoScrollMode), typeof(RadChat), AutoScrollMode.WhenLastItemIsVisible);
        public static readonly BindableProperty SendMessageCommandProperty = BindableProperty.Create(nameof(SendMessageCommand), typeof(ICommand), typeof(RadChat), null);

        readonly StackLayout messages = new StackLayout();
        readonly ScrollView scroll = new ScrollView();
        readonly ChatEntry entry = new ChatEntry { Placeholder = "Type a message...", HorizontalOptions = LayoutOptions.FillAndExpand };

        public RadChat()
        {
            scroll.Content = messages;
            var send = new Button { Text = "Send", Command = new Command(Send) };
            entry.Completed += (s, e) => Send();
            var input = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { entry, send } };
            scroll.VerticalOptions = LayoutOptions.FillAndExpand;
            Content = new StackLayout { Children = { scroll, input } };
        }

        public event EventHandler<SendMessageEventArgs> SendMessage;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public Author Author { get => (Author)GetValue(AuthorProperty); set => SetValue(AuthorProperty, value); }
        public IChatItemConverter ItemConverter { get => (IChatItemConverter)GetValue(ItemConverterProperty); set => SetValue(ItemConverterProperty, value); }
        public AutoScrollMode AutoScrollMode { get => (AutoScrollMode)GetValue(AutoScrollModeProperty); set => SetValue(AutoScrollModeProperty, value); }
        public ICommand SendMessageCommand { get => (ICommand)GetValue(SendMessageCommandProperty); set => SetValue(SendMessageCommandProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ShowMessages();
        }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection) oldCollection.CollectionChanged -= OnMessagesChanged;
            if (newValue is INotifyCollectionChanged newCollection) newCollection.CollectionChanged += OnMessagesChanged;
            ShowMessages();
        }

        void OnMessagesChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowMessages();

        // Typed text goes to SendMessage and the command, then into the items as the converter's data item.
        void Send()
        {
            var text = entry.Text;
            if (string.IsNullOrWhiteSpace(text)) return;
            entry.Text = string.Empty;
            SendMessage?.Invoke(this, new SendMessageEventArgs(text));
            if (SendMessageCommand?.CanExecute(text) == true) SendMessageCommand.Execute(text);
            var context = new ChatItemConverterContext(this);
            object item = ItemConverter != null ? ItemConverter.ConvertToDataItem(text, context) : new TextMessage { Author = Author, Text = text };
            if (ItemsSource is IList list) list.Add(item);
        }

        /// <summary>
        /// Every change to the items clears and re-creates all message views. The stub keeps no
        /// per-message view.
        /// </summary>
        void ShowMessages()
        {
            messages.Children.Clear();
            if (ItemsSource == null) return;
            var context = new ChatItemConverterContext(this);
            foreach (var dataItem in ItemsSource.Cast<object>().ToList())
            {
                var chatItem = dataItem as ChatItem ?? ItemConverter?.ConvertToChatItem(dataItem, context);
                messages.Children.Add(CreateView(chatItem, dataItem));
            }
            if (AutoScrollMode == AutoScrollMode.Always && messages.Children.Count > 0)
                scroll.ScrollToAsync(messages.Children.Last(), ScrollToPosition.End, false);
        }

        View CreateView(ChatItem chatItem, object dataItem)
        {
            switch (chatItem)
            {
                // A text message shows as a plain label, "Name: text", that is right-aligned when
                // it comes from the chat's own Author. Author.Avatar is ignored, unlike Telerik's
                // RadChat, which draws message bubbles with author avatars.
                case TextMessage text:
                    var mine = Author != null && text.Author == Author;
                    return new Label { Text = (text.Author?.Name ?? "") + ": " + text.Text, HorizontalOptions = mine ? LayoutOptions.End : LayoutOptions.Start };
                case PickerItem picker:
                    var layout = new StackLayout { Children = { new Label { Text = picker.HeaderText } } };
                    if (picker.Context is ItemPickerContext itemContext && itemContext.ItemsSource != null)
                        foreach (var option in itemContext.ItemsSource.Cast<object>())
                            layout.Children.Add(new Button { Text = option?.ToString(), Command = new Command(() => itemContext.SelectedItem = option) });
                    return layout;
                default:
                    return new Label { Text = dataItem?.ToString() };
            }
        }
    }
}

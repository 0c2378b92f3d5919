/*
 * Converts between stored consultation thread records and the items shown by the Telerik RadChat
 * control. It reads the current user and both chat participants from the chat's
 * ConsultationThreadPageModel binding context. Stored records become text messages credited to a
 * sender by comparing user ids. Text typed into the chat becomes a new record, which is also
 * written to the SQLite-backed repository in the background.
 */
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.PageModels;
using Torretec.Interfaces;
using SQLite;
using System;
using System.Threading.Tasks;
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class ChatMessageConverter : IChatItemConverter
    {
        //Converting the ConsultationThread to a TextMessage which is used by the RadChat control for UI presentation
        public ChatItem ConvertToChatItem(object dataItem, ChatItemConverterContext context)
        {
            // The chat's BindingContext must be a ConsultationThreadPageModel, or this cast
            // throws.
            ConsultationThreadPageModel chatmodel = (ConsultationThreadPageModel)context.Chat.BindingContext;
            ConsultationThread chat = (ConsultationThread)dataItem;
            
            // A record that carries its own PickerItem is shown as that item, with no text message
            // built.
            if (chat.PickerItem != null)
                return chat.PickerItem;

            // The author is Me when ChangedById equals the logged-in user's id, and To otherwise.
            TextMessage textMessage = new TextMessage
            {
                Data = dataItem,
                Author = (chatmodel._cred.UserId == chat.ChangedById) ? chatmodel.Me : chatmodel.To,
                Text = chat.Message,
            };

            return textMessage;
        }

        //Converting the typed message to a ConsultationThread which is stored in the local repository.

        public object ConvertToDataItem(object message, ChatItemConverterContext context)
        {
            ConsultationThreadPageModel chatmodel = (ConsultationThreadPageModel)context.Chat.BindingContext;

            // The message is cast straight to string, so the chat must pass typed text; a new Guid
            // and the local time identify and stamp the record.
            ConsultationThread chat = new ConsultationThread()
            {
                Id = Guid.NewGuid(),
                Datestamp = DateTime.Now,
                ConsultationId = chatmodel.ConsultationId,
                ChangedById = chatmodel._cred.UserId,
                Message = (string)message,
                
            };

            // The insert runs on a task that nobody awaits, so the record reaches the chat before
            // it is stored, and a failure inside the task is not seen by the caller.
            Task.Factory.StartNew(async () =>
            {
                var _repo = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IRepoService<SQLiteAsyncConnection>>();
                await _repo.InsertOrUpdate(chat, true, true, null, null, null);
            });

            return chat;
        }
    }
}

using System;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Torretec.Common.Standard.Exceptions
{
    public static class ExceptionHandler
    {
        /// <summary>
        /// Runs the action; an exception it throws is shown to the user instead of escaping.
        /// </summary>
        public static async Task CatchAndDisplay(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                await UserDialogs.Instance.AlertAsync(ex.Message, "Error", "OK");
            }
        }
    }
}

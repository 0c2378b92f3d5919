using CYVOVAN.Core.Models.Mobile;
using SQLite;
using System;
using System.Threading.Tasks;
using Torretec.Interfaces;

namespace Repository.Helpers
{
    public static class Helpers
    {
        /// <summary>
        /// Turns escaped line breaks ("\r\n", "\n" written as text) into real ones.
        /// </summary>
        public static string ConvertEscapeToLineBreaks(string text)
        {
            return text?.Replace("\\r\\n", "\r\n").Replace("\\n", "\n");
        }

        /// <summary>
        /// The scheme and authority of a url ("https://host:port"); the text itself when it is not an
        /// absolute url.
        /// </summary>
        public static string GetBaseUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return uri.GetLeftPart(UriPartial.Authority);
            return url ?? "";
        }

        /// <summary>
        /// Removes the per-wound progress rows that belong to no wound (an empty WoundcareWoundId),
        /// which no wound's progress list can show.
        /// </summary>
        public static Task<int> FixIncorrectWoundProgresses(IRepoService<SQLiteAsyncConnection> repo)
        {
            return repo.Database.ExecuteAsync($"delete from {nameof(WoundcareWoundProgres)} where WoundcareWoundId = ?", Guid.Empty);
        }
    }
}

/*
 * Plain data holder exposing one settable Title string and no behavior.
 */
namespace Repository
{
    public class QuestionnaireGroups
    {
        /// <summary>
        /// Null until assigned; nothing checks the value.
        /// </summary>
        public string Title { get; set; }
    }
}

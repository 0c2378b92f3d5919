/*
 * Questionnaire category ids; Patient is the only one defined, with value 4.
 */
namespace Repository
{
    public enum QuestionnaireCategoryTypes
    {
        Patient = 4
    }
}

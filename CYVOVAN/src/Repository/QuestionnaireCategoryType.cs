namespace Repository
{
    /// <summary>
    /// QuestionnaireCategory.TypeId values; profile categories are TypeId 1.
    /// </summary>
    public enum QuestionnaireCategoryType
    {
        Profile = 1,
        Outcome = 2,
        NonSeperated = 3
    }
}

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// QuestionnaireCategory.TypeId of categories kept out of the patient app.
    /// </summary>
    public enum RTYPE : byte
    {
        EXTERNAL = 5
    }
}

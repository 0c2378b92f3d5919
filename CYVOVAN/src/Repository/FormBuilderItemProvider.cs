namespace Repository
{
    /// <summary>
    /// The value slot a field is stored in (see MobileControlsModels.ToDouble); 0 means none.
    /// </summary>
    public enum FormBuilderItemProvider
    {
        IntFieldValue = 1,
        GuidFieldValue = 2,
        DoubleFieldValue = 3,
        DateTimeFieldValue = 4
    }
}

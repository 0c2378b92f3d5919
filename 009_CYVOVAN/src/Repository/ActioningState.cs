namespace Repository
{
    public enum ActioningState
    {
        other = 0,
        error = 1
    }
}

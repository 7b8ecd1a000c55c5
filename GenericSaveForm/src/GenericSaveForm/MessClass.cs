namespace GenericSaveForm
{
    /// <summary>
    /// Message severity, most severe first: a panel set to one class shows that class and every
    /// class declared before it.
    /// </summary>
    public enum MessClass
    {
        Error,
        Warning,
        Info
    }
}

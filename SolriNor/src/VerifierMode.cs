namespace SolriNor
{
    /// <summary>
    /// How ConfigVerifyForm runs: by its user, or by another program through VERIFY_DEVICE.
    /// </summary>
    public enum VerifierMode
    {
        controlled_internally,
        controlled_externally
    }
}

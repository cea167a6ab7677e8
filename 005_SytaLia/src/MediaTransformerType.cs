namespace SytaLia
{
    /// <summary>
    /// Custom is zero, so an unset value selects the custom transformer.
    /// </summary>
    public enum MediaTransformerType
    {
        /// <summary>
        /// Use custom media transformer
        /// </summary>
        Custom = 0,
        /// <summary>
        /// Use Vonage Media Transformer
        /// </summary>
        Vonage
    }
}

/*
 * Type passed to the transformer create calls, with Custom as 0 and one other value as 1.
 */
namespace SytaLia
{
    public enum MediaTransformerType
    {
        Custom = 0,
        Vonage = 1,
    }
}

/*
 * Single-method contract for user code that transforms an AudioData instance.
 */
namespace SytaLia
{
    public interface ICustomAudioTransformer
    {
        void Transform(AudioData audioData);
    }
}

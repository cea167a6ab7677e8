/*
 * Single-method contract for user code that transforms a VideoFrame.
 */
namespace SytaLia
{
    public interface ICustomVideoTransformer
    {
        void Transform(VideoFrame frame);
    }
}

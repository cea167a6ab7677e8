/*
 * Integer result codes where zero means success and other values mean failure.
 */
namespace SytaLia
{
    internal enum OtkitResultCode : int {
        Success = 0,
        InvalidParam = 1,
        Fatal = 2
    }
}

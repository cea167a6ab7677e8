/*
 * Two-valued choice between all ICE transports and relayed only, with explicit values 0 and 1.
 */
namespace SytaLia
{
    public enum ICETransport
    {
        All = 0,
        Relayed = 1
    }
}

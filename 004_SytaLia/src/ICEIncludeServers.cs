/*
 * Two-valued choice between all ICE servers and a custom set, with explicit values 0 and 1.
 */
namespace SytaLia
{
    public enum ICEIncludeServers
    {
        All = 0,
        Custom = 1
    }
}

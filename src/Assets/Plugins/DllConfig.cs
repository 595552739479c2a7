/*
 * Holds the native library name "__Internal", which Unity resolves to code linked statically into
 * the player.
 */
namespace Drasaren.FFT
{
    internal static class DllConfig
    {
        internal const string LibraryName = "__Internal";
    }
}

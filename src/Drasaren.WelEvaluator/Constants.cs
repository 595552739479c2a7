/*
 * Holds one evaluator-wide constant, chordSizes, fixed at 5.
 */
namespace Drasaren.WelEvaluator
{
    internal static class Constants
    {
        public const int chordSizes = 5;
    }
}

/*
 * Names two decimation choices, Default (0) and Bound (1).
 */
namespace LANTAVEX.IO.Streams.Processing
{
    public enum DecimationModes
    {
        Default = 0,
        Bound = 1
    }
}

/*
 * Values equal the named seconds, from 15 up to 120.
 */
namespace JaltaLin.Contracts
{
    public enum NoteRotationInterval
    {
        Seconds_15 = 15,
        Seconds_30 = 30,
        Seconds_45 = 45,
        Seconds_60 = 60,
        Seconds_90 = 90,
        Seconds_120 = 120
    }
}

/*
 * Explicit values 1 to 5, with Last at 5. Zero is not a member.
 */
namespace JaltaLin.Contracts
{
    public enum WeekOfMonth
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5
    }
}

/*
 * Twelve form field kinds with implicit values 0 to 11 in declaration order.
 */
namespace JaltaLin.Contracts
{
    public enum FieldTypes
    {
        Text,
        MultilineText,
        Date,
        Flag,
        Choice,
        Section,
        Multichoice,
        NewLine,
        Separator,
        Phone,
        Address,
        LinearScale
    }
}

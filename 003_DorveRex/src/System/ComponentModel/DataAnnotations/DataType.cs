/*
 * An internal enum with one member, Password, valued zero and visible only inside this assembly.
 */
namespace System.ComponentModel.DataAnnotations
{
    internal enum DataType
    {
        Password = 0
    }
}

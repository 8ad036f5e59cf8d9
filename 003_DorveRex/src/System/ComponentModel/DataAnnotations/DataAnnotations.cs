/*
 * Declares internal attribute classes in the System.ComponentModel.DataAnnotations namespace so
 * that code can apply the Required, Display, DataType, Compare and StringLength attributes. The
 * constructors discard their arguments, and only Name, ErrorMessage and MinimumLength keep values.
 */
namespace System.ComponentModel.DataAnnotations
{
    class RequiredAttribute
        : Attribute
    {
        public RequiredAttribute()
        {
        }
    }

    class DisplayAttribute
        : Attribute
    {
        public string Name { get; set; }
        public DisplayAttribute()
        {
        }
    }

    class DataTypeAttribute
        : Attribute
    {
        public DataTypeAttribute(DataType dataType)
        {
        }
    }

    class CompareAttribute
        : Attribute
    {
        public CompareAttribute(string otherProperty)
        {

        }

        public string ErrorMessage { get; set; }
    }

    class StringLengthAttribute
        : Attribute
    {
        public StringLengthAttribute(int maximumLength)
        {
        }

        public int MinimumLength { get; set; }
        public string ErrorMessage { get; set; }
    }
}

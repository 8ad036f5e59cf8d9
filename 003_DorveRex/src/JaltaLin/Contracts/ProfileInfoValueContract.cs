/*
 * Carries one filled-in profile field: the stored Value alongside a copy of the field's
 * definition, separate phone and address parts, and an optional timestamp.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProfileInfoValueContract
    {
        public string Value { get; set; }
        public Guid ProfileInfoFieldId { get; set; }
        public string Name { get; set; }
        public FieldTypes FieldType { get; set; }
        public string Choices { get; set; }
        public bool FullLine { get; set; }
        public int Order { get; set; }
        public string PhoneCountryCode { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// The phone type is a plain int, not an enum, so any number is accepted here.
        /// </summary>
        public int PhoneTypeValue { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public bool InOutVisible { get; set; }
        public DateTime? TimeStamp { get; set; }

        public string MinValueLabel { get; set; }
        public string MaxValueLabel { get; set; }
        public int? MinValue { get; set; }
        public int? MaxValue { get; set; }
    }
}

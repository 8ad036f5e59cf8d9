/*
 * Describes one field of a profile information set: its type, choice text, layout order and width,
 * and optional numeric bounds with labels.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProfileInfoFieldContract
    {
        public int? SetId { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public FieldTypes FieldType { get; set; }
        public string Choices { get; set; }
        public bool FullLine { get; set; }
        public int Order { get; set; }
        public bool InOutVisible { get; set; }

        public string MinValueLabel { get; set; }
        public string MaxValueLabel { get; set; }
        /// <summary>
        /// Both bounds are nullable and nothing here checks that MinValue is at most MaxValue.
        /// </summary>
        public int? MinValue { get; set; }
        public int? MaxValue { get; set; }
    }
}

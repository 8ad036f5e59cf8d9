/*
 * A reusable text with an integer type and deleted flag; Id is a nullable public field, not a
 * property.
 */
using System;

namespace JaltaLin.Contracts
{
    public class QuickTextContract
    {
        public Guid? Id;
        public string Text { get; set; }
        public int TypeValue { get; set; }
        public bool Deleted { get; set; }
    }
}

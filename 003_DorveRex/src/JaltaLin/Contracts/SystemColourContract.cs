/*
 * Gives a Guid id to one colour held as an int.
 */
using System;

namespace JaltaLin.Contracts
{
    public class SystemColourContract
    {
        public Guid Id { get; set; }
        public int Colour { get; set; }
    }
}

/*
 * Names a program by Guid id, with an optional integer SINumber.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProgramContract
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int? SINumber { get; set; }
    }
}

/*
 * Stores a system colour as a table row keyed by Guid and converts it to and from
 * SystemColourContract through ModelHelper.CopySimpleProperties in both directions.
 */
using System;
using JaltaLin.Contracts;
using SQLite;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class SystemColourModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public int Colour { get; set; }

        public SystemColourModel()
        {
            // Every new instance gets a fresh Guid, which copying from a contract or loading a row
            // may replace.
            Id = Guid.NewGuid();
        }

        public static SystemColourModel FromContract(SystemColourContract contract)
        {
            var model = new SystemColourModel();
            model.FillFromContract(contract);
            return model;
        }

        public void FillFromContract(SystemColourContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
        }

        public SystemColourContract ToContract()
        {
            var contract = new SystemColourContract();
            ModelHelper.CopySimpleProperties(this, contract);
            return contract;
        }
    }
}

/*
 * Local SQLite row for a tag, converted to and from TagContract. The table key is an
 * auto-increment LocalId, while Id is the Guid exchanged through the contract.
 */
using SQLite;
using System;
using System.Web;
using JaltaLin.Contracts;

namespace DorveRex.Core.LocalModel
{
    public class TagModel
    {
        public TagModel() { Id = System.Guid.NewGuid(); }

        /// <summary>
        /// SQLite assigns this key on insert, and neither conversion sets it explicitly.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }

        public Guid Id { get; set; }
        public Guid? ProfileId { get; set; }
        public string Name { get; set; }
        public int? Color { get; set; }
        public string ResourceKey { get; set; }
        public bool ProfileTag { get; set; }
        public bool JournalTag { get; set; }
        public bool EventTag { get; set; }

        public static TagModel FromContract(TagContract contract)
        {
            var result = new TagModel();
            result.FillFromContract(contract);
            return result;
        }

        private void FillFromContract(TagContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            // Set explicitly after the generic copy, so the contract's Id replaces the random Guid
            // from the constructor.
            Id = contract.Id;
        }

        public TagContract ToContract()
        {
            var result = new TagContract();
            ModelHelper.CopySimpleProperties(this, result);
            // Sets the contract's Id to this row's Guid after the property copy.
            result.Id = Id;

            return result;
        }
    }
}

/*
 * Local SQLite row for an event image, keyed by a Guid. It implements IDeletableSynchronizable and
 * converts to and from EventImageContract.
 */
using System;
using SQLite;
using Cyvimex.Common.Video;
using JaltaLin.Contracts;

namespace DorveRex.Core.LocalModel
{
    public class EventImageModel : IDeletableSynchronizable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid? ProfileId { get; set; }
        public bool InstitutionImage { get; set; }
        public bool Modified { get; set; }
        public bool Deleted { get; set; }
        public bool Deletable { get; set; }

        /// <summary>
        /// A fresh Guid keeps new rows unique. FillFromContract replaces it with the contract's Id.
        /// </summary>
        public EventImageModel()
        {
            Id = Guid.NewGuid();
        }

        public static EventImageModel FromContract(EventImageContract contract)
        {
            EventImageModel newModel = new EventImageModel();
            newModel.FillFromContract(contract);
            return newModel;
        }

        public void FillFromContract(EventImageContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            Id = contract.Id;
        }

        /// <summary>
        /// Id is set after the copy so the contract always carries this row's key, whatever the
        /// copy wrote to it.
        /// </summary>
        public EventImageContract ToContract()
        {
            EventImageContract contract = new EventImageContract();
            ModelHelper.CopySimpleProperties(this, contract);
            contract.Id = Id;
            return contract;
        }
    }
}

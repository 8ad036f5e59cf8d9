/*
 * Links a stream source to a profile as a synchronizable row that records whether the source is
 * selected and global. One StreamSourceContract fills both this link and the nested
 * StreamSourceModel, which is marked [Ignore] and so is not saved with the row.
 */
using SQLite;
using System;
using JaltaLin.Contracts;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class ProfileStreamSourceModel : ISynchronizable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public Guid StreamSourceId { get; set; }

        public Guid? ProfileId { get; set; }

        public bool Modified { get; set; }

        public bool Selected { get; set; }

        public bool IsGlobal { get; set; }

        [Ignore]
        public StreamSourceModel StreamSource { get; set; }

        public static ProfileStreamSourceModel FromContract(StreamSourceContract contract, Guid profileId)
        {
            var model = new ProfileStreamSourceModel();
            model.FillFromContract(contract);
            model.ProfileId = profileId;
            return model;
        }

        /// <summary>
        /// Leaves ProfileId, Modified and the row Id untouched, so FromContract sets ProfileId
        /// separately and a refill keeps the existing profile link.
        /// </summary>
        public void FillFromContract(StreamSourceContract contract)
        {
            StreamSourceId = contract.Id;
            Selected = contract.Selected;
            IsGlobal = contract.IsGlobal;
            StreamSource = StreamSourceModel.FromContract(contract);
        }
    }
}

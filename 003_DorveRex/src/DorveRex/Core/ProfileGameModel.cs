/*
 * Links a game to a profile as a synchronizable row that records whether the game is selected and
 * global, and builds both this link and the nested GameModel from one GameContract.
 */
using SQLite;
using System;
using JaltaLin.Contracts;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class ProfileGameModel : ISynchronizable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public Guid GameId { get; set; }

        public Guid? ProfileId { get; set; }

        public bool Modified { get; set; }

        public bool Selected { get; set; }

        public bool IsGlobal { get; set; }

        [Ignore]
        public GameModel Game { get; set; }

        public static ProfileGameModel FromContract(GameContract contract, Guid profileId)
        {
            var model = new ProfileGameModel();
            model.FillFromContract(contract);
            model.ProfileId = profileId;
            return model;
        }

        /// <summary>
        /// Leaves ProfileId, Modified and the row Id untouched, so FromContract sets ProfileId
        /// separately and a refill keeps the existing profile link.
        /// </summary>
        public void FillFromContract(GameContract contract)
        {
            GameId = contract.Id;
            Selected = contract.Selected;
            IsGlobal = contract.IsGlobal;
            Game = GameModel.FromContract(contract);
        }
    }
}

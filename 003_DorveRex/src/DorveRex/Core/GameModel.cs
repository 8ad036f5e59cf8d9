/*
 * Stores a game as a table row and converts it to and from GameContract through
 * ModelHelper.CopySimpleProperties in both directions; ProfileGameModel also calls FromContract to
 * build the game it attaches to a profile.
 */
using System;
using SQLite;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class GameModel
    {
        public GameModel()
        {
            // Every new instance gets a fresh Guid, which copying from a contract or loading a row
            // may then replace.
            Id = Guid.NewGuid();
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool HasImage { get; set; }

        public string Code { get; set; }

        public bool IsGlobal { get; set; }

        public static GameModel FromContract(JaltaLin.Contracts.GameContract contract)
        {
            var model = new GameModel();
            model.FillFromContract(contract);
            return model;
        }

        public void FillFromContract(JaltaLin.Contracts.GameContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
        }

        public JaltaLin.Contracts.GameContract ToContract()
        {
            var contract = new JaltaLin.Contracts.GameContract();
            ModelHelper.CopySimpleProperties(this, contract);
            return contract;
        }
    }
}

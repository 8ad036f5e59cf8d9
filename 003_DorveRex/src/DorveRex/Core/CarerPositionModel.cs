/*
 * Holds a carer position as a table row keyed by Id and builds one from a CarerPositionContract
 * via ModelHelper.CopySimpleProperties; it offers no conversion back.
 */
using System;
using JaltaLin.Contracts;
using SQLite;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class CarerPositionModel
    {

        [PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool Modified { get; set; }

        public static CarerPositionModel FromContract(CarerPositionContract contract)
        {
            var model = new CarerPositionModel();
            ModelHelper.CopySimpleProperties(contract, model);
            return model;
        }
    }
}

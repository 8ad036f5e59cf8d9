/*
 * Local SQLite row for a carer, keyed by a Guid, with conversions to and from CarerContract and
 * UserConfigSyncContract. Each conversion runs ModelHelper.CopySimpleProperties first and then
 * assigns the members whose names differ between model and contract (Name/UserDisplayName,
 * Id/CarerId). Because those assignments come after the copy, they replace whatever the copy wrote
 * to them.
 */
using System;
using SQLite;
using JaltaLin.Contracts;

namespace DorveRex.Core.LocalModel
{
    public class CarerModel
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string VideoAccount { get; set; }
        public bool HasImage { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneNumberCountryCode { get; set; }
        public bool Registered { get; set; }
        public bool Guest { get; set; }
        public bool EnablePINOrQrCodeLogins { get; set; }
        public bool EnablePINLogins { get; set; }
        public bool HealthCareUser { get; set; }
        [PrimaryKey]
        public Guid Id { get; set; }

        public CarerModel()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Id and VideoAccount come from the arguments rather than from the contract. They are set
        /// after FillFromContract, so they replace any values the copy produced, and the Guid made
        /// by the constructor is discarded.
        /// </summary>
        public static CarerModel FromContract(UserConfigSyncContract contract, Guid userId, string videoAccount)
        {
            CarerModel newModel = new CarerModel();
            newModel.FillFromContract(contract);
            newModel.Name = contract.UserDisplayName;
            newModel.Id = userId;
            newModel.VideoAccount = videoAccount;
            return newModel;
        }

        public static CarerModel FromContract(CarerContract contract)
        {
            CarerModel newModel = new CarerModel();
            newModel.FillFromContract(contract);
            return newModel;
        }

        public void FillFromContract(UserConfigSyncContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
        }

        /// <summary>
        /// CarerId is applied after the copy so the model's primary key always matches the
        /// contract's carer id.
        /// </summary>
        public void FillFromContract(CarerContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            Id = contract.CarerId;
        }

        public CarerContract ToContract()
        {
            CarerContract contract = new CarerContract();
            ModelHelper.CopySimpleProperties(this, contract);
            contract.CarerId = Id;
            return contract;
        }

        /// <summary>
        /// Fills a contract the caller supplies instead of creating one, so its other members keep
        /// their values unless the copy overwrites them.
        /// </summary>
        public void ToContract(UserConfigSyncContract contract)
        {
            ModelHelper.CopySimpleProperties(this, contract);
            contract.UserDisplayName = this.Name;
        }
    }
}

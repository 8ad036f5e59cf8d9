/*
 * Stores an organization gallery image with its availability window and conversion flag as a table
 * row, and converts it to and from GalleryImageContract through ModelHelper.CopySimpleProperties.
 * The image data is not stored; the GetData delegate passed to FromContract or FillFromContract
 * fetches it on demand.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using JaltaLin.Contracts;
using SQLite;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class OrganizationGalleryImageModel
    {
        public OrganizationGalleryImageModel()
        {
            Id = Guid.NewGuid();
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public string Title { get; set; }
        public long TimeStampUploaded { get; set; }
        public DateTime? AvailableFrom { get; set; }
        public DateTime? AvailableTo { get; set; }
        public bool? FileConverted { get; set; }

        /// <summary>
        /// [Ignore] keeps the delegate out of the table, so a row loaded from SQLite has no GetData
        /// until one is assigned.
        /// </summary>
        [Ignore]
        public Func<Task<Stream>> GetData { get; set; }

        public static OrganizationGalleryImageModel FromContract(GalleryImageContract contract, Func<Task<Stream>> getData)
        {
            var model = new OrganizationGalleryImageModel();
            model.FillFromContract(contract, getData);
            return model;
        }

        public void FillFromContract(GalleryImageContract contract, Func<Task<Stream>> getData)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            GetData = getData;
        }

        public GalleryImageContract ToContract()
        {
            var contract = new GalleryImageContract();
            ModelHelper.CopySimpleProperties(this, contract);
            return contract;
        }
    }
}

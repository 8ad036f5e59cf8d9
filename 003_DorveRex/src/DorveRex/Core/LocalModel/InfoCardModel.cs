/*
 * Stores an info card locally (title, file and media links) and converts it to and from
 * InfoCardContract. The Id is set explicitly in both directions after the generic property copy,
 * so the local row and the contract share one key. HasValidMediaLink decides whether a card has a
 * usable link, and it honours a precomputed ContainsMediaLink when one is set.
 */
using JaltaLin.Contracts;
using SQLite;
using System;

namespace DorveRex.Core.LocalModel
{
    public class InfoCardModel
    {
        public InfoCardModel()
        {
            this.Id = Guid.NewGuid();
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid ProfileId { get; set; }

        public string Title { get; set; }

        public string FileName { get; set; }

        public bool HasImageVersion { get; set; }

        public int ImageVersionFilesCount { get; set; }

        public int SortOrder { get; set; }

        public string WebM { get; set; }

        public string Ogg { get; set; }

        public string Mp4 { get; set; }

        public string Mp3 { get; set; }

        public bool Video { get; set; }

        public string YouTube { get; set; }

        /// <summary>
        /// Not stored; when set, it overrides the link check in HasValidMediaLink.
        /// </summary>
        [Ignore]
        public bool? ContainsMediaLink { get; set; }

        public bool? FileConverted { get; set; }

        public static InfoCardModel FromContract(InfoCardContract contract)
        {
            var localInfoCard = new InfoCardModel();

            localInfoCard.FillFromContract(contract);

            return localInfoCard;
        }

        public void FillFromContract(InfoCardContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);

            this.Id = contract.Id;
        }

        public InfoCardContract ToContract()
        {
            var contract = new InfoCardContract();

            ModelHelper.CopySimpleProperties(this, contract);

            contract.Id = this.Id;
            
            return contract;
        }

        public static bool HasValidMediaLink(InfoCardModel card)
        {
            if (card.ContainsMediaLink.HasValue)
                return card.ContainsMediaLink.Value;

            // True if any file link (Mp4, Mp3, WebM, Ogg) or YouTube is non-blank. A card with
            // only a YouTube value gives true, and a card whose links are all null or whitespace
            // gives false.
            return !(
                string.IsNullOrWhiteSpace(card.Mp4) &&
                string.IsNullOrWhiteSpace(card.Mp3) &&
                string.IsNullOrWhiteSpace(card.WebM) &&
                string.IsNullOrWhiteSpace(card.Ogg)) ||
                !string.IsNullOrWhiteSpace(card.YouTube);
        }
    }
}

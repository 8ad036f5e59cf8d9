/*
 * Holds one system message for display, copied from the server's mobile contract, plus a
 * per-display-profile map of banner visibility.
 */
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;

namespace DorveRex.Core.Business
{
    public class SystemMessage
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Language { get; set; }
        public string MaxAppVersion { get; set; }
        public int Version { get; set; }
        public bool Deleted { get; set; }
        //Associates DisplayProfile id with whether the Banner should be shown
        public Dictionary<Guid, bool> ShowBanner { get; set; }

        //added for serialisation
        public SystemMessage() { }

        /// <summary>
        /// Copies every field of the contract; ShowBanner starts empty here, while the
        /// parameterless constructor leaves it null.
        /// </summary>
        public SystemMessage(MobileSystemMessageContract c)
        {
            Id = c.Id;
            Title = c.Title;
            Text = c.Text;
            Language = c.Language;
            MaxAppVersion = c.MaxAppVersion;
            Version = c.Version;
            Deleted = c.Deleted;
            ShowBanner = new Dictionary<Guid, bool>();
        }
    }
}

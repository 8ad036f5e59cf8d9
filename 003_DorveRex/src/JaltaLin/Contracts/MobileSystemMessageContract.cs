/*
 * A system message for the mobile app with title, text and language, a maximum app version stored
 * as a string, an integer version and a Deleted flag.
 */
using System;

namespace JaltaLin.Contracts
{
    public class MobileSystemMessageContract
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Language { get; set; }
        public string MaxAppVersion { get; set; }
        public int Version { get; set; }
        public bool Deleted { get; set; }
    }
}

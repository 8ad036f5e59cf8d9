namespace JaltaLin.Contracts
{
    /// <summary>
    /// Interprets to enum VCConnectorResourcesManagement in Vidyo library
    /// </summary>
    public enum TradeOffs
    {
        /// <summary>
        /// Three levels passed to the Vidyo connection settings.
        /// </summary>
        Low,
        Medium,
        High
    }
}

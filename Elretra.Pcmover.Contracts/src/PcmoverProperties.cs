namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Helpers for the values of PCmover's properties.
    /// </summary>
    public static class PcmoverProperties
    {
        /// <summary>
        /// The property value for a boolean: "true" or "false".
        /// </summary>
        public static string TrueFalseValue(bool value)
        {
            return value ? "true" : "false";
        }
    }
}

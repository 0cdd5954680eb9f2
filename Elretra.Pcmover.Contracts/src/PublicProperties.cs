namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Keys and values of PCmover's public properties, as set with SetPublicProperty.
    /// </summary>
    public static class PublicProperties
    {
        public const string ControllerProperty = "ControllerProperty";
        public const string ConfiguredTargetProperty = "ConfiguredTargetProperty";
        public const string SrcOrDstProperty = "SrcOrDstProperty";
        public const string SrcValue = "SrcValue";
        public const string IsSingleMachineModeProperty = "IsSingleMachineModeProperty";
        public const string TransferIdProperty = "TransferIdProperty";
    }
}

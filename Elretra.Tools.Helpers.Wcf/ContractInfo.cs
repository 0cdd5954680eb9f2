using System;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// A service contract as an endpoint exposes it: its type, and the name and version that end
    /// its address.
    /// </summary>
    public class ContractInfo
    {
        public ContractInfo(Type contractType, string contractName, string version)
        {
            ContractType = contractType;
            ContractName = contractName;
            Version = version;
        }

        public Type ContractType { get; }

        public string ContractName { get; }

        public string Version { get; }
    }
}

/*
 * Loads the unified service contract's description through WCF and checks that its operation names
 * are unique and that every inherited contract's callback fits the one unified callback.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Elretra.PcmoverUnified.Contracts;
using Xunit;

namespace Elretra.Tests.Contracts
{
    public class UnifiedContractTests
    {
        [Fact]
        public void UnifiedContractLoadsWithUniqueOperationsAndOneCallbackForAll()
        {
            // GetContract throws if the interface is not a valid contract, so reaching the next
            // line already shows it loads.
            var contract = ContractDescription.GetContract(typeof(IPcmoverUnified));

            var duplicates = contract.Operations.GroupBy(o => o.Name).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            Assert.Empty(duplicates);
            Assert.Equal(typeof(IPcmoverUnifiedCallback), contract.CallbackContractType);

            // Every inherited contract's callback must be a base of the unified callback.
            foreach (var inherited in typeof(IPcmoverUnified).GetInterfaces())
            {
                // Passing false reads only the attribute declared on that interface itself, not
                // one it inherits.
                var attribute = (ServiceContractAttribute)Attribute.GetCustomAttribute(inherited, typeof(ServiceContractAttribute), false);
                Assert.NotNull(attribute);
                if (attribute.CallbackContract != null)
                {
                    Assert.True(attribute.CallbackContract.IsAssignableFrom(typeof(IPcmoverUnifiedCallback)), inherited.Name);
                }
            }
        }
    }
}

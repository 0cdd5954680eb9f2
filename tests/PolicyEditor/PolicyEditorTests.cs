using PCmover.Infrastructure;
using PolicyEditorModule;
using Xunit;
using static PCmover.Infrastructure.DefaultPolicy;

namespace Elretra.Tests.PolicyEditor
{
    /// <summary>
    /// The policy editor's rule that runs without WPF: the comparison behind the modified mark and the
    /// save prompt.
    /// </summary>
    public class PolicyEditorTests
    {
        [Fact]
        public void APolicyCountsAsChangedOnlyWhenItsXmlDiffersBeyondEmptyValues()
        {
            // As the editor keeps its baseline when it opens a file, and as a tab compares its section.
            var saved = new DefaultPolicy(DefaultType.Normal);
            var policy = saved.Clone();
            Assert.False(XmlCompare.Changed(policy, saved));

            // A text box that was cleared writes "" where the file had nothing.
            policy.findPCPagePolicy.TargetMachineName = string.Empty;
            Assert.False(XmlCompare.Changed(policy, saved));

            policy.findPCPagePolicy.TargetMachineName = "NEWPC";
            Assert.True(XmlCompare.Changed(policy, saved));
            Assert.True(XmlCompare.Changed(policy.findPCPagePolicy, saved.findPCPagePolicy));
            Assert.False(XmlCompare.Changed(policy.welcomePagePolicy, saved.welcomePagePolicy));

            // Before a policy is open there is nothing to compare.
            Assert.False(XmlCompare.Changed(policy, null));
        }
    }
}

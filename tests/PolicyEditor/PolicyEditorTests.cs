using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using PCmover.Infrastructure;
using PolicyEditorModule;
using PolicyEditorModule.ViewModels.EnginePolicy;
using Xunit;
using static PCmover.Infrastructure.DefaultPolicy;
using static PCmover.Infrastructure.EnginePolicy;

namespace Elretra.Tests.PolicyEditor
{
    /// <summary>
    /// The policy editor's rules that run without WPF: the comparison behind the modified mark and the
    /// save prompt, the writes of the tabs into the policy by property name, and the batch
    /// registration file.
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

        /// <summary>
        /// Names the tabs pass to SetPolicyProperty, with the section they write into and a value other
        /// than the default: most differ from the tab's own property name, or replace a list.
        /// </summary>
        public static IEnumerable<object[]> TabWrites()
        {
            object[] W(string name, Func<DefaultPolicy, object> section, object value) => new[] { name, section, value };
            yield return W("GnSimMode", p => p, true);
            yield return W("MinUI", p => p, true);
            yield return W("SuppressUnloadDialogs", p => p.filesBasedTransferProgressPagePolicy, true);
            yield return W("MachinePairs", p => p.findPCPagePolicy, new ObservableCollection<MachinePair> { new MachinePair { Source = "OLDPC", Target = "NEWPC" } });
            yield return W("TransferList", p => p.filesBasedTransferPagePolicy, new ObservableCollection<FileBasedTransferData> { new FileBasedTransferData { Source = "OLDPC" } });
            yield return W("Mappings", p => p.sectionUsersPolicy, new ObservableCollection<UserMap> { new UserMap { Old = new UserDetail { FriendlyName = "bob" } } });
            yield return W("MigModSettings", p => p.sectionAdvancedPolicy, new ObservableCollection<MiscSettingsGroupData> { new MiscSettingsGroupData { Name = "Desktop", Settings = new List<MiscSettingData>() } });
            yield return W("Old", p => p.profileMigratorPagePolicy.DomainToDomain, "OLDDOMAIN");
            yield return W("LogonDays", p => p.enginePolicy.UserMap, 30);
            yield return W("SSLFlags", p => p.enginePolicy.Connection.Network.Settings, SSLFlags.USE_SSL | SSLFlags.SSLImportUserCertificate);
            yield return W("Cert", p => p.enginePolicy.Connection.Network.CustomerCA, "MIIB");
            yield return W("Enable", p => p.enginePolicy.Connection.USB, true);
            yield return W("Required", p => p.enginePolicy.Connection.File.VanPassword, true);
            yield return W("Value", p => p.enginePolicy.Connection.File.AzureSettings.AccessKey, "cipher");
            yield return W("Prefix", p => p.enginePolicy.Connection.File.AzureSettings, "backups/");
            yield return W("Summary", p => p.enginePolicy.Reports, new ObservableCollection<SummaryReport> { new SummaryReport { Value = "summary.csv" } });
            yield return W("Detail", p => p.enginePolicy.Reports, new ObservableCollection<DetailReport> { new DetailReport { Value = "detail.csv", Type = "DiskItems" } });
            yield return W("Rulesets", p => p.enginePolicy.MigMod, new ObservableCollection<string> { "rules.pcr" });
            yield return W("AutoRun", p => p.enginePolicy, new ObservableCollection<Run> { new Run { Name = "setup", File = "setup.exe" } });
            yield return W("Validations", p => p.enginePolicy.Registration, new ObservableCollection<ValidationCodePolicy> { new ValidationCodePolicy { SrcNetworkName = "OLDPC", DstNetworkName = "NEWPC" } });
        }

        [Theory]
        [MemberData(nameof(TabWrites))]
        public void AValueATabWritesByNameReachesThePolicyAndItsFile(string name, Func<DefaultPolicy, object> section, object value)
        {
            var saved = new DefaultPolicy(DefaultType.Normal);
            var policy = saved.Clone();

            PolicyProperty.Set(name, section(policy), value);

            Assert.True(XmlCompare.Changed(policy, saved), name);
        }

        [Fact]
        public void AWriteUnderANameThePolicyLacksIsLost()
        {
            // The find-PC tab's own name for the machine pairs; it writes "MachinePairs" instead.
            var saved = new DefaultPolicy(DefaultType.Normal);
            var policy = saved.Clone();

            PolicyProperty.Set("MachineMappings", policy.findPCPagePolicy, new ObservableCollection<MachinePair> { new MachinePair { Source = "OLDPC" } });

            Assert.False(XmlCompare.Changed(policy, saved));
        }

        [Fact]
        public async Task ABatchFileGivesOneValidationAPairAndAsksWhetherToGoOnAfterABadRow()
        {
            var file = Path.Combine(Path.GetTempPath(), "ElretraTests", Guid.NewGuid() + ".csv");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, new[] { "Name,Source PC,Target PC", "x,\"OLD1\",NEW1", "y,OLD2,NEW2", "x,OLD1,NEW1", "z,OLD3", "w,OLD4,NEW4" });
            try
            {
                var badRows = new List<int>();
                var validations = new ObservableCollection<ValidationCodePolicy>();
                await BatchRegistrationFile.Read(file, true, validations, row => { badRows.Add(row); return Task.FromResult(true); });

                Assert.Equal(new[] { "OLD1>NEW1", "OLD2>NEW2", "OLD4>NEW4" }, validations.Select(v => v.SrcNetworkName + ">" + v.DstNetworkName));
                Assert.Equal(new[] { 4 }, badRows);

                // Answering no stops at the bad row and keeps what was read.
                validations.Clear();
                await BatchRegistrationFile.Read(file, true, validations, row => Task.FromResult(false));
                Assert.Equal(2, validations.Count);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

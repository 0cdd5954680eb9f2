/*
 * Checks that a task summary with nested machine and Windows version data comes back unchanged
 * from a DataContractSerializer round trip through memory. RoundTrip serializes and deserializes
 * with one serializer of the declared type, and the single test compares the copy field by field,
 * grouping several fields into tuples.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Elretra.Pcmover.Contracts;
using Xunit;

namespace Elretra.Tests.Contracts
{
    public class DataContractTests
    {
        /// <summary>
        /// Returns a new object built only from the serialized XML, so any member the contract does
        /// not carry comes back at its default and fails the comparison.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // ReadObject reads from the current position; without the rewind it would start at
                // the end of what was just written and find no object.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void TaskSummaryWithNestedMachinesSurvivesTheWire()
        {
            // The source machine fills every field the test checks, including the nested
            // WindowsVersionData, so a member left out anywhere in that chain shows up.
            var source = new MachineData
            {
                Handle = 3,
                Type = MachineType.Snapshot,
                NetName = "OLDPC",
                FriendlyName = "Old PC",
                Age = new DateTime(2015, 5, 1, 0, 0, 0, DateTimeKind.Utc),
                WindowsVersion = new WindowsVersionData { Version = new Version(6, 1, 7601), Is64Bit = true, VersionString = "Windows 7" }
            };
            var sent = new TaskSummaryData
            {
                Version = new Version(11, 2),
                StartTime = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc),
                FinishTime = new DateTime(2026, 1, 2, 4, 5, 6, DateTimeKind.Utc),
                // An alias travels as the value it stands for.
                Status = TransferProcessResult.Error,
                SrcMachine = source,
                SrcUser = "alice",
                DestMachine = new MachineData { Handle = 4, Type = MachineType.LocalMachine, NetName = "NEWPC" },
                DestUser = "bob",
                Action = TaskAction.Transfer,
                TransferMethodType = TransferMethodEnum.Network,
                UsersTransferred = 2,
                UsersCreated = 1,
                GroupsTransferred = 3,
                GroupsCreated = 1,
                Applications = 17
            };

            var got = RoundTrip(sent);

            Assert.Equal(sent.Version, got.Version);
            Assert.Equal(sent.StartTime, got.StartTime);
            Assert.Equal(sent.FinishTime, got.FinishTime);
            Assert.Equal(TransferProcessResult.Error, got.Status);
            // Tuples group several fields into one assertion; on failure xUnit prints both whole
            // tuples.
            Assert.Equal(("alice", "bob"), (got.SrcUser, got.DestUser));
            Assert.Equal((TaskAction.Transfer, TransferMethodEnum.Network), (got.Action, got.TransferMethodType));
            Assert.Equal((2, 1, 3, 1, 17), (got.UsersTransferred, got.UsersCreated, got.GroupsTransferred, got.GroupsCreated, got.Applications));
            // DateTime equality compares ticks only, so the Age check covers the value and not its
            // Kind.
            Assert.Equal((3, MachineType.Snapshot, "OLDPC", "Old PC", source.Age), (got.SrcMachine.Handle, got.SrcMachine.Type, got.SrcMachine.NetName, got.SrcMachine.FriendlyName, got.SrcMachine.Age));
            Assert.Equal((new Version(6, 1, 7601), true, "Windows 7"), (got.SrcMachine.WindowsVersion.Version, got.SrcMachine.WindowsVersion.Is64Bit, got.SrcMachine.WindowsVersion.VersionString));
            // The destination machine sets only three fields, so only those three are checked.
            Assert.Equal((4, MachineType.LocalMachine, "NEWPC"), (got.DestMachine.Handle, got.DestMachine.Type, got.DestMachine.NetName));
        }
    }
}

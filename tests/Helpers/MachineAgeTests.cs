/*
 * Checks MachineAge.IsOlderThan: a lower Windows version makes a machine older even with a later
 * install date, and only between equal versions does the install date decide.
 */
using System;
using Elretra.Tools.Helpers;
using Xunit;

namespace Elretra.Tests.Helpers
{
    public class MachineAgeTests
    {
        [Fact]
        public void WindowsVersionDecidesBeforeTheInstallDate()
        {
            var win7Installed2020 = new MachineAge { WindowsVersion = new Version(6, 1), Age = new DateTime(2020, 1, 1) };
            var win10Installed2015 = new MachineAge { WindowsVersion = new Version(10, 0), Age = new DateTime(2015, 1, 1) };
            var win10Installed2018 = new MachineAge { WindowsVersion = new Version(10, 0), Age = new DateTime(2018, 1, 1) };

            Assert.True(win7Installed2020.IsOlderThan(win10Installed2015));
            Assert.False(win10Installed2015.IsOlderThan(win7Installed2020));
            // With equal versions, the earlier install date is the older machine.
            Assert.True(win10Installed2015.IsOlderThan(win10Installed2018));
            Assert.False(win10Installed2018.IsOlderThan(win10Installed2015));
        }
    }
}

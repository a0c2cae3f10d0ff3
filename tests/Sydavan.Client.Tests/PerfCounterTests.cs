using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using Sydavan.Client;
using Xunit;

public class PerfCounterTests
{
    // Runs a caller's create, read, update and delete in an AppDomain of its own: the library opens
    // its counters once per AppDomain, on first use.
    public class Caller : MarshalByRefObject
    {
        public void Run()
        {
            using (var accessor = new DataAccessor(Guid.NewGuid(), false))
            {
                accessor.Create(5, new byte[3], 0, 3);
                accessor.Read();
                accessor.Update(new byte[5], 0, 5);
                accessor.Delete();
            }
        }
    }

    [Fact]
    public void InstalledCountersCountTheCallersWork()
    {
        var installer = new ProjectInstaller();
        installer.Context = new InstallContext(null, new string[0]);
        var state = new Hashtable();
        installer.Install(state);
        installer.Commit(state);
        var counters = installer.Installers.OfType<PerformanceCounterInstaller>().Single();
        // Mono's Installer.Install runs no child installer (and its PerformanceCounterInstaller.Install
        // is not implemented), so the category is made here from the installer's own list; Mono
        // holds it for this process only.
        if (!PerformanceCounterCategory.Exists(counters.CategoryName))
            PerformanceCounterCategory.Create(counters.CategoryName, counters.CategoryHelp,
                PerformanceCounterCategoryType.SingleInstance, counters.Counters);
        string[] names = { "Creates/sec", "Reads/sec", "Updates/sec", "Deletes/sec",
            "Avg. Bytes/Read", "Avg. Bytes/Read Base", "Avg. Bytes/Write", "Avg. Bytes/Write Base" };
        Func<long[]> read = () => names.Select(n =>
            new PerformanceCounter(counters.CategoryName, n, "", true).RawValue).ToArray();

        long[] before = read();
        AppDomain domain = AppDomain.CreateDomain("counters", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            ((Caller)domain.CreateInstanceAndUnwrap(typeof(Caller).Assembly.FullName, typeof(Caller).FullName)).Run();
        }
        finally
        {
            AppDomain.Unload(domain);
        }
        long[] after = read();
        Assert.Equal(new long[] { 1, 1, 1, 1, 3, 1, 8, 2 }, after.Zip(before, (a, b) => a - b).ToArray());
    }
}

/*
 * Exercises the content manager end to end: a Harness supplies handles, a server and local data
 * and cache folders. Fetch sends the meta info request, downloads, checks, caches and applies each
 * type's bytes, collecting loaders in Ready. The tests then check handle bytes, cache files,
 * recorded checksums and the request fields. A/B tests are reached through callbacks that complete
 * only once MonoBehaviour.RunFrames pumps them. Allocation parsing from a version string is tested
 * without any server.
 */
using System.IO;
using System.Linq;
using com.torvinex.cms.model;
using com.torvinex.network;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job of ../shared/JOBS.md, against sample/ served by the CMS server stand-in.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Expected checksums that the manager records once each type's content is accepted.
    /// </summary>
    const string LevelsChecksum = "c87291c71386b6e6dd0ac755dea05d4a";
    const string PricesChecksum = "779f32bfac027c56f2a9f41f9d579d4a";

    [Fact]
    public void FetchDownloadsChecksCachesAndAppliesEachType()
    {
        using (var h = new Harness())
        {
            // Both delegates feed the meta info request, which the asserts below read back from
            // the server.
            h.Manager.GetPlayerRegistrationDate = () => 1234;
            h.Manager.IsNewPlayer = () => false;
            // The manager gets no content for "absent": its bytes stay null and its recorded
            // checksum is empty.
            var handles = new[] { h.Handle("levels"), h.Handle("prices"), h.Handle("absent") };
            h.Fetch(handles);

            Assert.Empty(h.Errors);
            // Levels are served gzipped, but the handle holds the decompressed bytes.
            Assert.Equal(NetworkUtils.Decompress(File.ReadAllBytes(Path.Combine(h.Data, "levels.json.gz"))), handles[0].DataBytes());
            Assert.Equal(File.ReadAllBytes(Path.Combine(h.Data, "prices.txt")), handles[1].DataBytes());
            // Meta infos keep the order of the handles passed to Fetch.
            Assert.Equal(new[] { LevelsChecksum, PricesChecksum, "" }, h.Manager.CMSMetaInfos.Select(info => info.checksum));
            // Sorted because Ready's order isn't fixed; "absent" yields no loader, so there are
            // two.
            Assert.Equal(new[] { "2+t1=b", "3" }, h.Ready.Select(loader => loader.ClientInfo.version).OrderBy(v => v));
            Assert.Equal(handles[1].DataBytes(), File.ReadAllBytes(Path.Combine(h.Cache, "prices")));
            Assert.Null(handles[2].DataBytes());
            Assert.Equal(1234, h.Server.LastMetaInfoRequest.playerRegistrationDate);
            Assert.False(h.Server.LastMetaInfoRequest.isNewUser.value);

            // Version and checksum now match the server's: nothing is fetched again. An unset
            // IsNewPlayer leaves the flag off.
            h.Manager.IsNewPlayer = null;
            h.Fetch(handles);
            Assert.Equal(2, h.Ready.Count);
            // The flag is left off entirely (null), not sent as false.
            Assert.Null(h.Server.LastMetaInfoRequest.isNewUser);
        }
    }

    [Fact]
    public void PatchUpdatesTheCachedBytes()
    {
        using (var h = new Harness())
        {
            // Starting from prices-1.txt rather than the server's bytes makes the server answer
            // with a bsdiff patch, whose result must still reach the full file's checksum.
            var prices = h.Handle("prices", "prices-1.txt");
            h.Fetch(new[] { prices });

            Assert.Empty(h.Errors);
            Assert.EndsWith("prices.bsdiff", h.Ready.Single().ServerInfo.patchUrl);
            Assert.Equal(PricesChecksum, prices.Checksum);
        }
    }

    [Fact]
    public void DeferredBytesWaitForApplyAndRefusedBytesAreDropped()
    {
        using (var h = new Harness())
        {
            var levels = h.Handle("levels");
            // With applyImmediate off, the bytes reach the cache but not the handle until Apply
            // runs.
            h.Fetch(new[] { levels }, applyImmediate: false);
            Assert.Null(levels.DataBytes());
            Assert.True(File.Exists(Path.Combine(h.Cache, "levels")));
            h.Ready.Single().Apply();
            Assert.Equal(LevelsChecksum, levels.Checksum);

            var prices = h.Handle("prices");
            // A loader refused by checkShouldAccept is neither cached, applied nor added to Ready.
            h.Fetch(new[] { prices }, checkShouldAccept: loader => false);
            Assert.Single(h.Ready);
            Assert.Null(prices.DataBytes());
            Assert.False(File.Exists(Path.Combine(h.Cache, "prices")));
        }
    }

    class Sink : CMSHandle<ABTest>
    {
        public ABTest config;
        public void Populate(ABTest config) { this.config = config; }
    }

    [Fact]
    public void TypedHandleParsesTheAppliedBytes()
    {
        var test = new ABTest { id = "t9", state = ABTestState.ABTestRunning, startedMsecs = 1500, variants = new[] { new ABTestVariant { id = "a", percent = 10 } } };
        // Adds a serialized ABTest and a manifest that lists it as type "test", version 1.
        using (var h = new Harness(data =>
        {
            File.WriteAllBytes(Path.Combine(data, "test.bin"), test.ToBytes());
            File.WriteAllText(Path.Combine(data, "manifest.json"), "{\"content\": [{\"type\": \"test\", \"version\": \"1\", \"file\": \"test.bin\"}]}");
        }))
        {
            var sink = new Sink();
            // The typed handle parses the applied bytes as an ABTest and hands the result to
            // Populate.
            h.Fetch(new ConfigHandleBase[] { new ConfigHandle<ABTest>("test", Path.Combine(h.Cache, "test"), sink) });

            Assert.Equal("t9", sink.config.id);
            Assert.Equal(ABTestState.ABTestRunning, sink.config.state);
            Assert.Equal(1500, sink.config.startedMsecs);
            Assert.Equal(10u, sink.config.variants.Single().percent);

            // A handle over the cache file starts with its bytes applied.
            var restarted = new Sink();
            // No fetch here: the constructor alone reads the cache file the earlier fetch wrote.
            new ConfigHandle<ABTest>("test", Path.Combine(h.Cache, "test"), restarted);
            Assert.Equal("t9", restarted.config.id);
        }
    }

    /// <summary>
    /// The result arrives through a callback, so frames are pumped before returning; info stays
    /// null if no callback ran.
    /// </summary>
    static CMSABTesting.ABTestsInfo GetTestsForQA(Harness h)
    {
        CMSABTesting.ABTestsInfo info = null;
        h.Manager.ABTesting.GetTestsForQA(result => info = result);
        MonoBehaviour.RunFrames();
        return info;
    }

    [Fact]
    public void TestsForQAAreTheRunningOnes()
    {
        using (var h = new Harness())
        {
            var info = GetTestsForQA(h);
            Assert.Equal("t1", info.abTests.Single().id);
            Assert.Equal(new[] { "a", "b" }, info.abTests[0].variants.Select(v => v.id));
            Assert.Empty(info.existingAllocations);
            // IsNewPlayer isn't set yet in this test, and the reply reports a new user.
            Assert.True(info.IsNewUser);

            h.Manager.IsNewPlayer = () => false;
            Assert.False(GetTestsForQA(h).IsNewUser);
        }

        // With no answer from the server, the callback still comes, with null.
        using (var h = new Harness(serverUrl: "http://127.0.0.1:" + Harness.FreePort()))
        {
            bool answered = false;
            h.Manager.ABTesting.GetTestsForQA(result => answered = result == null);
            MonoBehaviour.RunFrames();
            Assert.True(answered);
        }
    }

    [Fact]
    public void AllocationsForQAReachTheServer()
    {
        using (var h = new Harness())
        {
            // The allocations come from the part after "+" in the version string; once sent, the
            // server reports them and no longer treats the user as new.
            h.Manager.ABTesting.AllocateForQA(h.Manager.ABTesting.GetAllocations("2+t1=b;t2=a"));
            MonoBehaviour.RunFrames();

            var info = GetTestsForQA(h);
            Assert.Equal(new[] { "t1=b", "t2=a" }, info.existingAllocations.Select(a => a.abTestId + "=" + a.variantId));
            Assert.False(info.IsNewUser);
        }
    }

    [Theory]
    [InlineData("1.2+t1=a;t2=b", "t1=a;t2=b")]
    [InlineData("1.2+;t1;t2=a=b;t3=c;", "t3=c")]
    [InlineData("1.2", "")]
    [InlineData("1.2+", "")]
    public void AllocationsAreReadFromAVersion(string version, string expected)
    {
        // Parsing needs no server, so a bare service is enough.
        var allocations = new CMSManager(new CMSService()).ABTesting.GetAllocations(version);
        Assert.Equal(expected, string.Join(";", allocations.Select(a => a.abTestId + "=" + a.variantId)));
    }
}

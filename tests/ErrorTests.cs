/*
 * Each test alters a served copy of the sample folder through the Harness's prepare step, fetches,
 * and checks the CMSError codes that reach onError, the console log and the bytes the handles end
 * up holding.
 */
using System.IO;
using System.Linq;
using com.torvinex.cms.model;
using Xunit;

/// <summary>
/// The error codes that onError gets, and the paths that fall back or end without one.
/// </summary>
public class ErrorTests
{
    [Fact]
    public void MissingContentFailsAfterEveryAttemptAndIsLoggedWithoutOnError()
    {
        // With levels.json.gz gone, the server answers its /files/ request with a 404.
        using (var h = new Harness(data => File.Delete(Path.Combine(data, "levels.json.gz"))))
        {
            string log = Harness.CaptureConsole(() => h.Fetch(new[] { h.Handle("levels") }));
            Assert.Equal(60100, h.Errors.Single().Code);
            Assert.Equal(3, log.Split('\n').Count(line => line.Contains("download failed")));

            // When no onError is given, the same failure shows up as an ERROR line on the cms
            // channel.
            log = Harness.CaptureConsole(() => h.Fetch(new[] { h.Handle("levels") }, withOnError: false));
            Assert.Contains("ERROR [cms] 60100", log);
        }
    }

    /// <summary>
    /// A patch that gives other bytes than the server's checksum (60101), or that does not apply
    /// (60103), falls back to the full download.
    /// </summary>
    [Theory]
    [InlineData("prices.txt", "gems_small=1.99\n", 60101)]
    [InlineData("prices.bsdiff", "BSDIFF40 but not a patch", 60103)]
    public void FailedPatchFallsBackToTheFullDownload(string file, string text, int code)
    {
        using (var h = new Harness(data => File.WriteAllText(Path.Combine(data, file), text)))
        {
            // The cache file makes the handle start out holding the bytes of prices-1.txt, so its
            // checksum is theirs.
            var prices = h.Handle("prices", "prices-1.txt");
            h.Fetch(new[] { prices });
            Assert.Equal(code, h.Errors.Single().Code);
            // After the fallback, the handle holds the data folder's full prices.txt.
            Assert.Equal(File.ReadAllBytes(Path.Combine(h.Data, "prices.txt")), prices.DataBytes());
        }
    }

    [Fact]
    public void ContentThatDoesNotParseAsTheHandlesTypeFailsTheApply()
    {
        using (var h = new Harness())
        {
            var levels = new ConfigHandle<ABTest>("levels", Path.Combine(h.Cache, "levels"), null);
            h.Fetch(new ConfigHandleBase[] { levels });
            Assert.Equal(60104, h.Errors.Single().Code);
            // Set runs the apply before it stores the bytes, so an apply that throws leaves none
            // held.
            Assert.Null(levels.DataBytes());
        }
    }

    [Fact]
    public void UnreachableServerRefreshesNothing()
    {
        // The manager is pointed at a port that nothing listens on, while the harness's own server
        // runs on another port.
        using (var h = new Harness(serverUrl: "http://127.0.0.1:" + Harness.FreePort()))
        {
            var levels = h.Handle("levels");
            string log = Harness.CaptureConsole(() => h.Fetch(new[] { levels }));
            Assert.Empty(h.Errors);
            Assert.Null(levels.DataBytes());
            Assert.Contains("CMS Server Info Not Returned", log);
        }
    }
}

/*
 * Checks the protobuf wire rules of the message classes: default fields are omitted and read back
 * as defaults, unknown fields are skipped and times are milliseconds from the Unix epoch.
 */
using System;
using com.torvinex.cms;
using com.torvinex.cms.model;
using raksha;
using Xunit;

/// <summary>
/// The wire rules that the message classes' comments state.
/// </summary>
public class WireTests
{
    [Fact]
    public void ZeroAndEmptyFieldsAreLeftOffAndReadBackAsDefaults()
    {
        Assert.Empty(new GetABTestsReq().ToBytes());
        Assert.Empty(new BoxedBoolean().ToBytes());
        // 0x0a is field 1 with length-delimited type (1 << 3 | 2), then length 1 and 't'.
        Assert.Equal(new byte[] { 0x0a, 1, (byte)'t' }, new CMSMetaInfo { type = "t" }.ToBytes());

        var variant = new ABTestVariant();
        variant.Merge(new byte[0]);
        // Absent from the bytes, percent reads back as 25.
        Assert.Equal(25u, variant.percent);
    }

    [Fact]
    public void UnknownKeysAreSkipped()
    {
        var output = new ProtoOutput();
        output.Write(1, "t");
        // Field 6 is written with two wire types; both must be skipped for field 7 to still reach
        // variant.
        output.Write(6, "ignored");
        output.Write(6, 42L);
        output.Write(7, "v");
        var info = new CMSMetaInfo();
        info.Merge(output.ToArray());
        Assert.Equal("t", info.type);
        Assert.Equal("v", info.variant);
    }

    [Fact]
    public void ABTestTimesCountFromEpoch()
    {
        var test = new ABTest();
        test.Merge(new ABTest { createdMsecs = 1500 }.ToBytes());
        // 1500 ms is 1 s and 500 ms after midnight UTC, 1 January 1970.
        Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc), test.created);
    }
}

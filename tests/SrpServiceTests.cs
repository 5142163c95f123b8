/*
 * Checks SrpService's helpers. ComputeHash of "abc" must match a fixed hex digest. ToHexStr must
 * give ASCII hex, possibly followed by NUL bytes, and FromHexStr must turn it back into the bytes.
 * GeneratePassword(12) must have length 12, and GenerateRandomData(16) must have length 32.
 */
using System.Text;
using Dorsabex.CommonDotnet;

namespace Dorsabex.Tests;

public class SrpServiceTests
{
    private readonly SrpService _srpService = new();

    [Fact]
    public void HelpersGiveHashesHexAndRandomText()
    {
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", _srpService.ComputeHash("abc"));

        var bytes = new byte[] { 0x00, 0x7f, 0x80, 0xff };
        Assert.Equal("007f80ff", Encoding.ASCII.GetString(_srpService.ToHexStr(bytes)).TrimEnd('\0'));
        Assert.Equal(bytes, _srpService.FromHexStr(_srpService.ToHexStr(bytes)));

        Assert.Equal(12, _srpService.GeneratePassword(12).Length);
        Assert.Equal(32, _srpService.GenerateRandomData(16).Length);
    }
}

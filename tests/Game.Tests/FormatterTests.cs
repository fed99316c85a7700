/*
 * Pins the number formatter's display strings and its rounding with fixed examples.
 */
using Xunit;
using ZallaRo;

namespace FrogTanks.Tests;

public class FormatterTests
{
    [Fact]
    public void DisplayFormatUsesSuffixesFromTenThousandAndTrimsZeros()
    {
        // Below ten thousand there is no suffix and two decimals.
        Assert.Equal("9999.50", GlobalDoubleFormatter.DisplayFormat(9999.5));
        Assert.Equal("10K", GlobalDoubleFormatter.DisplayFormat(10000));
        Assert.Equal("1.5M", GlobalDoubleFormatter.DisplayFormat(1500000));
        Assert.Equal("1.235B", GlobalDoubleFormatter.DisplayFormat(1234567890));
    }

    [Fact]
    public void ValueFormatKeepsFiveSignificantDigits()
    {
        Assert.Equal(123460000, GlobalDoubleFormatter.ValueFormat(123456789));
        // True although 100000 is smaller: 100004 kept to five significant digits is 100000.
        Assert.True(GlobalDoubleFormatter.IsNumberGreaterOrEqual(100000, 100004));
    }
}

/*
 * Tests the copying between MBTAPI's managed classes and their fixed-layout structures: port name
 * parsing, fields copied in and out through pointers, and the cut of the path buffer.
 */
using System;
using MBTAPI;
using Xunit;

// The managed classes against their native structures, with no call into BGAPI.DLL.
public unsafe class StructTests
{
    [Fact]
    public void ComPortNameKeepsTheDigitsAfterCom()
    {
        MBTComPort comPort = new MBTComPort();
        comPort.Name = "COM12";
        Assert.Equal(12, comPort.Number);
        Assert.Equal("COM12", comPort.Name);
        // Characters after the digits are dropped, so COM3: gives 3.
        comPort.Name = "COM3:";
        Assert.Equal(3, comPort.Number);
        // LPT1 is ignored: Number keeps 3 and nothing throws.
        comPort.Name = "LPT1";
        Assert.Equal(3, comPort.Number);
        Assert.Throws<FormatException>(() => comPort.Name = "COM");
        // Number fits in a byte, so 300 overflows, while COM with no digits is a format error.
        Assert.Throws<OverflowException>(() => comPort.Name = "COM300");
    }

    [Fact]
    public void ParametersReadAndWriteTheirStructures()
    {
        _TBTParamIniTimeBeforeDeparture topDep;
        topDep.valueMin = 1234;
        MBTParamIniTimeBeforeDeparture timeBeforeDeparture = new MBTParamIniTimeBeforeDeparture(&topDep);
        Assert.Equal(1234, timeBeforeDeparture.valueMin);
        timeBeforeDeparture.valueMin = 42;
        timeBeforeDeparture.ToTBTParamIniTimeBeforeDeparture(&topDep);
        Assert.Equal(42, topDep.valueMin);

        _TBTPeriphParameter periphParameter;
        periphParameter.nbChannelToUsed = 7;
        Assert.Equal(7, new MBTPeriphParameter(&periphParameter).nbChannelToUsed);
    }

    [Fact]
    public void FileAcqPathRoundTripsAndIsCutToTheBuffer()
    {
        _TBTFileAcqParam param;
        // The 300 characters are cut to 259, which leaves room for the null terminator in the
        // 260-byte buffer.
        new MBTFileAcqStart(new string('a', 300)).ToTBTFileAcqParam(&param);
        Assert.Equal(new string('a', 259), new MBTFileAcqStart(&param).pathFileName);

        new MBTFileAcqStart("/data/acq-01.bin").ToTBTFileAcqParam(&param);
        Assert.Equal("/data/acq-01.bin", new MBTFileAcqStart(&param).pathFileName);
    }
}

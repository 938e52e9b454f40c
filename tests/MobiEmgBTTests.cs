/*
 * Checks MobiEmgBT's wrappers end to end. SetDemon starts or stops the daemon and asserts that the
 * import returned 0, and SetTwoChannels sends a fixed configuration. The tests then read that
 * configuration back through the DLL, or check the error and the cached mode.
 */
using MBTAPI;
using Xunit;

// The jobs that go through BGAPI.DLL, here the stand-in built from stubs/BGAPI.c. Its state is
// one per process, so these tests stay in one class and run one at a time.
public unsafe class MobiEmgBTTests
{
    static void SetDemon(bool started)
    {
        _TBTError error;
        Assert.Equal(0, started ? MobiEmgBT.FBT_DemonStart(&error) : MobiEmgBT.FBT_DemonStop(&error));
    }

    static MBTError SetTwoChannels()
    {
        MBTParamAcq paramAcq = new MBTParamAcq();
        paramAcq.freqAcq = 1000;
        paramAcq.waitForTopDepart = 300;
        paramAcq.channels[2] = new MBTParamAcqChannel(true, false, 3);
        paramAcq.channels[5] = new MBTParamAcqChannel(true, true, 7);
        // MBTComPort's arguments reach the DLL as comport 5, baudrate 9600, nbbit 7, parity 1 and
        // nbstopbit 2, as the next test asserts.
        return MobiEmgBT.SetParameters(new MBTComPort(5, 9600, 7, true, 2), paramAcq);
    }

    [Fact]
    public void IsDemonStartedFollowsStartAndStop()
    {
        SetDemon(true);
        Assert.True(MobiEmgBT.IsDemonStarted());
        SetDemon(false);
        Assert.False(MobiEmgBT.IsDemonStarted());
    }

    [Fact]
    public void SetParametersReachesTheDllWhole()
    {
        SetDemon(true);
        Assert.Equal(ErrorCode.MBTERROR_NOERROR, SetTwoChannels().errorCode);
        _TBTError error;
        _TBTParamCfg cfg;
        _TBTParamIni ini;
        Assert.Equal(0, MobiEmgBT.FBT_ParameterGet(&error, &cfg, &ini));
        Assert.Equal(new byte[] { 5, 7, 1, 2 }, new[] { cfg.comPort.comport, cfg.comPort.nbbit, cfg.comPort.parity, cfg.comPort.nbstopbit });
        Assert.Equal(9600u, cfg.comPort.baudrate);
        // mode and nbChannelMaxUsed are never set in SetTwoChannels, so 1 and 16 come from
        // MBTParamAcq or SetParameters. nbChannelMaxUsed stays 16 even though only two channels
        // are set.
        Assert.Equal(new byte[] { 1, 16 }, new[] { cfg.mode, cfg.nbChannelMaxUsed });
        Assert.Equal(1000, cfg.freqAcq);
        Assert.Equal(300u, cfg.waitForTopDepart);
        // Channels 2 and 5 as set; channel 0, left null, goes unused with gain 0.
        Assert.Equal(new byte[] { 1, 0, 1, 1, 0, 0 }, new[] { cfg.usedByBt[2], cfg.usedInFile[2], cfg.usedByBt[5], cfg.usedInFile[5], cfg.usedByBt[0], cfg.usedInFile[0] });
        Assert.Equal(new ushort[] { 3, 7, 0 }, new[] { cfg.gain[2], cfg.gain[5], cfg.gain[0] });

        SetDemon(false);
        // With the daemon stopped, SetParameters returns a nonzero code and passes the DLL's
        // message through as text.
        MBTError stopped = SetTwoChannels();
        Assert.NotEqual(ErrorCode.MBTERROR_NOERROR, stopped.errorCode);
        Assert.Equal("BG daemon not started", stopped.message);
    }

    [Fact]
    public void ModeIsCachedOnlyWhenTheDllTakesIt()
    {
        SetDemon(true);
        MobiEmgBT.Mode = PeriphMode.notAutonomous;
        Assert.Equal(PeriphMode.notAutonomous, MobiEmgBT.Mode);
        // undefined is refused even with the daemon running, and the setter keeps the earlier mode
        // rather than caching the refused one.
        MobiEmgBT.Mode = PeriphMode.undefined;
        Assert.Equal(PeriphMode.notAutonomous, MobiEmgBT.Mode);
        SetDemon(false);
        // Any mode is refused while the daemon is stopped.
        MobiEmgBT.Mode = PeriphMode.autonomous;
        Assert.Equal(PeriphMode.notAutonomous, MobiEmgBT.Mode);
    }

    [Fact]
    public void PeriphParameterCountsTheChannelsSet()
    {
        SetDemon(true);
        SetTwoChannels();
        _TBTError error;
        _TBTPeriphParameter periphParameter;
        Assert.Equal(0, MobiEmgBT.FBT_PeriphGetParameter(&error, &periphParameter));
        // The count of 2 matches channels 2 and 5, not nbChannelMaxUsed.
        Assert.Equal(2, new MBTPeriphParameter(&periphParameter).nbChannelToUsed);
    }

    [Fact]
    public void QuitBGIHMReturnsNoError()
    {
        // Runs without setting the daemon first, in whatever state earlier tests left it.
        Assert.Equal(ErrorCode.MBTERROR_NOERROR, MobiEmgBT.QuitBGIHM().errorCode);
    }
}

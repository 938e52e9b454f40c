/*
 * Runs as one unsafe top-level block, since each FBT_ import takes pointers to structures on the
 * stack and fills the shared error buffer. SetParameters comes before the reads, which report what
 * it stored, and FBT_AcquisitionStart comes before FBT_AcquisitionRead.
 */
using System;
using MBTAPI;

// Configures the peripheral, reads two blocks of an acquisition and quits, printing what each
// step returns. Against the stand-in in stubs/, the samples are synthetic.
unsafe
{
    _TBTError error;
    // The daemon is started only if it is not already running.
    if (!MobiEmgBT.IsDemonStarted())
        Console.WriteLine("FBT_DemonStart: " + MobiEmgBT.FBT_DemonStart(&error));

    MBTComPort comPort = new MBTComPort();
    comPort.Name = "COM4";
    comPort.BaudRate = 115200;
    comPort.NbBit = 8;
    comPort.NbStopBit = 1;
    MBTParamAcq paramAcq = new MBTParamAcq();
    // The arguments go to usedByBt, usedInFile and gain. Channel 0 is kept in the file with gain
    // 2, channel 1 is not kept in the file and has gain 5, and the other 14 channels stay null and
    // go unused.
    paramAcq.channels[0] = new MBTParamAcqChannel(true, true, 2);
    paramAcq.channels[1] = new MBTParamAcqChannel(true, false, 5);
    MBTError result = MobiEmgBT.SetParameters(comPort, paramAcq);
    Console.WriteLine("SetParameters: " + result.errorCode + " " + result.message);

    MobiEmgBT.Mode = PeriphMode.notAutonomous;
    Console.WriteLine("Mode: " + MobiEmgBT.Mode);

    _TBTParamCfg paramCfg;
    _TBTParamIni paramIni;
    Console.WriteLine("FBT_ParameterGet: " + MobiEmgBT.FBT_ParameterGet(&error, &paramCfg, &paramIni)
        + ", time before departure " + new MBTParamIniTimeBeforeDeparture(&paramIni.timeBeforeDeparture).valueMin);
    _TBTPeriphParameter periphParameter;
    Console.WriteLine("FBT_PeriphGetParameter: " + MobiEmgBT.FBT_PeriphGetParameter(&error, &periphParameter)
        + ", channels used " + new MBTPeriphParameter(&periphParameter).nbChannelToUsed);

    _TBTAcqParam acqParam;
    acqParam.mode = paramAcq.mode;
    _TBTAcqFile acqFile;
    Console.WriteLine("FBT_AcquisitionStart: " + MobiEmgBT.FBT_AcquisitionStart(&error, &acqParam, &acqFile));
    // The structure holds three arrays of 1600 entries, about 14 KB in all. It is allocated once
    // on the stack and refilled by each read.
    _TBTAcqData* data = stackalloc _TBTAcqData[1];
    for (int read = 0; read < 2; ++read)
    {
        Console.WriteLine("FBT_AcquisitionRead: " + MobiEmgBT.FBT_AcquisitionRead(&error, data));
        for (int c = 0; c < 16; ++c)
        {
            if (data->used[c] == 0)
                continue;
            Console.Write("  channel " + c + ":");
            // Only the first five points of each used channel are printed; for example, channel
            // 1's point 3 sits at index 103.
            for (int i = 0; i < 5; ++i)
                Console.Write(" " + data->horodate[c * 100 + i] + "ms=" + data->value[c * 100 + i]);
            Console.WriteLine();
        }
    }
    Console.WriteLine("FBT_AcquisitionStop: " + MobiEmgBT.FBT_AcquisitionStop(&error));

    result = MobiEmgBT.QuitBGIHM();
    Console.WriteLine("QuitBGIHM: " + result.errorCode);
}

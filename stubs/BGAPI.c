/*
 * Stand-in for BGAPI.DLL, the native API of the Bluetooth EMG acquisition peripheral and of its
 * BG daemon. No hardware is behind it: the daemon, the configuration and the acquisition are
 * state kept in memory, and the samples are synthetic. BGAPI.targets builds it with gcc into
 * BGAPI.DLL beside the program. The structures are laid out as in src/BGAPI.cs.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

/* The minimum time before departure that FBT_ParameterGet reports. */
#define MIN_TIME_BEFORE_DEPARTURE 500

#define NB_CHANNELS 16
#define NB_POINTS 100

enum { ERR_DEMON_STOPPED = 1, ERR_BAD_MODE, ERR_ACQ_RUNNING, ERR_ACQ_NOT_RUNNING };
enum { ACQ_NONE, ACQ_BLUETOOTH, ACQ_FILE_LOCAL, ACQ_FILE_BLUETOOTH };
enum { MODE_AUTONOMOUS = 1, MODE_NOT_AUTONOMOUS = 2 };

typedef struct { uint16_t errorCode; char message[256]; } TBTError;
typedef struct { uint8_t comport, nbbit, parity, nbstopbit; uint32_t baudrate; } TBTParamComPort;
typedef struct {
	TBTParamComPort comPort;
	uint8_t mode, nbChannelMaxUsed;
	uint16_t freqAcq;
	uint32_t waitForTopDepart;
	uint8_t usedByBt[NB_CHANNELS], usedInFile[NB_CHANNELS];
	uint16_t gain[NB_CHANNELS];
} TBTParamCfg;
typedef struct { uint16_t valueMin; } TBTParamIni; /* its one _TBTParamIniTimeBeforeDeparture */
typedef struct { uint8_t nbChannelToUsed; } TBTPeriphParameter;
typedef struct { uint8_t mode; } TBTPeriphModeNA;
typedef struct { uint32_t ldata; uint8_t cdata; } TBTPeriphTopDepartParam;
typedef struct { char pathFileName[260]; } TBTFileAcqParam;
typedef struct { uint8_t mode; } TBTAcqParam;
typedef struct {
	uint8_t used[NB_CHANNELS];
	uint16_t nbPoints[NB_CHANNELS];
	uint8_t overflow[NB_CHANNELS], misingPoints[NB_CHANNELS], doublon[NB_CHANNELS];
	uint32_t horodate[NB_CHANNELS * NB_POINTS];
	uint8_t noData[NB_CHANNELS * NB_POINTS];
	int32_t value[NB_CHANNELS * NB_POINTS];
} TBTAcqData;

static int demonStarted;
static int acqKind = ACQ_NONE;
static uint32_t nextSample;
static TBTParamCfg config;

static uint16_t report(TBTError *pError, uint16_t code, const char *message)
{
	pError->errorCode = code;
	snprintf(pError->message, sizeof pError->message, "%s", message);
	return code;
}

#define REQUIRE_DEMON(pError) \
	if (!demonStarted) return report(pError, ERR_DEMON_STOPPED, "BG daemon not started")

uint16_t FBT_DemonStart(TBTError *pError)
{
	demonStarted = 1;
	return report(pError, 0, "");
}

uint16_t FBT_DemonStop(TBTError *pError)
{
	demonStarted = 0;
	acqKind = ACQ_NONE;
	return report(pError, 0, "");
}

uint32_t FBT_DemonIsStarted(void)
{
	return demonStarted;
}

uint16_t FBT_QuitBGIHM(void)
{
	return 0;
}

uint16_t FBT_ParameterSet(TBTError *pError, const TBTParamCfg *pParamCfg)
{
	REQUIRE_DEMON(pError);
	config = *pParamCfg;
	return report(pError, 0, "");
}

uint16_t FBT_ParameterGet(TBTError *pError, TBTParamCfg *pParamCfg, TBTParamIni *pParamIni)
{
	REQUIRE_DEMON(pError);
	*pParamCfg = config;
	pParamIni->valueMin = MIN_TIME_BEFORE_DEPARTURE;
	return report(pError, 0, "");
}

uint16_t FBT_PeriphGetParameter(TBTError *pError, TBTPeriphParameter *periphParam)
{
	REQUIRE_DEMON(pError);
	periphParam->nbChannelToUsed = 0;
	for (int c = 0; c < NB_CHANNELS; ++c)
		periphParam->nbChannelToUsed += config.usedByBt[c] != 0;
	return report(pError, 0, "");
}

uint16_t FBT_PeriphConfigModeNA(TBTError *pError, const TBTPeriphModeNA *pModeNA)
{
	REQUIRE_DEMON(pError);
	if (pModeNA->mode != MODE_AUTONOMOUS && pModeNA->mode != MODE_NOT_AUTONOMOUS)
		return report(pError, ERR_BAD_MODE, "unknown peripheral mode");
	return report(pError, 0, "");
}

uint16_t FBT_PeriphSynchronisation(TBTError *pError)
{
	REQUIRE_DEMON(pError);
	return report(pError, 0, "");
}

uint16_t FBT_PeriphGetInfo(TBTError *pError, void *periphInfo)
{
	REQUIRE_DEMON(pError);
	return report(pError, 0, "");
}

uint16_t FBT_PeriphSendTopDepart(TBTError *pError, const TBTPeriphTopDepartParam *pParamTopDepart,
		const TBTParamComPort *pParamComPort)
{
	REQUIRE_DEMON(pError);
	return report(pError, 0, "");
}

static uint16_t acqStart(TBTError *pError, int kind)
{
	REQUIRE_DEMON(pError);
	if (acqKind != ACQ_NONE)
		return report(pError, ERR_ACQ_RUNNING, "an acquisition is already running");
	acqKind = kind;
	nextSample = 0;
	return report(pError, 0, "");
}

/* Fills the next NB_POINTS samples of each channel used by Bluetooth: a triangle wave of period
 * 200 samples, scaled by the channel's gain. */
static uint16_t acqRead(TBTError *pError, int kind, TBTAcqData *pData)
{
	REQUIRE_DEMON(pError);
	if (acqKind != kind)
		return report(pError, ERR_ACQ_NOT_RUNNING, "this acquisition is not running");
	memset(pData, 0, sizeof *pData);
	for (int c = 0; c < NB_CHANNELS; ++c) {
		if (!config.usedByBt[c])
			continue;
		pData->used[c] = 1;
		pData->nbPoints[c] = NB_POINTS;
		for (int i = 0; i < NB_POINTS; ++i) {
			uint32_t n = nextSample + i, phase = n % 200;
			pData->horodate[c * NB_POINTS + i] = config.freqAcq ? (uint32_t)((uint64_t)n * 1000 / config.freqAcq) : 0;
			pData->value[c * NB_POINTS + i] = (int32_t)config.gain[c] * (int32_t)(phase < 100 ? phase : 200 - phase);
		}
	}
	nextSample += NB_POINTS;
	return report(pError, 0, "");
}

static uint16_t acqStop(TBTError *pError, int kind)
{
	REQUIRE_DEMON(pError);
	if (acqKind != kind)
		return report(pError, ERR_ACQ_NOT_RUNNING, "this acquisition is not running");
	acqKind = ACQ_NONE;
	return report(pError, 0, "");
}

uint16_t FBT_AcquisitionStart(TBTError *pError, const TBTAcqParam *acqParam, void *acqFile)
{
	return acqStart(pError, ACQ_BLUETOOTH);
}

uint16_t FBT_AcquisitionRead(TBTError *pError, TBTAcqData *pData)
{
	return acqRead(pError, ACQ_BLUETOOTH, pData);
}

uint16_t FBT_AcquisitionStop(TBTError *pError)
{
	return acqStop(pError, ACQ_BLUETOOTH);
}

uint16_t FBT_FileLocalAcqStart(TBTError *pError, const TBTFileAcqParam *pParam)
{
	return acqStart(pError, ACQ_FILE_LOCAL);
}

uint16_t FBT_FileLocalAcqRead(TBTError *pError, TBTAcqData *pData)
{
	return acqRead(pError, ACQ_FILE_LOCAL, pData);
}

uint16_t FBT_FileLocalAcqStop(TBTError *pError)
{
	return acqStop(pError, ACQ_FILE_LOCAL);
}

uint16_t FBT_FileBluetoothAcqStart(TBTError *pError, const TBTFileAcqParam *pParam)
{
	return acqStart(pError, ACQ_FILE_BLUETOOTH);
}

uint16_t FBT_FileBluetoothAcqRead(TBTError *pError, TBTAcqData *pData)
{
	return acqRead(pError, ACQ_FILE_BLUETOOTH, pData);
}

uint16_t FBT_FileBluetoothAcqStop(TBTError *pError)
{
	return acqStop(pError, ACQ_FILE_BLUETOOTH);
}

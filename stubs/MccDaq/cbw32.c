/* Stand-in for the native cbw32 library's cbWinBufToEngUnits, for the simulated board 0 of
   stubs/MccDaq (see SimulatedBoard.cs). It turns a buffer of 16-bit counts into volts on the
   range each gain code names, cycling through GainArray. The buffer is passed as its first
   element. Returns 0, or the ErrorInfo.ErrorCode value of the fault. */

enum { NoErrors = 0, BadBoard = 1, BadRange = 3 };

int cbWinBufToEngUnits(int BoardNum, short *GainArray, int GainCount, unsigned short *MemHandle,
                       float *EngUnits, int FirstPoint, int Count)
{
    int i;
    if (BoardNum != 0)
        return BadBoard;
    if (GainCount < 1)
        return BadRange;
    for (i = 0; i < Count; i++) {
        double low, span;
        /* The codes of MccDaq.Range: Bip5Volts, Bip10Volts, Uni5Volts, Uni10Volts. */
        switch (GainArray[i % GainCount]) {
        case 0: low = -5; span = 10; break;
        case 1: low = -10; span = 20; break;
        case 2: low = 0; span = 5; break;
        case 3: low = 0; span = 10; break;
        default: return BadRange;
        }
        EngUnits[FirstPoint + i] = (float)(low + MemHandle[FirstPoint + i] * span / 65536.0);
    }
    return NoErrors;
}

// Stand-in for the MccDaq device library's static services: error handling, board names and the
// memory buffers that scans fill.
using Code = MccDaq.ErrorInfo.ErrorCode;

namespace MccDaq
{
    public static class MccService
    {
        private static int nextHandle = 1;

        /// <summary>The stand-in always returns its errors, and neither prints nor stops.</summary>
        public static ErrorInfo ErrHandling(ErrorReporting reporting, ErrorHandling handling)
        {
            return new ErrorInfo(Code.NoErrors);
        }

        public static ErrorInfo GetBoardName(int boardNum, ref string boardName)
        {
            if (SimulatedBoard.Find(boardNum) == null)
                return new ErrorInfo(Code.BadBoard);
            boardName = SimulatedBoard.Name;
            return new ErrorInfo(Code.NoErrors);
        }

        /// <summary>A buffer of numPoints samples; 0 where none can be had.</summary>
        public static int WinBufAlloc(int numPoints)
        {
            if (numPoints <= 0)
                return 0;
            lock (SimulatedBoard.Buffers)
            {
                SimulatedBoard.Buffers.Add(nextHandle, new ushort[numPoints]);
                return nextHandle++;
            }
        }

        public static ErrorInfo WinBufFree(int memHandle)
        {
            lock (SimulatedBoard.Buffers)
                return new ErrorInfo(SimulatedBoard.Buffers.Remove(memHandle) ? Code.NoErrors : Code.BadMemHandle);
        }

        /// <summary>
        /// Copies count samples from firstPoint on; dataArray is the first element of the
        /// caller's array, which receives them all.
        /// </summary>
        public static unsafe ErrorInfo WinBufToArray(int memHandle, out ushort dataArray, int firstPoint, int count)
        {
            ushort[] buffer;
            dataArray = 0;
            lock (SimulatedBoard.Buffers)
            {
                if (!SimulatedBoard.Buffers.TryGetValue(memHandle, out buffer) || firstPoint < 0 || count < 0 || firstPoint + count > buffer.Length)
                    return new ErrorInfo(Code.BadMemHandle);
                fixed (ushort* first = &dataArray)
                    for (int i = 0; i < count; i++)
                        first[i] = buffer[firstPoint + i];
            }
            return new ErrorInfo(Code.NoErrors);
        }
    }
}

// Stand-in for the MccDaq device library's error result.
namespace MccDaq
{
    public class ErrorInfo
    {
        /// <summary>ConvertDma and BadOption are named by the blocks; the simulated board never returns them.</summary>
        public enum ErrorCode
        {
            NoErrors = 0, BadBoard, BadAdChan, BadRange, BadCount, BadRate, BadMemHandle,
            BadPortNum, BadBitNumber, BadDigitalValue, TrigNeverMet, ConvertDma, BadOption
        }

        private static readonly string[] messages =
        {
            "No error has occurred.", "Invalid board number.", "Invalid A/D channel.",
            "Invalid A/D range.", "Invalid sample count.", "Invalid sample rate.",
            "Invalid memory handle, or the buffer is too small.", "Invalid digital port or device.",
            "Invalid bit number.", "The value is too large for the port.",
            "The input never meets the trigger condition.",
            "The data can't be converted during this transfer.", "Invalid option for this board."
        };

        public ErrorInfo(int errorCode)
        {
            Value = (ErrorCode)errorCode;
        }

        internal ErrorInfo(ErrorCode errorCode)
        {
            Value = errorCode;
        }

        public ErrorCode Value { get; private set; }

        public string Message
        {
            get { return messages[(int)Value]; }
        }
    }
}

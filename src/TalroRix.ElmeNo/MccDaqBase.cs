using System;
using System.ComponentModel;
using TalroRix;
using MccDaq;

namespace TalroRix.ElmeNo{
    public enum IOMode {
        Default = 0,
        SingleIO = 32,
	    DmaIO = 64,
	    BlockIO = 96,
        BurstIO = 65536,
    }

    public enum DataFormat{
        Counts = 0,
	    EngineeringUnits = 1,
    }

    public enum ScanMode{
	    Foreground = 0,
	    Background = 1,
	    BackgroundContinuous = 3,
    }
	
    public abstract class MccDaqBase:Component{
        private string m_boardName;
        protected int m_boardNumber;
        protected MccBoard m_board;
        protected ErrorInfo m_errorInfo;
        public MccDaqBase(): base(){
            AddPin("Board", PinType.BusConnection, PinGroup.None);
            m_boardNumber = 0;
            m_board = new MccBoard(m_boardNumber);
            m_boardName = new String(' ', 25);
            // Errors are returned rather than printed or stopping, so callers such as BoardName
            // check the code themselves.
            MccService.ErrHandling(ErrorReporting.DontPrint, ErrorHandling.DontStop);
        }
        //-------------------------------Properties----------------------------------
        [CategoryAttribute("Board Info"),
        Description("The board number as assigned by InstaCal(R)"),
        RefreshProperties(RefreshProperties.All)]
        public int Board{
            get{
                return m_boardNumber;
            }
            set{
                m_boardNumber = value;
                // Rebuilt so later calls address the newly chosen board.
                m_board = new MccBoard(m_boardNumber);
                PropertySet("Board");
            }
        }

        [Description("The name of the board as it appears in InstaCal(R)"), 
        CategoryAttribute("Board Info")]
        public string BoardName{
            get{
                if(m_board != null){
                    ErrorInfo errInfo = MccService.GetBoardName(m_boardNumber, ref m_boardName);
                    if(errInfo.Value == ErrorInfo.ErrorCode.NoErrors)
                        return m_boardName;
                    else
                        return string.Empty;
                }
                else{
                    return string.Empty;
                }
            }
        }

        protected override void RunBlock(){   
            m_status = "No Errors";
            RunDaqBlock();
            // Any change to the "No Errors" text must match the value set above, or every run
            // reports an error.
            if(m_status != "No Errors")
                ReportError(new TalroRixException(m_status, ControlName));
        }
        protected virtual void RunDaqBlock(){ }

        protected float GetTrigCounts(Range range, float EngUnits){
            float levelCounts;
            ushort counts2 =0;
            float EngUnitsPerBit1 = 0;
            float EngUnitsPerBit2;


            // A count of zero converts to the bottom of the range, so a negative result marks a
            // bipolar range.
            m_board.ToEngUnits(range,counts2,out EngUnitsPerBit1);
            if(EngUnitsPerBit1 < 0){
                // This is for the bi-polar analog inputs
                counts2 = 4095;
                m_board.ToEngUnits(range,counts2, out EngUnitsPerBit1);
                // Still negative at 4095 means 12 bits do not reach full scale, so the board is
                // treated as 16-bit.
                if (EngUnitsPerBit1 < 0){
                    counts2 = 65535;
                    m_board.ToEngUnits(range,counts2, out EngUnitsPerBit1);
                }
                // Maps -FS..+FS linearly onto 0..counts2. For example, on a ±10 V 12-bit range, 5
                // V gives 2047.5 * 1.5 = 3071.25 counts.
                levelCounts = (counts2/2f) * (1f + (EngUnits/EngUnitsPerBit1));
            }
            else{
                // This is for the uni-polar analog inputs
                counts2 = 4095;
                m_board.ToEngUnits(range,counts2, out EngUnitsPerBit1);
                m_board.ToEngUnits(range,Convert.ToUInt16(counts2+4096),out EngUnitsPerBit2);
                // If count 8191 reads at least twice count 4095, the scale continues past 12 bits,
                // so full scale is taken at 65535.
                if(EngUnitsPerBit2 >= 2 * EngUnitsPerBit1){
		            counts2 = 65535;
		            m_board.ToEngUnits(range,counts2, out EngUnitsPerBit1);
                }
                // For example, on a 0–10 V 12-bit range, 2.5 V gives 4095 * 2.5 / 10 = 1023.75
                // counts.
                levelCounts = (counts2 * EngUnits)/EngUnitsPerBit1;
            }

            // Levels below zero or above full-scale counts set m_status and throw instead of
            // returning.
            if(levelCounts > counts2 || levelCounts < 0) {
                m_status = "TriggerValue is outside the acceptable range";
                throw new TalroRixException(m_status, ControlName);
            }
            else 
                return levelCounts;
        }
    }
}

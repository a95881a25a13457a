using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using TalroRix;

namespace TalroRix.ElmeNo
{
	/// <summary>
	/// A software analog trigger. Analog input is continuously analyzed until a trigger occurs. 
	/// The trigger type may be Above or Below. Threshold value may be specified in A/D code or engineering units.
	/// </summary>
	[ToolboxBitmap(typeof(AITrigger))]
    [TypeConverter(typeof(AITConverter))]
	public class AITrigger : MccDaqBase
	{
		private int m_Channel = 0;
		private MccDaq.Range m_Range = 0;
		private MccDaq.SoftwareTriggerType m_TriggerType = 0;
		/// <summary>
		/// The default of 2.5 pairs with the default EngineeringUnits format. Switching to Counts rounds it up
		/// to 3.
		/// </summary>
		private decimal m_TriggerValue = new decimal(2.5);
        private DataFormat m_DataFormat = DataFormat.EngineeringUnits;
		private object m_Value = 0;

		/// <summary>
		/// Pin names are the same as the names of the properties they feed.
		/// </summary>
		public AITrigger()
		{
			m_strHelpUrl = "Controls\\Data_Acquisition\\AI_Trigger_component.htm";
			this.AddPin("Channel", PinType.In);
			this.AddPin("TriggerType", PinType.In);
            this.AddPin("TriggerValue", PinType.In);
            this.AddPin("Range", PinType.In);
			this.AddPin("Value", PinType.Out, 1);
		}

		/// <summary>
		/// A/D Channel Number
		/// </summary>
		/// <remarks>This parameter is used by the assigned board</remarks>
		[
		Category("Board Info"),
		Description("A/D Channel Number")
		]
		public int Channel
		{
			get
			{
				return m_Channel;
			}
			set
			{
				m_Channel = value;
				this.PropertySet("Channel");
			}
		}

		/// <summary>
		/// A/D Range Code
		/// </summary>
		/// <remarks>This parameter is used by the assigned board</remarks>
		[
		Category("Board Info"), 
		Description("A/D Range Code")
		]
		public MccDaq.Range Range
		{
			get
			{
				return m_Range;
			}
			set
			{
				m_Range = value;
				this.PropertySet("Range");
			}
		}

		/// <summary>
		/// Specifies the Trigger type (Above or Below)
		/// </summary>
		[
		Category("Trigger Settings"), 
		Description("Specifies the Trigger type (Above or Below)")
		]
		public MccDaq.SoftwareTriggerType TriggerType
		{
			get
			{
				return m_TriggerType;
			}
			set
			{
				m_TriggerType = value;
				this.PropertySet("TriggerType");
			}
		}

        /// <summary>
        /// The Trigger Threshold Value
        /// </summary>
        [
        Category("Trigger Settings"),
        Description("The Trigger Threshold Value")
        ]
        public decimal TriggerValue
        {
            get
            {
                return m_TriggerValue;
            }
            set
            {
                m_TriggerValue = value;

                // In Counts the threshold is rounded up to a whole count: 2.1 becomes 3 and -2.5
                // becomes -2.
                if (m_DataFormat == DataFormat.Counts)
                {
                    double y = System.Convert.ToDouble(m_TriggerValue);
                    int intCnt = (int)Math.Ceiling(y);
                    m_TriggerValue = intCnt;
                }
                this.PropertySet("TriggerValue");
            }
        }

        /// <summary>
        /// Data Format for the Trigger Value
        /// </summary>
        [
        Category("Board Info"),
        Description("Data Format for Value"),
        RefreshProperties(RefreshProperties.All)
        ]
        public DataFormat DataFormat
        {
            get
            {
                return m_DataFormat;
            }
            set
            {
                m_DataFormat = value;
                // Reassigning through the setter applies the Counts rounding when the format
                // changes. Going back to EngineeringUnits keeps the rounded value, so 2.5 stays 3.
                TriggerValue = m_TriggerValue;
            }
        }

		[TypeConverterAttribute(typeof(SimpleObjectConverter)), BrowsableAttribute(false)]
		public object Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		/// <summary>
		/// Converts the threshold to A/D counts, waits on the board for the trigger, then stores
		/// the reading in the chosen format. Failures are recorded in m_status rather than thrown.
		/// </summary>
		protected override void RunDaqBlock()
		{

            ushort DataValue;
            float EngUnits;
            ushort trigCount;
			MccDaq.MccBoard DaqBoard = new MccDaq.MccBoard(m_boardNumber);

            try
            {
                // if user chose counts, just use the value, otherwise calculate counts from eng unit value

                try
                {
                    if (m_DataFormat == DataFormat.EngineeringUnits)
                    {
                        trigCount = (ushort)GetTrigCounts(m_Range, (float)m_TriggerValue);
                    }
                    else
                    {
                        // A Counts threshold below 0 or above 65535 makes this decimal-to-ushort
                        // cast throw, which ends up in the catch below.
                        trigCount = (ushort)m_TriggerValue;
                    }
                }
                catch
                {
                    m_status = "TriggerValue is outside the acceptable range";
                    // The board is not called, and Value keeps its previous reading.
                    return;
                }

                // DataValue receives the raw reading that met the trigger condition.
                m_errorInfo = DaqBoard.ATrig(m_Channel, m_TriggerType, trigCount, m_Range, out DataValue);

                if (m_errorInfo.Value == MccDaq.ErrorInfo.ErrorCode.NoErrors)
                {
                    if (m_DataFormat == DataFormat.EngineeringUnits)
                    {
                        m_errorInfo = DaqBoard.ToEngUnits(m_Range, DataValue, out EngUnits);
                        m_Value = EngUnits;
                    }
                    else
                    {
                        m_Value = DataValue;
                    }
                }

                // Checks whichever call ran last, so a failed ToEngUnits is reported too.
                if (m_errorInfo.Value != MccDaq.ErrorInfo.ErrorCode.NoErrors)
                {
                    m_status = m_errorInfo.Message;
                }
            }
            catch (Exception ex)
            {
                m_status = ex.Message;
            }

		}
		protected override void GenerateDataEvents() 
		{
			// Data is announced only when the status text is exactly "No Errors". Any message
			// stored by RunDaqBlock holds the event back.
			if (m_status == "No Errors")
			{
				RaiseDataReady();
			}
		}
		public event System.EventHandler DataReady;

		public void RaiseDataReady()
		{
			RaiseEvent(DataReady, 1);
		}
	}
}

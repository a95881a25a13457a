using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing;

using MccDaq;
using TalroRix;

namespace TalroRix.ElmeNo
{
	/// <summary>
	/// The AIRead component reads a single analog input sample from the specified
	/// board and channel
	/// </summary>
	[ToolboxBitmap(typeof(AIRead))]
	[TypeConverter(typeof(AIReadConverter))]

	public class AIRead : MccDaqBase
	{
		private int				m_Channel = 0;
		private MccDaq.Range	m_Range = MccDaq.Range.Bip5Volts;
		DataFormat				m_DataFormat = DataFormat.EngineeringUnits;
		object					m_Value  = 0;

		public event System.EventHandler DataReady;

		#region Constructor
		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Initializes a new instance of the AIRead class.
		/// </summary>

		public AIRead()
		{
			// Pins are registered in this order; the numbers passed to the output pins must match
			// the numbers given to RaiseEvent so that DataReady fires the Value pin.
			m_strHelpUrl = "Controls\\Data_Acquisition\\AI_Read_component.htm";
			base.AddPin("Channel", PinType.In, PinGroup.None);
			base.AddPin("Range", PinType.In, PinGroup.None);
			base.AddPin("Value", PinType.Out, 1);
		}
		#endregion

		#region Properties

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Selects the A/D Channel to be read (see AInConfig.DiffChans)
		/// </summary>
		
		[Category("Inputs"), Description("A/D Channel Number")]		
		public int Channel
		{
			get{ return m_Channel; }
			set{ m_Channel = value; PropertySet("Channel"); }
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Selects the A/D Channel Range (see AInConfig.Ranges)
		/// </summary>
		[Category("Inputs"), Description("A/D Range Code")]		
		public MccDaq.Range Range
		{
			get{ return m_Range; }
			set{ m_Range = value; PropertySet("Range"); }
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Raw readings are formatted according to the Data Format
		/// </summary>
		[Category("Inputs"), Description("Data Format for Value")]		
		public DataFormat DataFormat
		{
			get{ return m_DataFormat; }
			set{ m_DataFormat = value; }
		}


		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Represents unpacked data value read from the specified channel
		/// </summary>
		[TypeConverter(typeof(TalroRix.SimpleObjectConverter))]
		[Browsable(false)]
		public object Value
		{
			get{ return m_Value; }
			set{ m_Value = value; }
		}
		#endregion

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Runs the AI read operations on the specifed Channel, and populates the
		/// m_Value field.
		/// </summary>

		protected override void RunDaqBlock()
		{
			ushort value = 0;
			float fvalue = 0.0f;

			try
			{
				// AIn always returns a raw count, whatever DataFormat is set. The conversion to
				// volts is a separate call so that the Counts format can skip it.
				m_errorInfo = m_board.AIn( m_Channel, m_Range, out value );
				if ( m_errorInfo.Value == ErrorInfo.ErrorCode.NoErrors )
				{
					if ( m_DataFormat == DataFormat.EngineeringUnits )
					{
						// The conversion uses the same range as the read. A count scaled with a
						// different range would give a wrong voltage.
						m_errorInfo	= m_board.ToEngUnits( m_Range, value, out fvalue );
						m_Value = fvalue;
					}
					else
						m_Value = value;
				}
				// This is checked again after the if-block because ToEngUnits can replace the AIn
				// result. A failed conversion must also reach m_status.
				if ( m_errorInfo.Value != ErrorInfo.ErrorCode.NoErrors )
					m_status = m_errorInfo.Message;
			}
			catch (Exception ex)
			{
				// Exceptions are caught so that a failed read only sets the status text and does
				// not break the run.
				m_status = ex.Message;
			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Raises the DataReady event if the m_status property shows that no operation
		/// errors have occurred
		/// </summary>

		override protected void GenerateDataEvents()
		{
			// The exact text "No Errors" is the success marker. Any other status, including an
			// error message written by RunDaqBlock, stops DataReady from being raised.
			if (m_status == "No Errors")
				RaiseDataReady();
		}

		// ==========================================================================
		// ==========================================================================
		public void RaiseDataReady()
		{
			// The 1 is the output group of the Value pin given in the constructor.
			RaiseEvent(DataReady, 1);
		}
	}

	#region AIReadConverter
	/// <summary>
	/// Sorts the properties of the AIRead component in a fixed order
	/// </summary>
	public class AIReadConverter : TypeConverter
	{
		#region Constructor
		// =====================================================================
		// =====================================================================
		public AIReadConverter(): base()
		{}
		#endregion

		#region TypeConverter overrides
		// =====================================================================
		// =====================================================================
		/// <summary>
		/// Check if the property will support properties
		/// </summary>
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		// =====================================================================
		// =====================================================================
		/// <summary>
		/// Get the collection of properties of this type in a specific order
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(
											ITypeDescriptorContext context,
											object value,
											Attribute[] attributes)
		{
			// The descriptors are copied into a new collection because Sort returns a sorted copy.
			// Names missing from the order list follow after the listed ones.
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(
																	value, attributes);
			int len = pdc.Count;
			PropertyDescriptor[] props = new PropertyDescriptor[len];
			// Only these names get a fixed position, so a new property needs an entry here to be
			// placed among them.
			string[] order ={
							"Board",
							"BoardName",
							"Channel",
							"Range",
							"DataFormat",
							"AllowThrowExceptions",
							"Modifiers"
							};

			for( int i=0; i<len; i++ )
				props[i] = pdc[i];

			PropertyDescriptorCollection ordProps = new PropertyDescriptorCollection( props );

			return ordProps.Sort( order );
		}
		#endregion
	}
	#endregion AIReadConverter
}

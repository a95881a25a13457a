/*
 * Converts hexadecimal text to integers for a TalroRix block. Setting HexValue parses a scalar, or
 * each element of a one- or two-dimensional array, through ParseValue into longs held in
 * m_internalValue or m_internalArray. Any parse failure is recorded in the shared exception
 * notification. RunBlock later publishes the parsed scalar or array as DecimalValue, or reports
 * the recorded error, and GenerateDataEvents raises DataReady only when RunBlock left the status
 * at its success text. ValueSize and ValueRange pick the width and signedness used while parsing,
 * so they take effect on the next HexValue assignment.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using TalroRix;
using System.Globalization;

namespace TalroRix.NumericConverter
{
	/// <summary>
	/// This is the component part of an example control in the TalroRix
	/// framework. Each method present in this object becomes a method
	/// in the final TalroRix control, each public property in this object
	/// becomes a property that the end user can set or connect to. Careful
	/// attention should be paid to the use of attributes in this class:
	/// they are quite important and documented in the user help files.
	/// </summary>
	[LicenseProvider(typeof(TalroRixLicenseProvider)),
	ToolboxBitmap(typeof(FromHex))]
	public class FromHex : Component
	{
		/// <summary>
		/// Parsed result of the last scalar HexValue; RunBlock publishes it when the stored input
		/// is not an array.
		/// </summary>
		long m_internalValue;
		/// <summary>
		/// Longs with the same shape as the last array input; RunBlock hands out this instance
		/// itself as DecimalValue.
		/// </summary>
		Array m_internalArray;
		
		object m_decimalValue = 0;
		/// <summary>
		/// Last accepted input. A scalar that fails to parse leaves the previous value here, while
		/// an array is stored even when one of its elements failed.
		/// </summary>
		object m_hexValue = "0";

		ValueSize m_valueSize;
		ValueRange m_valueRange;

		#region Constructor

		public FromHex()
		{
			CheckLicense();
			m_strHelpUrl  = "Controls\\Math\\FromHex_component.htm";
			AddPin("HexValue", PinType.Object, PinGroup.None);
			AddPin("DecimalValue", PinType.PropertyControlled);
			// These defaults parse as signed 16-bit, so "FFFF" reads as -1 until they are changed.
			m_valueSize = ValueSize.Word;
			m_valueRange = ValueRange.Signed;
		}

		#endregion Constructor

		#region Design Time Properties

		[Description("The control's input value")]
		[TypeConverter(typeof(SimpleObjectConverter))]
		public object HexValue
		{
			get
			{
				return m_hexValue;
			}

			set
			{
				// Drops any error recorded for the previous input before this one is checked.
				m_exceptionNotification.Clear();
                if (value != null)
				{
					Type valueType = value.GetType();
					if (valueType.IsArray)
					{
						Array valueArray = value as Array;
						int rank = valueArray.Rank;
						if (rank == 1)  // We have a one dimensional array
						{
							// The long array starts zero-filled, so elements after a failing one
							// stay 0 when the loop breaks.
							m_internalArray = Array.CreateInstance(typeof(long), valueArray.GetLength(0));
							for (int i=0; i<valueArray.GetLength(0); i++)
							{
								try
								{
									// Each element is turned into text first, so strings and other
									// objects both go through the hex parse; a null element throws
									// here and is caught like a bad digit.
									m_internalArray.SetValue(ParseValue(valueArray.GetValue(i).ToString()), i);
								}
								catch (Exception)
								{
									m_exceptionNotification.Exception = 
										new TalroRixException("Invalid value in input array.", ControlName, "HexValue");
									break;
								}
							}
							m_hexValue = value;
						}
						else if (rank == 2)  // We have a two dimensional array
						{
							m_internalArray = Array.CreateInstance(typeof(long), valueArray.GetLength(0), valueArray.GetLength(1));
							int numRows = valueArray.GetLength(0);
							int numCols = valueArray.GetLength(1);
							// endLoop carries the inner break out to the row loop, so parsing
							// halts at the first bad cell.
							bool endLoop = false;
							for (int i = 0; i < numRows; i++)
							{
								for (int j = 0; j < numCols; j++)
								{
									try
									{
										m_internalArray.SetValue(ParseValue(valueArray.GetValue(i, j).ToString()), i, j);
									}
									catch (Exception)
									{
										m_exceptionNotification.Exception = 
											new TalroRixException("Invalid value in input array.", ControlName, "HexValue");
										endLoop = true;
										break;
									}
								}
								if (endLoop) break;
							}
							m_hexValue = value;
						}
						else
						{
							m_exceptionNotification.Exception = 
								new TalroRixException("Invalid array dimension.", ControlName, "HexValue");
						}
					}
					else //We have a scalar value
					{
						try
						{
							m_internalValue = ParseValue(value.ToString());
							m_hexValue = value;
						}
						catch (Exception)
						{
							m_exceptionNotification.Exception = 
								new TalroRixException("Invalid value.", ControlName, "HexValue");
						}
					}
				}
				PropertySet("HexValue");
			}
		}

		[Description("The control's output value"),
		Browsable(false)]
		public object DecimalValue
		{
			get
			{
				return m_decimalValue;
			}
			
			set
			{
				m_decimalValue = value;
			}
		}

        [Description("Size of the input value")]
		public ValueSize ValueSize
		{
			get
			{
				return m_valueSize;
			}
			
			set
			{
				m_valueSize = value;
			}
		}

		[Description("Range of the output value")]
		public ValueRange ValueRange
		{
			get
			{
				return m_valueRange;
			}
			
			set
			{
				m_valueRange = value;
			}
		}

		#endregion Design Time Properties

		#region Run Time Methods

		protected override void RunBlock()
		{
			m_status = "No Errors";

			// The stored input's kind, array or scalar, decides which parsed field becomes the
			// output.
			if (!m_exceptionNotification.Flag)
			{
                //Check if the input is a scalar or an array
                if ((HexValue.GetType()).IsArray)
                {
                    m_decimalValue = m_internalArray;
                }
                else
                {
                    m_decimalValue = m_internalValue;
                }
			}
			else
			{
				ReportError(m_exceptionNotification.Exception);
				m_status = m_exceptionNotification.Exception.Message;
			}
		}

		protected override void GenerateDataEvents()
		{
			// This compares against the exact text RunBlock assigns, so the two literals must stay
			// identical.
			if (m_status == "No Errors")
			{
				RaiseDataReady();
			}
		}

		#endregion Run Time Methods
		
		#region Helper Methods

        /// <summary>
        /// HexNumber accepts hex digits with surrounding white space but no sign. Signed targets
        /// read the digits as two's complement of the chosen width, so "FF" gives -1 as a signed
        /// Byte and 255 as an unsigned one. "1FF" overflows a Byte and throws, which the HexValue
        /// setter catches. Enum values outside the listed cases leave the result at 0.
        /// </summary>
        protected long ParseValue(string val)
        {
            long result = 0;
            switch (m_valueRange)
            {
                case ValueRange.Signed:
                    switch (m_valueSize)
                    {
                        case ValueSize.Byte:
                            result = SByte.Parse(val, NumberStyles.HexNumber);
                            break;

                        case ValueSize.Word:
                            result = Int16.Parse(val, NumberStyles.HexNumber);
                            break;

                        case ValueSize.DoubleWord:
                            result = Int32.Parse(val, NumberStyles.HexNumber);
                            break;
                    }
                    break;

                case ValueRange.Unsigned:
                    switch (m_valueSize)
                    {
                        case ValueSize.Byte:
                            result = Byte.Parse(val, NumberStyles.HexNumber);
                            break;

                        case ValueSize.Word:
                            result = UInt16.Parse(val, NumberStyles.HexNumber);
                            break;

                        case ValueSize.DoubleWord:
                            result = UInt32.Parse(val, NumberStyles.HexNumber);
                            break;
                    }
                    break;
            }
            return result;
        }

		#endregion Helper Methods

		#region Events

		public event EventHandler DataReady;

		public void RaiseDataReady()
		{
			RaiseEvent(DataReady, EventPriority.Priority1);
		}

		#endregion Events

	}

}

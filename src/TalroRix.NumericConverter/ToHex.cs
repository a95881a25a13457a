/*
 * Formats integers as fixed-width hexadecimal text for a TalroRix block, and declares the
 * ValueSize and ValueRange enums that FromHex also reads. Setting DecimalValue converts a scalar,
 * or each element of a one- or two-dimensional array, through ConvertValue into longs checked
 * against the current ValueSize. Failures are recorded in the shared exception notification.
 * RunBlock then builds an X or x format padded to m_precision digits and passes each stored long
 * through HexVal. It publishes a string, or a string array of the input's shape, as HexValue.
 * GenerateDataEvents raises DataReady only when RunBlock kept its success status.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using TalroRix;

namespace TalroRix.NumericConverter
{
	/// <summary>
	/// Integer width: Byte is 8 bits, Word 16 and DoubleWord 32; ToHex pads its output to 2, 4 or 8
	/// digits to match.
	/// </summary>
	public enum ValueSize
	{
		Byte = 0,
		Word = 1,
		DoubleWord = 2
	}

	/// <summary>
	/// Sign handling for FromHex's parse; ToHex instead takes the sign from each value.
	/// </summary>
	public enum ValueRange
	{
		Signed = 0,
		Unsigned = 1
	}

	/// <summary>
	/// This is the component part of an example control in the TalroRix
	/// framework. Each method present in this object becomes a method
	/// in the final TalroRix control, each public property in this object
	/// becomes a property that the end user can set or connect to. Careful
	/// attention should be paid to the use of attributes in this class:
	/// they are quite important and documented in the user help files.
	/// </summary>
	[LicenseProvider(typeof(TalroRixLicenseProvider)),
	ToolboxBitmap(typeof(ToHex))]
	public class ToHex : Component
	{
		long m_internalValue;
		Array m_internalArray;
		
		object m_decimalValue = 0;
		/// <summary>
		/// The initial output matches the default four-digit Word precision.
		/// </summary>
		object m_hexValue = "0000";

		ValueSize m_valueSize;
		/// <summary>
		/// Minimum number of hex digits in the output. The ValueSize setter keeps it in step, but
		/// the constructor assigns the size field directly, so this initializer has to agree with
		/// the Word default.
		/// </summary>
		int m_precision = 4;
		bool m_uppercase = true;

        #region Constructor

		public ToHex()
		{
			CheckLicense();
			m_strHelpUrl  = "Controls\\Math\\ToHex_component.htm";
			AddPin("DecimalValue", PinType.Object, PinGroup.None);
			AddPin("HexValue", PinType.PropertyControlled);
			m_valueSize = ValueSize.Word;
		}
		#endregion Constructor

		#region Design Time Properties

		[Description("The control's input value"),
		TypeConverter(typeof(SimpleObjectConverter))]
		public object DecimalValue
		{
			get
			{
				return m_decimalValue;
			}
			
			set
			{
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
							m_internalArray = Array.CreateInstance(typeof(long), valueArray.GetLength(0));
							for (int i=0; i<valueArray.GetLength(0); i++)
							{
								try
								{
									// The first element that ConvertValue rejects records an
									// exception and ends the loop, leaving later slots at 0.
									m_internalArray.SetValue(ConvertValue(valueArray.GetValue(i)), i);
								}
								catch (Exception)
								{
									m_exceptionNotification.Exception = 
										new TalroRixException("Invalid value in input array.", ControlName, "DecimalValue");
									break;
								}
							}
							m_decimalValue = value;
						}
						else if (rank == 2)  // We have a two dimensional array
						{
							m_internalArray = Array.CreateInstance(typeof(long), valueArray.GetLength(0), valueArray.GetLength(1));
							int numRows = valueArray.GetLength(0);
							int numCols = valueArray.GetLength(1);
							// endLoop lifts the inner break to the row loop, so conversion stops
							// at the first bad cell.
							bool endLoop = false;
							for (int i = 0; i < numRows; i++)
							{
								for (int j = 0; j < numCols; j++)
								{
									try
									{
										m_internalArray.SetValue(ConvertValue(valueArray.GetValue(i, j)), i, j);
									}
									catch (Exception)
									{
										m_exceptionNotification.Exception = 
											new TalroRixException("Invalid value in input array.", ControlName, "DecimalValue");
										endLoop = true;
										break;
									}
								}
								if (endLoop) break;
							}
							m_decimalValue = value;
						}
						else
						{
							m_exceptionNotification.Exception = 
								new TalroRixException("Invalid array dimension.", ControlName, "DecimalValue");
						}
					}
					else //We have a scalar value
					{
						try
						{
							// m_decimalValue is updated only after a successful conversion, so a
							// rejected scalar keeps the previous input.
							m_internalValue = ConvertValue(value);
							m_decimalValue = value;
						}
						catch (Exception)
						{
							m_exceptionNotification.Exception = 
								new TalroRixException("Invalid value.", ControlName, "DecimalValue");
						}
					}
				}
				PropertySet("DecimalValue");
			}
		}

		[Description("The control's output value"),
		Browsable(false)]
		public object HexValue
		{
			get
			{
				return m_hexValue;
			}
			
			set
			{
				m_hexValue = value;
			}
		}

		[Description("The case of characters for the hexadecimal digits greater than 9")]
		public bool UpperCase
		{
			get
			{
				return m_uppercase;
			}
			
			set
			{
				m_uppercase = value;
			}
		}

		[Description("Size of the output value")]
		public ValueSize ValueSize
		{
			get
			{
				return m_valueSize;
			}
			
			set
			{
				m_valueSize = value;
				// There are two digits per byte, so Byte gives 2, Word 4 and DoubleWord 8; an
				// undefined enum value keeps the prior precision.
				switch (m_valueSize)
				{
					case ValueSize.Byte:
						m_precision = 2;
						break;

					case ValueSize.Word:
						m_precision = 4;
						break;

					case ValueSize.DoubleWord:
						m_precision = 8;
						break;
				}
			}
		}

		#endregion Design Time Properties

		#region Run Time Methods

		protected override void RunBlock()
		{
			m_status = "No Errors";

			// Conversion runs only while no setter error is pending; otherwise the error's message
			// becomes the status, which holds back DataReady.
			if (!m_exceptionNotification.Flag)
			{
				string format;
				if (m_uppercase)
				{
					// For example, precision 4 gives "X4", so 255 prints as "00FF".
					format = string.Format("X{0}", m_precision);
				}
				else
				{
					format = string.Format("x{0}", m_precision);
				}
				try
				{
				// The stored input sets the result's shape, while m_internalArray, filled by the
				// setter, supplies the values. The setter accepts only ranks 1 and 2, so the else
				// branch handles rank 2.
				if (DecimalValue.GetType().IsArray)
				{
					Array valueArray = DecimalValue as Array;
					Array result;
					int rank = valueArray.Rank;
					if (rank == 1)  // We have a one dimensional array
					{
						result = Array.CreateInstance(typeof(string), valueArray.GetLength(0));
						for (int i=0; i<result.GetLength(0); i++)
						{
							result.SetValue(HexVal(m_internalArray.GetValue(i), format), i);
						}
					}
					else  // We have a two dimensional array
					{
						result = Array.CreateInstance(typeof(string), valueArray.GetLength(0), valueArray.GetLength(1));
						int numRows = result.GetLength(0);
						int numCols = result.GetLength(1);
						for (int i = 0; i < numRows; i++)
						{
							for (int j = 0; j < numCols; j++)
							{
								result.SetValue(HexVal(m_internalArray.GetValue(i, j), format), i, j);
							}
						}
					}
					m_hexValue = result;
				}
				else
				{
					m_hexValue = HexVal(m_internalValue, format);
				}
				}
				catch (OverflowException)
				{
					// A value set under a larger ValueSize that the size set since can't hold.
					ReportError(new TalroRixException("Invalid value.", ControlName, "DecimalValue"));
					m_status = "Invalid value.";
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
			// This must match the literal RunBlock assigns on success.
			if (m_status == "No Errors")
			{
				RaiseDataReady();
			}
		}

		#endregion Run Time Methods

		#region Helper Methods

		/// <summary>
		/// ChangeType yields a long only to read the sign. The original value is then converted
		/// again, to the signed type of the chosen width when negative and the unsigned one
		/// otherwise, so Word accepts -32768 through 65535. For example, -1 and 40000 pass
		/// unchanged, while 70000 throws OverflowException, which the DecimalValue setter catches.
		/// </summary>
		protected long ConvertValue(Object val)
		{
			long temp = (long)Convert.ChangeType(val, TypeCode.Int64);
			long result = temp;
			if (temp < 0)
			{
				switch (m_valueSize)
				{
					case ValueSize.Byte:
						result = Convert.ToSByte(val);
						break;

					case ValueSize.Word:
						result = Convert.ToInt16(val);
						break;

					case ValueSize.DoubleWord:
						result = Convert.ToInt32(val);
						break;
				}
			}
			else
			{
				switch (m_valueSize)
				{
					case ValueSize.Byte:
						result = Convert.ToByte(val);
						break;

					case ValueSize.Word:
						result = Convert.ToUInt16(val);
						break;

					case ValueSize.DoubleWord:
						result = Convert.ToUInt32(val);
						break;
				}
			}
			return result;
		}


		/// <summary>
		/// Narrows the long back to the type ConvertValue chose and formats it. Negative values
		/// print as two's complement of that width, so -1 as Word with "X4" gives "FFFF" and as
		/// DoubleWord with "X8" gives "FFFFFFFF", while 255 as Word gives "00FF".
		/// </summary>
		protected string HexVal(Object val, string format)
		{
			// This is returned unchanged when ValueSize holds a value outside the listed cases.
			string result = "0";
			long temp = Convert.ToInt64(val);
			if (temp < 0)
			{
				switch (m_valueSize)
				{
					case ValueSize.Byte:
						// A value accepted under a larger size overflows here if ValueSize was
						// narrowed after the input was set; RunBlock reports it.
						result = Convert.ToSByte(temp).ToString(format);
						break;

					case ValueSize.Word:
						result = Convert.ToInt16(temp).ToString(format);
						break;

					case ValueSize.DoubleWord:
						result = Convert.ToInt32(temp).ToString(format);
						break;
				}
			}
			else
			{
				switch (m_valueSize)
				{
					case ValueSize.Byte:
						result = Convert.ToByte(temp).ToString(format);
						break;

					case ValueSize.Word:
						result = Convert.ToUInt16(temp).ToString(format);
						break;

					case ValueSize.DoubleWord:
						result = Convert.ToUInt32(temp).ToString(format);
						break;
				}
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

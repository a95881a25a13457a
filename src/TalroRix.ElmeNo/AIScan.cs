using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using MccDaq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading;
using TalroRix;

namespace TalroRix.ElmeNo
{
	#region AIScan
	/// <summary>
	/// The AIScan component performs an analog input scan operation and makes
	/// available the value array and ActualScanRate for a specified board and channel
	/// range.
	/// </summary>
	[ToolboxBitmap(typeof(AIScan))]
	[TypeConverter(typeof(AnalogInScanConverter))]
	public partial class AIScan : MccDaqBase
	{
		public delegate void AnalogInScanThreadEventHandler(Object sender, AIScan analogInScan);

		private partial class AnalogInScanThread
		{
			private AIScan analogInScan;
			private int memHandle;
			public int MemHandle { get { return memHandle; } set { memHandle = value; } }
			/// <summary>
			/// The mutex is static, so one instance is shared by every scan thread of every AIScan.
			/// It is created only when the first thread object is built.
			/// </summary>
			private static System.Threading.Mutex mutex;
			public event AnalogInScanThreadEventHandler eAnalogInScanThread;
			public AnalogInScanThread(AIScan analogInScan)
			{
				this.analogInScan = analogInScan;
				if (mutex == null)
					mutex = new System.Threading.Mutex();
			}

			protected virtual void OnAnalogInScanThread(AIScan analogInScan)
			{
				if (eAnalogInScanThread != null)
				{
					eAnalogInScanThread(this, analogInScan);
				}
			}
		}
		private ClockSettings				m_clockSettings;
		private Trigger						m_trigger;
		private ScanMode					scanMode;

		//--------------------
		// Protected data
		//--------------------
		private MccDaq.OptionState			m_softwareCal;
		private MccDaq.OptionState			m_convertData;
		private int							m_nLowChannel;
		private int							m_nHighChannel;
		private int							m_nCount;
		private int							m_nLastCountValue;
		private MccDaq.Range				m_nRange;
		private MccDaq.ScanOptions			m_nOptions;
		private IOMode						m_nIOMode;
		private int							m_nCaptureCount;
		private int							m_nActualRate;
		private int							m_nScanCount;
		private object						m_varValue;
		private int							m_nTotalCount;
		private int							m_nTotalCaptureCount;
		private Array						m_pSA;
		private DataFormat					m_DataFormat = DataFormat.EngineeringUnits;

		//-----------------------
		// Protected Run block data
		//-----------------------
		private MccDaq.MccBoard		m_nRunBoard;
		private int					m_nRunLoChan;
		private int					m_nRunHiChan;
		private int					m_nRunCount;
		private int					m_nRunTotalCount;
		private int					m_nRunChanCount;
		private int					m_nRunCaptureCount;
		private int					m_nRunTotalCaptureCount;
		private MccDaq.Range		m_nRunRange;
		private int					m_nChannelCount;
		private bool				m_bPostConvertData;
		bool						m_bBreak;
		bool						m_bPostCalibrate;
		AnalogInScanThread analogInScanThread;
		Thread BackgroundThread, BackgroundContinuousThread;

		public event System.EventHandler DataReady;
		public event System.EventHandler RateReady;
		public event System.EventHandler BackgroundReady;
		/// <summary>
		/// This is the native counterpart of the library conversion, called directly so a whole
		/// ushort buffer can be converted with a single gain entry.
		/// </summary>
		[DllImport("cbw32.dll", EntryPoint = "cbWinBufToEngUnits")]
		internal static extern int cbWinBufToEngUnits(int BoardNum, ref short GainArray, int GainCount, ref ushort MemHandle, ref float EngUnits, int FirstPoint, int Count);
		#region Constructor
		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Initializes a new instance of the AIScan class.
		/// </summary>

		public AIScan() : base()
		{
			base.AddPin("FirstChannel", PinType.In, PinGroup.None);
			base.AddPin("LastChannel", PinType.In, PinGroup.None);
			base.AddPin("CountPerChannel", PinType.In, PinGroup.None);
			base.AddPin("ClockRate", PinType.In, PinGroup.None);
			base.AddPin("Range", PinType.In, PinGroup.None);
			base.AddPin("TriggerHighThreshold", PinType.BiDi, PinGroup.None);
			base.AddPin("TriggerLowThreshold", PinType.BiDi, PinGroup.None);
			base.AddPin("Break", PinType.Break, PinGroup.None);
			base.AddPin("Values", PinType.Out, 1);
			base.AddPin("ActualRate", PinType.Out, 2);
			base.AddPin("ScanCount", PinType.Out, 3);

			// Defaults must be set before m_trigger is used, because the DataFormat and threshold
			// setters dereference it.
			SetDefaults();

			// allocate the throw away board for the run block
			m_nRunBoard = new MccDaq.MccBoard();

			m_nRunLoChan		= 0;
			m_nRunHiChan		= 0;
			m_nRunCount			= 0;
			m_nRunTotalCount	= 0;
			m_nRunChanCount		= 0;
			m_nRunCaptureCount	= 0;
			m_nRunTotalCaptureCount	= 0;
			m_nRunRange			= MccDaq.Range.Bip5Volts;
			m_softwareCal		= OptionState.Enabled;
			// The library is told not to print or stop on errors. Each call's ErrorInfo is then
			// inspected and copied into m_status instead.
			MccService.ErrHandling(ErrorReporting.DontPrint, ErrorHandling.DontStop);
			m_strHelpUrl = "Controls\\Data_Acquisition\\AI_Scan_component.htm";
			analogInScanThread = new AnalogInScanThread(this);
		}
		// ==========================================================================
		// Destructor
		// ==========================================================================
		~AIScan()
		{
			short status;
			int curCount, curCaptureCount;

			// A background scan left running when the component is collected is stopped here. A
			// status of 1 means an AI background operation is still active.
			m_board.GetStatus(out status, out curCount, out curCaptureCount, FunctionType.AiFunction);
			if (status == 1)
				m_board.StopBackground(FunctionType.AiFunction);
		}
		#endregion	
		#region Properties

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the first A/D channel number.
		/// </summary>

		[Category("Board Info")]
		[Description("First A/D channel in scan")]
		[RefreshProperties( RefreshProperties.All )]
		public int FirstChannel
		{
			get{ return m_nLowChannel; }
			set
			{
				m_nLowChannel = value;
				// Only in the designer is the other bound pushed so that First is never greater
				// than Last. At run time the values stay as set, and UpdateChannelCount then keeps
				// the old channel count.
				if( DesignMode )
				if (value > m_nHighChannel )
					m_nHighChannel = value;

				PropertySet("FirstChannel");

			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the last A/D channel number.
		/// </summary>

		[Category("Board Info")]
		[Description("Last A/D channel in scan")]
		[RefreshProperties( RefreshProperties.All )]
		public int LastChannel
		{
			get{ return m_nHighChannel; }
			set
			{
				m_nHighChannel = value;
				if( DesignMode )
				if (value < m_nLowChannel )
					m_nLowChannel = value;

				PropertySet("LastChannel");
			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the number analog input samples to collect from each A/D channel.
		/// </summary>
		
		[Category("Board Info")]
		[Description("Number of A/D samples per channel.")]
		public int CountPerChannel
		{
			get{ return m_nCount; }

			set
			{
				// Capture count and last count follow the per-channel count. UpdateTotalCount uses
				// the current channel count, so 100 samples over 4 channels gives 400.
				m_nCount = m_nCaptureCount = m_nLastCountValue = value;
				UpdateTotalCount();
				PropertySet("CountPerChannel");
			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the A/D range.
		/// </summary>

		[Category("Board Info")]
		[Description("A/D Range code")]
		public MccDaq.Range Range
		{
			get{ return m_nRange; }

			set
			{
				m_nRange = value;
				PropertySet("Range");
			}
		}
		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the data format that will be applied to the scan data.
		/// (Counts or EngineeringUnits).  The default is EngineeringUnits.
		/// </summary>

		[Category("Board Info")]
		[Description("The data format that is applied to the scan data")]
		[RefreshProperties( RefreshProperties.All )]
		public DataFormat DataFormat
		{
			get{ return m_DataFormat; }

			set
			{
				m_DataFormat = value;
				// Reassigning the thresholds to themselves runs their setters again. This rounds
				// them for the new format and refreshes the property grid.
				m_trigger.DataFormat = m_DataFormat;
				// Force update of display
				TriggerHighThreshold = TriggerHighThreshold;
				TriggerLowThreshold = TriggerLowThreshold;
			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the assigned Trigger object.  The Trigger object allows for
		/// trigger-initiated Scans- The Scan operation waits until the specified
		/// trigger conditions are met by an external signal, then the Scan will
		/// begin.
		/// </summary>

		[Category("External Trigger Settings")]
		[Description("Enables/Disables external triggering")]
		public bool TriggerEnabled
		{
			get{ return m_trigger.Enabled; }

			set
			{
				m_trigger.Enabled = value;
			}
		}
		// ==========================================================================
		[Category("External Trigger Settings"), Description("Selects the trigger type")]
		public MccDaq.TriggerType TriggerType
		{
			get { return m_trigger.Type; }
			set { m_trigger.Type = value; }
		}

		[Category("External Trigger Settings"),
		Description("The value of the low trigger threshold"),
		RefreshProperties( RefreshProperties.All ),
		 TypeConverter(typeof(TalroRix.NumericInputConverter))]
		public object TriggerLowThreshold
		{
			get { return m_trigger.LowThreshold; }

			set
			{
				if ( m_DataFormat == DataFormat.Counts || m_DataFormat == DataFormat.EngineeringUnits )
				{
					try
					{
						double val = Convert.ToDouble(value);
						// The threshold is rounded up to a whole number, so 1.2 becomes 2 and -1.7
						// becomes -1. Input that cannot be converted leaves the old value
						// unchanged.
						int ival = (int)Math.Ceiling(val);
						m_trigger.LowThreshold = Convert.ToDecimal(ival);
					}
					catch
					{
					}
				}

				// In the designer, the high threshold is raised so it is never below the low
				// threshold.
				if( DesignMode )
					if(m_trigger.LowThreshold > m_trigger.HighThreshold)
						m_trigger.HighThreshold = m_trigger.LowThreshold;

				PropertySet("TriggerLowThreshold");
			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the value of the high trigger threshold
		/// </summary>
		[Category("External Trigger Settings"),
		Description("The value of the high trigger threshold"),
		RefreshProperties( RefreshProperties.All ),
		TypeConverter(typeof(TalroRix.NumericInputConverter))]
		public object TriggerHighThreshold
		{
			get{ return m_trigger.HighThreshold; }

			set
			{
				if ( m_DataFormat == DataFormat.Counts || m_DataFormat == DataFormat.EngineeringUnits )
				{
					try
					{
						double val = Convert.ToDouble(value);
						int ival = (int)Math.Ceiling(val);
						m_trigger.HighThreshold = Convert.ToDecimal(ival);
					}
					catch
					{
					}
				}
				// In the designer, the low threshold is lowered so it is never above the high
				// threshold.
				if( DesignMode )
					if(m_trigger.HighThreshold < m_trigger.LowThreshold)
						m_trigger.LowThreshold = m_trigger.HighThreshold;

				PropertySet("TriggerHighThreshold");
			}
		}
		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Selects data transfer modes such as, Background transfer, Continuous operation and so on.
		/// </summary>

		[Category("Scan Options")]
		[Description("Data Transfer Modes")]
		public IOMode IOMode
		{
			get{ return m_nIOMode; }
			set { m_nIOMode = value; }
		}
		// ==========================================================================
		// ==========================================================================
		[Category("Scan Options")]
		[Description("Scan modes")]
		public ScanMode ScanMode
		{
			get { return this.scanMode; }
			set { this.scanMode = value; }
		}
		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets scan count after the Scan operation has completed.
		/// </summary>
	
		[Browsable(false)]
		public int ScanCount
		{
			get{ return m_nScanCount; }
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets actual scan rate after the Scan operation has completed.
		/// </summary>
	
		[Browsable(false)]
		public int ActualRate
		{
			get{ return m_nActualRate; }
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Sets the Break for the rung block that will terminate a background operation.
		/// </summary>
		[Browsable(false)]
		public object Break
		{
			set 
			{ 
				// Any assigned value sets the flag; the value itself is ignored. RunDaqBlock
				// clears the flag at the start of each run.
				m_bBreak = true;
				PropertySet("Break");
			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the clock source (internal/external) for analog input scan
		/// operations.
		/// </summary>
		[Category("Clock Settings"), Description("Sets the A/D clock source (Internal/External)")]
		public ClockSource ClockSource
		{
			get{ return m_clockSettings.ClockSource; }
			set { m_clockSettings.ClockSource = value; }
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the A/D clock frequency when the clock source is set to
		/// internal.
		/// </summary>
		[Category("Clock Settings"), Description("The value of the A/D clock frequency used when the clock source is set to Internal")]
		public int ClockRate
		{
			get{ return m_clockSettings.Rate; }

			set
			{
				m_clockSettings.Rate = value;

				PropertySet("ClockRate");
			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the burst mode option for analog input scan operations (used
		/// for boards that support burst mode).
		/// </summary>
		[Category("Clock Settings"), Description("The value of the Burst Mode option (used for boards that support burst mode)")]
		public MccDaq.OptionState BurstMode
		{
			get{ return m_clockSettings.BurstMode; }
			set { m_clockSettings.BurstMode = value; }
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the value that shows option for boards include channel tag
		/// inforamtion in their data.
		/// </summary>
		
		[Category("Scan Options")]
		[Description("Option for boards that include channel tag info in their data.")]
		public MccDaq.OptionState ConvertData
		{
			get{ return m_convertData; }
			set { m_convertData = value; }
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Gets or sets the software calibration option for analog input scan
		/// operations.  This option is for devices that have no on-board calibration
		/// memory.
		/// </summary>
		[Category("Scan Options")]
		[Description("Option for devices that use software calibration. This option is ignored for all other boards.")]
		public MccDaq.OptionState SoftwareCalibration
		{
			get{ return m_softwareCal; }
			set { m_softwareCal = value; }
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Sets 2-dimensional values for the matrix.
		/// </summary>
		[Browsable(false)]
		public object Values
		{
			get{ return m_varValue; }
			set { m_varValue = value; }
		}
		#endregion

		// ==========================================================================
		// ==========================================================================
		private void UpdateOptions()
		{
			m_nOptions = ScanOptions.Default;
			// Background runs in the background, and BackgroundContinuous adds Continuous as well. Any
			// other ScanMode leaves the scan in the foreground unless IOMode adds Background.
			m_nOptions |= ((scanMode == ScanMode.Background) ?
								ScanOptions.Background : ScanOptions.Default);
			m_nOptions |= ((this.scanMode == ScanMode.BackgroundContinuous) ? (ScanOptions.Background | ScanOptions.Continuous) :  ScanOptions.Default);
			m_nOptions |= ((m_clockSettings.BurstMode == OptionState.Enabled) ? ScanOptions.BurstMode : ScanOptions.Default );
			m_nOptions |= ((m_clockSettings.ClockSource == ClockSource.External) ? ScanOptions.ExtClock : ScanOptions.Default );
			m_nOptions |= ((m_trigger.Enabled) ? ScanOptions.ExtTrigger : ScanOptions.Default );
			m_nOptions |= ((m_convertData == OptionState.Enabled) ? ScanOptions.ConvertData : ScanOptions.Default );

			// Any OptionState other than Disabled turns post-calibration on.
			m_bPostCalibrate = m_softwareCal != OptionState.Disabled;

			// on-board calibration is turned off; the data is calibrated afterwards when enabled
			m_nOptions |= ScanOptions.NoCalibrateData;

			// map the IO options (from enum IOMode)
			string strBackgroundMode = Enum.GetName(m_nIOMode.GetType(), m_nIOMode);
			// The IOMode value is converted to ScanOptions by parsing its name against its own
			// enum type and then casting. Its numeric value is what gets ORed into the options.
			m_nOptions |= (MccDaq.ScanOptions)System.Enum.Parse(m_nIOMode.GetType(), strBackgroundMode);
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Runs the Scan operation with the specified properties, and packages up the
		/// results 
		/// </summary>

		protected override void RunDaqBlock()
		{
			int nSavedCount;
			int MemHandle;
			ushort[] captureValues;
			float[] floatArray;
			object objArray=null;

			try
			{
				m_exceptionNotification.Clear();

				m_bBreak = false;
				m_bPostConvertData = false;
				//save this count for later
				nSavedCount		= m_nCount;
				UpdateOptions();
				UpdateChannelCount();

				//if running continuously, set count to multiple of 4
				if((m_nOptions & ScanOptions.Continuous) != 0 )
					m_nCount = 4* m_nCaptureCount;

				UpdateTotalCount();
				// UpdateCaptureCount must follow UpdateTotalCount because it clamps the capture
				// count to m_nCount and reuses the channel count.
				UpdateCaptureCount();
				//allocate a buffer for storing data
				MemHandle = MccService.WinBufAlloc(m_nTotalCount);
				captureValues = new ushort[m_nTotalCount];

				m_nActualRate = m_clockSettings.Rate;
				m_nScanCount = 0;

				// The run values are snapshotted so that later property changes do not alter the
				// buffer sizes used by the background processing.
				m_nRunBoard			= m_board;
				m_nRunLoChan		= m_nLowChannel;
				m_nRunHiChan		= m_nHighChannel;
				m_nRunCount			= m_nCount;
				m_nRunTotalCount	= m_nTotalCount;
				m_nRunChanCount		= m_nChannelCount;
				m_nRunCaptureCount	= m_nCaptureCount;
				m_nRunTotalCaptureCount	= m_nTotalCaptureCount;
				m_nRunRange			= m_nRange;

				m_errorInfo = new ErrorInfo(0);

				// set the trigger levels if using trigger
				if((m_nOptions & ScanOptions.ExtTrigger) != 0 )
				{
					// The thresholds are truncated to short for SetTrigger. This relies on the
					// ceiling already applied in the setters.
					m_errorInfo = m_nRunBoard.SetTrigger( m_trigger.Type, (short)m_trigger.LowThreshold, (short)m_trigger.HighThreshold );
				}

				if( m_errorInfo.Value == MccDaq.ErrorInfo.ErrorCode.NoErrors )
				{
					// initiate the scan operation
					m_errorInfo = m_nRunBoard.AInScan(m_nRunLoChan, m_nRunHiChan,
						m_nRunTotalCount, ref m_nActualRate, m_nRunRange, MemHandle, m_nOptions );

					// if this device cannot convert the data during the transfer, convert it afterwards
					if( m_errorInfo.Value == ErrorInfo.ErrorCode.ConvertDma )
					{
						// reset options
						MccDaq.ScanOptions options = m_nOptions &
							~ScanOptions.ConvertData;
						m_bPostConvertData = true;
						// try again
						m_errorInfo = m_nRunBoard.AInScan(m_nRunLoChan, m_nRunHiChan,
							m_nRunTotalCount, ref m_nActualRate, m_nRunRange, MemHandle, options );
					}
					// if this device does not accept the calibration option, try again without it
					else if( m_errorInfo.Value == ErrorInfo.ErrorCode.BadOption )
					{
						// Some devices reject NoCalibrateData, so the scan is retried with the
						// board's own calibration.
						MccDaq.ScanOptions options = m_nOptions &
							~ScanOptions.NoCalibrateData;
						m_errorInfo = m_nRunBoard.AInScan(m_nRunLoChan, m_nRunHiChan,
							m_nRunTotalCount, ref m_nActualRate, m_nRunRange, MemHandle, options );
					}

					if( m_errorInfo.Value == MccDaq.ErrorInfo.ErrorCode.NoErrors )
					{
					RaiseRateReady();

						// if doing an foreground operation then copy data to scan value
						if ((m_nOptions & ScanOptions.Background) == 0)
						{
							// A foreground scan is complete at this point. The buffer is copied
							// out and freed here, and no thread touches it.
							m_errorInfo  = MccService.WinBufToArray( MemHandle, out captureValues[0], 0, m_nTotalCount );
							MccService.WinBufFree(MemHandle);
							objArray = captureValues;
							
							// setup element type for output array
							Type DestType = typeof(Int32);

							// post calibrate data if necessary
							if (m_bPostCalibrate)
							{
								m_nRunBoard.ACalibrateData(m_nRunTotalCaptureCount, m_nRunRange, ref captureValues[0]);
							}
							// do voltage conversion if requested by the user
								if(m_DataFormat != DataFormat.Counts )
								{
									DestType = typeof(System.Single);
									FormatData( captureValues, out floatArray );
									objArray = floatArray;
								}
							// With several channels the interleaved samples are split into rows,
							// one row per channel.
							if( m_nRunChanCount > 1 )
								Create2DArray( DestType, m_nRunChanCount, m_nRunCount, objArray, out m_pSA, out m_varValue );
							else
								Create1DArray( DestType, m_nRunCount, objArray, out m_pSA, out m_varValue );

							// If the output array cannot be created, the method returns early. In
							// that case m_nCount is not restored and m_nScanCount is not updated.
							if ( m_pSA == null )
							{
								m_status = "Cannot create output array, out of memory";
								return;
							}
						
							if( m_status == "No Errors" )
								RaiseDataReady();
						}
							// otherwise capture the data on a background thread
						else
						{
							captureValues = new ushort[m_nRunTotalCaptureCount];
							// if Continuous mode makesure to call stopBackground at the end.
							if((m_nOptions & ScanOptions.Continuous) != 0 )
							{
								this.analogInScanThread.MemHandle = MemHandle;
								// A capture thread that is still alive is reused and not started
								// again. It picks up the new MemHandle through the shared thread
								// object.
								if (BackgroundContinuousThread == null || !BackgroundContinuousThread.IsAlive)
								{
									BackgroundContinuousThread = new Thread(new ThreadStart(analogInScanThread.CaptureContinuousData));
									BackgroundContinuousThread.Priority = System.Threading.ThreadPriority.Normal;
								}
								if(BackgroundContinuousThread.IsAlive == false)
									BackgroundContinuousThread.Start();
							}
							else
							{
								this.analogInScanThread.MemHandle = MemHandle;
								if (BackgroundThread == null || !BackgroundThread.IsAlive)
								{
									BackgroundThread = new Thread(new ThreadStart(analogInScanThread.CaptureBackgroundData));
									BackgroundThread.Priority = System.Threading.ThreadPriority.Normal;
								}
								if(BackgroundThread.IsAlive == false)
									BackgroundThread.Start();
							}
						}
					}
					// A scan that did not start leaves its buffer to be freed here.
					else
						MccService.WinBufFree(MemHandle);
				}
				else
					MccService.WinBufFree(MemHandle);

				// The restore happens on every path that reaches this line, whether or not the
				// scan succeeded.
				m_nCount = nSavedCount;

				m_nScanCount = m_nCount;
				if ( m_errorInfo.Value != MccDaq.ErrorInfo.ErrorCode.NoErrors )
					m_status = m_errorInfo.Message;
			}
			catch (Exception ex)
			{
				m_status = ex.Message;
			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Processes the scan data (if background mode is used)
		/// </summary>

		private void ProcessScanData( int memHandle, int startIndex, ushort[] captureValues )
		{
			int i, j, k;
			float[] floatArray;
			object objArray = null;

			i = 0;
			i += startIndex;

			// The capture block may run past the end of the circular buffer. For example, with a
			// total of 800, a start of 750 and a capture of 100, 50 samples come from the end and
			// 50 from index 0.
			if( ( startIndex + m_nRunTotalCaptureCount ) > m_nRunTotalCount )
			{
				j = 0;
				k = i;
				// copy the data to the end of the buffer
				m_errorInfo = MccService.WinBufToArray ( memHandle, out captureValues[0],
					startIndex, (m_nRunTotalCount - startIndex ) );
				// then copy back to index 0
				j += (m_nRunTotalCount - startIndex);
				i = 0;
				k = m_nRunTotalCaptureCount - (m_nRunTotalCount - startIndex);
				// process it
				m_errorInfo = MccService.WinBufToArray( memHandle, out captureValues[j],
					i, k );
			}
			else
				m_errorInfo = MccService.WinBufToArray( memHandle, out captureValues[0],
					i, m_nRunTotalCaptureCount );

			// The converted data goes into temp and is not kept.
			if( m_bPostConvertData )
			{
				ushort[] temp = new ushort[m_nRunTotalCaptureCount];
				m_nRunBoard.AConvertData( m_nRunTotalCaptureCount, ref captureValues[0],
					out temp[0] );
			}

			// post calibrate data if necessary
			if (m_bPostCalibrate)
			{
				m_nRunBoard.ACalibrateData(m_nRunTotalCaptureCount, m_nRunRange, ref captureValues[0]);
			}
			// point to the un formatted data
			objArray = captureValues;

			// setup element type for output array
			Type DestType = typeof(Int32);

			// do voltage conversion if requested by the user
				if(m_DataFormat != DataFormat.Counts )
				{
  					DestType = typeof(System.Single);
					FormatData( captureValues, out floatArray );
					objArray = floatArray;
				}

			// A background result has m_nRunCaptureCount columns, not the full run count.
			if( m_nRunChanCount > 1 )
				Create2DArray( DestType, m_nRunChanCount, m_nRunCaptureCount, objArray, out m_pSA, out m_varValue );
			else
				Create1DArray( DestType, m_nRunCaptureCount, objArray, out m_pSA, out m_varValue );
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Raises the DataReady event if the m_status property shows that no operation
		/// errors have occurred
		/// </summary>
		
		public void RaiseDataReady()
		{
			RaiseEvent(DataReady, 1);
		}

		public void RaiseRateReady()
		{
			RaiseEvent(RateReady, 2);
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Raises the BackgroundReady event that occurs at the end of a background
		/// operation
		/// </summary>

		public void RaiseBackgroundReady()
		{
			RaiseEvent(BackgroundReady, 3);
		}
		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Updates the value of m_nChannelCount based on m_nHighChannel and m_nLowChannel.
		/// </summary>

		private void UpdateChannelCount()
		{
			// With the channels reversed, the previous channel count is kept and no negative count
			// is produced.
			if (m_nLowChannel > m_nHighChannel)
				return;
			m_nChannelCount = m_nHighChannel - m_nLowChannel +1;
		}
		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Updates the value of m_nTotalCount based on the m_nCount and m_nChannlCount
		/// </summary>

		private void UpdateTotalCount()
		{
			m_nTotalCount = m_nCount * m_nChannelCount;
		}
		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Updates the value of m_nTotalCaptureCount based on m_nChannelCount and m_nCaptureCount
		/// </summary>
		private void UpdateCaptureCount()
		{
			// The capture block never exceeds the per-channel count.
			if (m_nCaptureCount > m_nCount)
				m_nCaptureCount = m_nCount;
			m_nTotalCaptureCount = m_nCaptureCount * m_nChannelCount;
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Sets default values for the scan property
		/// </summary>

		private void SetDefaults()
		{
			m_nLowChannel = 0;
			m_nHighChannel = 0;
			UpdateChannelCount();

			
			m_nCount = 100;
			m_nLastCountValue = m_nCount;
			UpdateTotalCount();

			m_clockSettings = new ClockSettings(ClockSource.Internal, 1000, OptionState.Disabled);
			m_nRange = MccDaq.Range.Bip5Volts;
			m_nOptions = ScanOptions.Default;
			m_nIOMode = IOMode.Default;
			m_nCaptureCount = m_nCount;
			UpdateCaptureCount();
			m_nActualRate = 0;
			m_nScanCount = 0;
			m_trigger = new Trigger();

			ScanMode = ScanMode.Background;
			m_pSA = null;
			m_varValue = null;
		}
		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Creates a 2-d array of values based on channel and count properties
		/// </summary>

		private void Create2DArray(Type destinationType, int rowCount, int colCount, object objInputArray, out Array pSA, out object varValue)
		{
			int[] indices = {0, 0};
			// make a local copy of the values array here
			int j, i;

			Array pSAInput = objInputArray as Array;

			int[] lengths = {rowCount, colCount};

			varValue = null;

			pSA = Array.CreateInstance( destinationType, lengths );
			if (pSA != null)
			{
				for( j=0; j < rowCount; j++ )
				{
					indices[0] = j;
					i = 0;
					for( int h = 0; h<colCount; h++ )
					{
						indices[1] = h;
						// The input is interleaved by channel, so element j + h*rowCount is sample
						// h of channel j. For 3 channels, channel 1 takes elements 1, 4, 7 and so
						// on.
						pSA.SetValue( pSAInput.GetValue(j+i), indices );
						i += rowCount;
					}
				}
				varValue = pSA;

			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Creates a 1-d array of values based on count property
		/// </summary>

		private void Create1DArray(Type destinationType, int Count, object objInputArray, out Array pSA, out object varValue)
		{

			Array pSAInput = objInputArray as Array;

			varValue = null;

			pSA = Array.CreateInstance( destinationType, Count );
			if (pSA != null)
			{
				// CopyTo needs an input with exactly Count elements, and their type must be able
				// to be stored in the destination element type.
				pSAInput.CopyTo( pSA , 0 );
				varValue = pSA;
			}
		}

		// ==========================================================================
		// ==========================================================================
		/// <summary>
		/// Formats the ushort data to voltage (floats) using cbWinBufToEngUnits.
		/// </summary>
		private void FormatData( ushort[] objInputArray, out float[] oOutputArray)
		{
			MccDaq.Range range = MccDaq.Range.Bip5Volts;
			float[] fArray = null;
			oOutputArray = fArray;
			ushort[] inputArray = objInputArray;

			short[] gain = new short[1];

			if( m_DataFormat == DataFormat.Counts )
			{
				return; // do nothing
			}

			fArray = new float[inputArray.GetLength(0)];

			if( m_DataFormat == DataFormat.EngineeringUnits )
			{
				// The board's configured range is used when it is a defined Range value. Otherwise
				// the run range is used, and that one gain applies to every sample.
				m_nRunBoard.BoardConfig.GetRange(out range);
				if(!System.Enum.IsDefined(range.GetType(), range))
					range = m_nRunRange;
					
				gain[0] = (short)range;
				cbWinBufToEngUnits(m_nRunBoard.BoardNum, ref gain[0], 1, ref inputArray[0], ref fArray[0], 0, inputArray.GetLength(0));
			}

			oOutputArray = fArray;

		}
	}
	#endregion
}

using System;
using System.Threading;
using MccDaq;

namespace TalroRix.ElmeNo
{
	public partial class AIScan
	{
		private partial class AnalogInScanThread
		{
			// ==========================================================================
			// ==========================================================================
			/// <summary>
			/// Waits while the board reports the background scan running, then hands out its
			/// data. A Break stops the scan instead, and no data is handed out.
			/// </summary>
			public void CaptureBackgroundData()
			{
				short status;
				int curCount, curIndex;

				do
				{
					Thread.Sleep(1);
					analogInScan.m_nRunBoard.GetStatus(out status, out curCount, out curIndex, FunctionType.AiFunction);
				}
				while (status == 1 && !analogInScan.m_bBreak);

				if (analogInScan.m_bBreak)
				{
					analogInScan.m_nRunBoard.StopBackground(FunctionType.AiFunction);
					MccService.WinBufFree(memHandle);
				}
				else
				{
					ProcessBlock(0);
					MccService.WinBufFree(memHandle);
					analogInScan.RaiseDataReady();
				}
				analogInScan.RaiseBackgroundReady();
			}

			// ==========================================================================
			// ==========================================================================
			/// <summary>
			/// Hands out each capture block of a continuous scan once the board's count has passed
			/// it, going round the circular buffer, until a Break or the end of the scan.
			/// </summary>
			public void CaptureContinuousData()
			{
				short status;
				int curCount, curIndex;
				// The board count at which the next capture block is complete.
				int nextCount = analogInScan.m_nRunTotalCaptureCount;

				while (!analogInScan.m_bBreak)
				{
					analogInScan.m_nRunBoard.GetStatus(out status, out curCount, out curIndex, FunctionType.AiFunction);
					if (curCount >= nextCount)
					{
						ProcessBlock((nextCount - analogInScan.m_nRunTotalCaptureCount) % analogInScan.m_nRunTotalCount);
						nextCount += analogInScan.m_nRunTotalCaptureCount;
						analogInScan.RaiseDataReady();
					}
					else if (status != 1)
						break;
					else
						Thread.Sleep(1);
				}

				analogInScan.m_nRunBoard.StopBackground(FunctionType.AiFunction);
				MccService.WinBufFree(memHandle);
				analogInScan.RaiseBackgroundReady();
			}

			/// <summary>
			/// Copies and formats one capture block into Values, holding the shared mutex.
			/// </summary>
			private void ProcessBlock(int startIndex)
			{
				mutex.WaitOne();
				try
				{
					analogInScan.ProcessScanData(memHandle, startIndex, new ushort[analogInScan.m_nRunTotalCaptureCount]);
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
		}
	}
}

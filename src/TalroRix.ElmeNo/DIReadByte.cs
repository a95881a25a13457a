/*
 * Reads a whole digital port as a dataflow component with a Port input pin and a Value output pin.
 * Each run makes sure the chosen port is set up for input, or the aux port when AuxTester reports
 * it configurable. On the regular-port path, saved values of sibling ports in the same group are
 * written back after any reconfiguration. The port is then read into Value. Errors go to m_status,
 * and DataReady fires from GenerateDataEvents only while m_status reads "No Errors".
 */
using System;
using System.Drawing;
using System.ComponentModel;
using TalroRix;
using MccDaq;

namespace TalroRix.ElmeNo
{
    [ToolboxBitmap(typeof(DIReadByte))]
    [TypeConverter(typeof(DIReadByteConverter))]
    public class DIReadByte : MccDaqBase
    {
        private MccDaq.DigitalPortType m_PortType = MccDaq.DigitalPortType.FirstPortA;
        /// <summary>
        /// Last port reading as a boxed ushort. It starts as a boxed int 0 and is left unchanged
        /// when DIn fails.
        /// </summary>
        private object m_Value = 0;

        public DIReadByte()
        {
            m_strHelpUrl = @"Controls\Data_Acquisition\DI_Read_Byte_component.htm";

            base.AddPin("Port", PinType.Input, PinGroup.None);
            base.AddPin("Value", PinType.Output, PinGroup.ResponseDependent);
        }


        [CategoryAttribute("Board Info"), DescriptionAttribute("Type of port")]
        public MccDaq.DigitalPortType Port
        {
            set { m_PortType = value; PropertySet("Port"); }
            get { return m_PortType; }
        }

        [Browsable(false)]
        public object Value
        {
            set { m_Value = value; }
            get { return m_Value; }
        }

        /// <summary>
        /// The port type comes straight from Port, so no bit-to-port mapping is needed. The device
        /// scan, save and restore sequence matches the bit reader's.
        /// </summary>
        protected override void RunDaqBlock()
        {
            // Probes the board before the try, so any exception it throws leaves this method
            // uncaught.
            AuxTester AuxHelper = new AuxTester(m_boardNumber);
            try
            {
                int digitalDevs;
                int configMask = 0;
                int devtype;
                int devPort;
                int currentPort;
                int offset = 0;
                int eachDevCount = 0;
                System.Collections.ArrayList portStates = new System.Collections.ArrayList();

                if (m_PortType != MccDaq.DigitalPortType.AuxPort)
                {
                    // Numbers the target's group of four port types counted from
                    // PrimaryDigitalPortType.FirstPortA: offsets 0–3 give 1 and 4–7 give 2.
                    // Sibling ports with the same number are the ones whose values get saved.
                    devPort = ((int)m_PortType - (int)MccDaq.PrimaryDigitalPortType.FirstPortA) / 4 + 1;

                    m_board.BoardConfig.GetDiNumDevs(out digitalDevs);
                    for (int i = 0; i < digitalDevs; ++i)
                    {
                        m_board.DioConfig.GetDevType(i, out devtype);

                        // After a non-configurable aux port is seen, config indexes are taken as i
                        // - 1 for the rest of the scan.
                        if (devtype == ((int)MccDaq.DigitalPortType.AuxPort) && !AuxHelper.IsConfigurable)
                        {
                            offset = 1;
                        }
                        if (devtype == ((int)m_PortType))
                        {
                            eachDevCount = i;
                        }
                        else if (devtype > ((int)MccDaq.DigitalPortType.AuxPort))
                        {
                            currentPort = (devtype - (int)MccDaq.PrimaryDigitalPortType.FirstPortA) / 4 + 1;

                            if (currentPort == devPort)
                            {
                                m_errorInfo = m_board.DioConfig.GetConfig(i - offset, out configMask);
                                // Only siblings whose GetConfig mask is exactly 1 are saved. A CL
                                // type keeps its low nibble and a CH type its high nibble shifted
                                // down, so 0xA5 becomes 0x05 or 0x0A.
                                if (configMask == 1)
                                {
                                    int cur = 0;
                                    m_errorInfo = m_board.DioConfig.GetCurVal(i - offset, out cur);
                                    if ((devtype - (int)MccDaq.PrimaryDigitalPortType.FirstPortCL) % 4 == 0)
                                    {
                                        cur &= 0x0F;
                                    }
                                    if ((devtype - (int)MccDaq.PrimaryDigitalPortType.FirstPortCH) % 4 == 0)
                                    {
                                        cur >>= 4;
                                    }
                                    portStates.Add(new PortState((MccDaq.DigitalPortType)devtype, (ushort)cur));
                                }
                            }
                        }
                    }

                    // Checks the target's own configuration at the shifted index. Any mask other
                    // than 2 switches the whole port to input and then replays the saved sibling
                    // values with DOut.
                    eachDevCount = eachDevCount - offset;
                    m_errorInfo = m_board.DioConfig.GetConfig(eachDevCount, out configMask);
                    if (configMask != 2)
                    {
                        //Set  Configuration
                        m_errorInfo = m_board.DConfigPort(m_PortType, MccDaq.DigitalPortDirection.DigitalIn);

                        //Restore all old states
                        eachDevCount = 0;
                        for (; eachDevCount < portStates.Count; eachDevCount++)
                        {
                            PortState oldState = (PortState)portStates[eachDevCount];
                            m_errorInfo = m_board.DOut(oldState.PortType, oldState.Value);
                        }
                    }
                }
                else if(AuxHelper.IsConfigurable)
                {
                    // On the aux path the configuration check uses device index 0, and the whole
                    // aux port is switched to input when the mask is not 2.
                    m_errorInfo = m_board.DioConfig.GetConfig(0, out configMask);

                    if (configMask != 2)
                    {
                        //Set AuxPort configuration
                        m_errorInfo = m_board.DConfigPort(DigitalPortType.AuxPort, DigitalPortDirection.DigitalIn);
                    }
                }

                ushort udata_input;
                // Only this read's error code decides the outcome, because earlier m_errorInfo
                // values from the configuration calls have been overwritten.
                m_errorInfo = m_board.DIn(m_PortType, out udata_input);
                if (m_errorInfo.Value == MccDaq.ErrorInfo.ErrorCode.NoErrors)
                {
                    m_Value = udata_input;
                }
                else
                {
                    m_status = m_errorInfo.Message;
                }
            }
            catch (Exception ex)
            {
                this.m_status = ex.Message;
            }
        }

        private class PortState
        {
            public MccDaq.DigitalPortType PortType;
            public ushort Value;

            public PortState(MccDaq.DigitalPortType portType, ushort value)
            {
                PortType = portType;
                Value = value;
            }
        }

        protected override void GenerateDataEvents()
        {
            if (m_status == "No Errors")
            {
                RaiseDataReady();
            }
        }

        public event EventHandler DataReady;

        public void RaiseDataReady()
        {
            RaiseEvent(DataReady, EventSelector.OutputData);
        }
    }
}

/*
 * Writes a whole digital port as a dataflow component whose Port and Value are both input pins.
 * Each run makes sure the chosen port is set up for output, or the aux port when AuxTester reports
 * it configurable. On the regular-port path, saved values of sibling ports in the same group are
 * written back after any reconfiguration. Value is then sent with DOut. Library errors and
 * exceptions are written to m_status, and no data event is raised.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using TalroRix;
using MccDaq;

namespace TalroRix.ElmeNo
{
    [ToolboxBitmap(typeof(DOWriteByte))]
    [TypeConverter(typeof(DOWriteByteConverter))]
    public class DOWriteByte : MccDaqBase
    {
        private MccDaq.DigitalPortType m_PortType = MccDaq.DigitalPortType.FirstPortA;
        /// <summary>
        /// Value to write. It is converted with Convert.ToUInt16 at run time, so a negative value
        /// or one above 65535 throws OverflowException, which ends up in m_status.
        /// </summary>
        private object m_Value = 0;

        public DOWriteByte()
        {
            m_strHelpUrl = @"Controls\Data_Acquisition\DO_Write_Byte_component.htm";

            base.AddPin("Port", PinType.Input, PinGroup.None);
            base.AddPin("Value", PinType.Input, PinGroup.None);
        }

        [CategoryAttribute("Board Info"), DescriptionAttribute("Type of port")]
        public MccDaq.DigitalPortType Port
        {
            set { m_PortType = value; PropertySet("Port");}
            get { return m_PortType; }
        }

        [DescriptionAttribute("Byte Value to send."), TypeConverterAttribute(typeof(NumericInputConverter)),
        CategoryAttribute("Board Info")]
        public object Value
        {
            get { return m_Value; }
            set { m_Value = value; PropertySet("Value"); }
        }
        
        /// <summary>
        /// Follows the byte reader's scan with output as the target direction. A target mask other
        /// than 1 triggers DConfigPort to output, followed by replay of the saved sibling values.
        /// </summary>
        protected override void RunDaqBlock()
        {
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
                    // Group number of the target port, counted in fours from
                    // PrimaryDigitalPortType.FirstPortA, used to pick out sibling ports.
                    devPort = ((int)m_PortType - (int)MccDaq.PrimaryDigitalPortType.FirstPortA) / 4 + 1;

                    m_board.BoardConfig.GetDiNumDevs(out digitalDevs);
                    for (int i = 0; i < digitalDevs; ++i)
                    {
                        m_board.DioConfig.GetDevType(i, out devtype);

                        // After a non-configurable aux port is seen, later GetConfig and GetCurVal
                        // calls use index i - 1.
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
                                if (configMask == 1)
                                {
                                    int cur = 0;
                                    m_errorInfo = m_board.DioConfig.GetCurVal(i - offset, out cur);
                                    // A CL sibling keeps its low nibble and a CH sibling its high
                                    // nibble shifted down before the value is saved.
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

                    // Applies the aux offset to the target's device index before reading its
                    // configuration.
                    eachDevCount = eachDevCount - offset;
                    m_errorInfo = m_board.DioConfig.GetConfig(eachDevCount, out configMask);
                    if (configMask != 1)
                    {
                        //Set  Configuration
                        m_errorInfo = m_board.DConfigPort(m_PortType, MccDaq.DigitalPortDirection.DigitalOut);

                        //Restore all old states
                        eachDevCount = 0;
                        for (; eachDevCount < portStates.Count; eachDevCount++)
                        {
                            PortState oldState = (PortState)portStates[eachDevCount];
                            m_errorInfo = m_board.DOut(oldState.PortType, oldState.Value);
                        }
                    }
                }
                else if (AuxHelper.IsConfigurable)
                {
                    // The aux path checks device 0's configuration and switches the whole aux port
                    // to output when its mask is not 1.
                    m_errorInfo = m_board.DioConfig.GetConfig(0, out configMask);

                    if (configMask != 1)
                    {
                        //Set AuxPort configuration
                        m_errorInfo = m_board.DConfigPort(DigitalPortType.AuxPort, DigitalPortDirection.DigitalOut);
                    }
                }

                // Only this write's error code reaches m_status, because earlier configuration
                // results have been overwritten.
                m_errorInfo = m_board.DOut(m_PortType, Convert.ToUInt16(m_Value));
                if (m_errorInfo.Value != MccDaq.ErrorInfo.ErrorCode.NoErrors)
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


    }
}

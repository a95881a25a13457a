/*
 * Drives one digital output bit as a dataflow component whose Port, BitNumber and BitValue are all
 * input pins. Each run makes sure the target port is set up for output, or the single aux bit when
 * AuxTester reports the aux port configurable. It then writes Low for a BitValue of 0 and High for
 * anything else. Library errors and exceptions are written to m_status, and this component
 * declares no DataReady event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using TalroRix;
using MccDaq;

namespace TalroRix.ElmeNo
{
    [ToolboxBitmap(typeof(DOWriteBit))]
    [TypeConverter(typeof(DOWriteBitConverter))]
    public class DOWriteBit : MccDaqBase
    {
        private MccDaq.PrimaryDigitalPortType m_PortType = MccDaq.PrimaryDigitalPortType.FirstPortA;
        private int m_BitNumber = 0;
        /// <summary>
        /// Boxed value to write. Any object Convert.ToInt32 accepts works, and null converts to 0
        /// and so writes Low.
        /// </summary>
        private object m_BitValue = 0;

        public DOWriteBit()
        {
            m_strHelpUrl = @"Controls\Data_Acquisition\DO_Write_Bit_component.htm";

            base.AddPin("Port", PinType.Input, PinGroup.None);
            base.AddPin("BitNumber", PinType.Input, PinGroup.None);
            base.AddPin("BitValue", PinType.Input, PinGroup.None);
        }


        [CategoryAttribute("Board Info"), DescriptionAttribute("Type of port")]
        public MccDaq.PrimaryDigitalPortType Port
        {
            set { m_PortType = value; PropertySet("Port");}
            get { return m_PortType; }            
        }

        [DescriptionAttribute("Bit Number"), CategoryAttribute("Board Info")]
        public int BitNumber
        {
            set { m_BitNumber = value; PropertySet("BitNumber"); }
            get { return m_BitNumber; }
        }

        [DescriptionAttribute("Bit Value to send."), TypeConverterAttribute(typeof(SimpleObjectConverter)),
        CategoryAttribute("Board Info")]
        public object BitValue
        {
            get { return m_BitValue; }
            set { m_BitValue = value; PropertySet("BitValue"); }
        }
        
        /// <summary>
        /// Mirrors the bit reader's configuration sequence with the direction reversed. The target
        /// port is reconfigured as output when its mask is not 1. A configurable aux bit is
        /// configured when its bit in the output mask is clear.
        /// </summary>
        protected override void RunDaqBlock()
        {
            AuxTester AuxHelper = new AuxTester(m_boardNumber);
            try
            {
                MccDaq.DigitalPortType dpt=0;
                int devType;
                int configMask = 0;
                int offset = 0;
                int digitalDevs;
                int devPort;
                int currentPort;
                int eachDevCount = 0;
                System.Collections.ArrayList portStates = new System.Collections.ArrayList();

                if (m_PortType != MccDaq.PrimaryDigitalPortType.AuxPort)
                {
                    // Splits BitNumber into 24-bit devices: 18 gives device 0 and deviceBit 18,
                    // selecting FirstPortCL; 50 gives device 2 and deviceBit 2, selecting
                    // FirstPortA moved up by 8.
                    int device = m_BitNumber / 24;
                    int deviceBit = m_BitNumber - (device * 24);

                    if ((deviceBit >= 0) && (deviceBit <= 7))
                    {
                        dpt = DigitalPortType.FirstPortA;
                    }
                    else if ((deviceBit >= 8) && (deviceBit <= 15))
                    {
                        dpt = DigitalPortType.FirstPortB;
                    }
                    else if ((deviceBit >= 16) && (deviceBit <= 19))
                    {
                        dpt = DigitalPortType.FirstPortCL;
                    }
                    else
                    {
                        dpt = DigitalPortType.FirstPortCH;
                    }

                    // Moves to the device's own set of four port types, then numbers that group so
                    // sibling ports in it can be matched.
                    dpt = dpt + (device * 4);
                    devPort = ((int)dpt - (int)MccDaq.PrimaryDigitalPortType.FirstPortA) / 4 + 1;

                    m_board.BoardConfig.GetDiNumDevs(out digitalDevs);

                    for (int i = 0; i < digitalDevs; ++i)
                    {
                        m_board.DioConfig.GetDevType(i, out devType);

                        // A non-configurable aux port shifts the config index down by one for
                        // every device scanned after it.
                        if (devType == ((int)MccDaq.DigitalPortType.AuxPort) && !AuxHelper.IsConfigurable)
                        {
                            offset = 1;
                        }
                        if (devType == ((int)dpt))
                        {
                            eachDevCount = i;
                        }
                        else if (devType > ((int)MccDaq.DigitalPortType.AuxPort))
                        {
                            currentPort = (devType - (int)MccDaq.PrimaryDigitalPortType.FirstPortA) / 4 + 1;

                            if (currentPort == devPort)
                            {
                                // Siblings with mask 1 have their current value saved so it can be
                                // written back after DConfigPort. CL and CH values are reduced to
                                // a nibble first.
                                m_errorInfo = m_board.DioConfig.GetConfig(i - offset, out configMask);
                                if (configMask == 1)
                                {
                                    int cur = 0;
                                    m_errorInfo = m_board.DioConfig.GetCurVal(i - offset, out cur);
                                    if ((devType - (int)MccDaq.PrimaryDigitalPortType.FirstPortCL) % 4 == 0)
                                    {
                                        cur &= 0x0F;
                                    }
                                    if ((devType - (int)MccDaq.PrimaryDigitalPortType.FirstPortCH) % 4 == 0)
                                    {
                                        cur >>= 4;
                                    }
                                    portStates.Add(new PortState((MccDaq.DigitalPortType)devType, (ushort)cur));
                                }
                            }
                        }
                    }

                    eachDevCount = eachDevCount - offset;
                    m_errorInfo = m_board.DioConfig.GetConfig(eachDevCount, out configMask);
                    // The direction check is inverted relative to the readers: a target mask other
                    // than 1 triggers reconfiguration to output.
                    if (configMask != 1)
                    {
                        //Set  Configuration
                        m_errorInfo = m_board.DConfigPort(dpt, MccDaq.DigitalPortDirection.DigitalOut);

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
                    m_errorInfo = m_board.DioConfig.GetDOutMask(0, out configMask);
                    // Only the low five bits of the shift count are used. A clear bit in the
                    // output mask configures that aux bit for output.
                    int bitmask = configMask & (1<<m_BitNumber);

                    if (bitmask == 0)
                    {
                        m_errorInfo = m_board.DConfigBit(DigitalPortType.AuxPort, m_BitNumber, DigitalPortDirection.DigitalOut);
                    }
                }

                // A non-numeric string throws here and the catch records the message in m_status,
                // so no bit is written.
                int bitValue = Convert.ToInt32(m_BitValue);
                if (bitValue == 0)
                {
                    // The write targets Port with the full BitNumber; dpt was used only to
                    // configure the port.
                    m_errorInfo = m_board.DBitOut(m_PortType, m_BitNumber, MccDaq.DigitalLogicState.Low);
                }
                else
                {
                    m_errorInfo = m_board.DBitOut(m_PortType, m_BitNumber, MccDaq.DigitalLogicState.High);
                }

                // Only DBitOut's error code is checked, because configuration results stored
                // earlier are overwritten before this point.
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
        /// <summary>
        /// Saved sibling type and value, used only within one RunDaqBlock call.
        /// </summary>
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

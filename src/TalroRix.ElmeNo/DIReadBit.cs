/*
 * Reads one digital input bit as a dataflow component with Port and BitNumber input pins and a
 * BitValue output pin. Each run first makes sure the target port, or the single aux bit, is set up
 * as input. It uses AuxTester to learn whether the aux port is configurable, then reads the bit
 * and stores 0 or 1 in BitValue. Library errors and thrown exceptions are written to m_status.
 * GenerateDataEvents raises DataReady only when that status still reads "No Errors".
 */
using System;
using System.Drawing;
using System.ComponentModel;
using TalroRix;
using MccDaq;

namespace TalroRix.ElmeNo
{
    [ToolboxBitmap(typeof(DIReadBit))]
    [TypeConverter(typeof(DIReadBitConverter))]
    public class DIReadBit : MccDaqBase
    {
        private MccDaq.PrimaryDigitalPortType m_PortType = MccDaq.PrimaryDigitalPortType.FirstPortA;
        private int m_BitNumber = 0;
        /// <summary>
        /// Holds the last bit read. It starts as false, becomes a boxed int after a good read, and
        /// keeps its old value when a read fails.
        /// </summary>
        private object m_BitValue = false;


        public DIReadBit()
        {
            m_strHelpUrl = @"Controls\Data_Acquisition\DI_Read_Bit_component.htm";

            base.AddPin("Port", PinType.Input, PinGroup.None);
            base.AddPin("BitNumber", PinType.Input, PinGroup.None);
            base.AddPin("BitValue", PinType.Output, PinGroup.ResponseDependent);
        }


        [CategoryAttribute("Board Info"), DescriptionAttribute("Type of port")]
        public MccDaq.PrimaryDigitalPortType Port
        {
            set { m_PortType = value; PropertySet("Port"); }   
            get { return m_PortType; }
        }

        [DescriptionAttribute("Bit Number"), CategoryAttribute("Board Info")]
        public int BitNumber
        {
            set { m_BitNumber = value; PropertySet("BitNumber"); }
            get { return m_BitNumber; }
        }

        [Browsable(false)]
        public object BitValue
        {
            set { m_BitValue = value; }
            get { return m_BitValue; }
        }

        /// <summary>
        /// For a non-aux port the method finds the target's device and port group. It saves the
        /// values of sibling ports whose GetConfig mask is 1, switches the port to input if its
        /// mask is not 2, and writes the saved values back. For a configurable aux port it
        /// configures just the one bit. Only the DBitIn result decides between storing a value and
        /// setting m_status.
        /// </summary>
        protected override void RunDaqBlock()
        {
            // Built before the try, so an exception thrown by its board probe is not caught here.
            AuxTester AuxHelper = new AuxTester(m_boardNumber);
            try
            {
                MccDaq.DigitalPortType dpt;
                MccDaq.DigitalLogicState dln;
                int digitalDevs;
                int configMask = 0;
                int offset = 0;
                int devtype;
                int devPort;
                int currentPort;
                int eachDevCount = 0;
                System.Collections.ArrayList portStates = new System.Collections.ArrayList();

                if (m_PortType != MccDaq.PrimaryDigitalPortType.AuxPort)
                {
                    // BitNumber is split into 24-bit devices: 37 gives device 1 and deviceBit 13,
                    // which falls in the FirstPortB range below.
                    int device = m_BitNumber / 24;
                    int deviceBit = m_BitNumber - (device * 24);
               
                    // Ranges 0–7, 8–15 and 16–19 pick A, B and CL, and anything else picks CH. A
                    // negative BitNumber yields a negative deviceBit and so also falls through to
                    // CH.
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

                    // Each device spans four port types, so device 1 moves the chosen type up by
                    // 4. devPort then numbers groups of four counted from
                    // PrimaryDigitalPortType.FirstPortA: offsets 0–3 give 1 and 4–7 give 2.
                    dpt = dpt + (device * 4);
                    devPort = ((int)dpt - (int)MccDaq.PrimaryDigitalPortType.FirstPortA) / 4 + 1;

                    m_board.BoardConfig.GetDiNumDevs(out digitalDevs);
                    for (int i = 0; i < digitalDevs; ++i)
                    {
                        m_board.DioConfig.GetDevType(i, out devtype);
                        // Once a non-configurable aux port has been seen, GetConfig and GetCurVal
                        // take i - offset rather than i for the rest of the scan.
                        if (devtype == ((int)MccDaq.DigitalPortType.AuxPort) && !AuxHelper.IsConfigurable)
                        {
                            offset = 1;
                        }
                        // Records the device index of the target port. Other types above AuxPort
                        // in the same four-type group are candidates for having their values
                        // saved.
                        if (devtype == ((int)dpt))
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
                                    // A CL type keeps only its low nibble and a CH type has its
                                    // high nibble shifted down, so 0xA5 is saved as 0x05 or 0x0A.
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

                    // The aux offset is applied to the target's index before its own configuration
                    // is checked. A mask other than 2 triggers reconfiguration to input.
                    eachDevCount = eachDevCount - offset;
                    m_errorInfo = m_board.DioConfig.GetConfig(eachDevCount, out configMask);
                    if (configMask != 2)
                    {
                        //Set  Configuration
                        m_errorInfo = m_board.DConfigPort(dpt, MccDaq.DigitalPortDirection.DigitalIn);

                        //Restore all old states
                        eachDevCount = 0;
                        // Writes each saved sibling value back with DOut after DConfigPort, in the
                        // order the values were collected.
                        for (; eachDevCount < portStates.Count; eachDevCount++)
                        {
                            PortState oldState = (PortState)portStates[eachDevCount];
                            m_errorInfo = m_board.DOut(oldState.PortType, oldState.Value);
                        }
                    }
                }
                else if (AuxHelper.IsConfigurable)
                {
                    //Need to check Input mask to determine configuration
                    m_errorInfo = m_board.DioConfig.GetDInMask(0, out configMask);
                    // C# uses only the low five bits of the shift count, so BitNumber 33 tests bit
                    // 1. A clear bit in the input mask causes that bit to be configured as input.
                    int bitmask = configMask & (1 << m_BitNumber);

                    if (bitmask == 0)
                    {
                        //Set AuxPort configuration
                        m_errorInfo = m_board.DConfigBit(DigitalPortType.AuxPort, m_BitNumber, DigitalPortDirection.DigitalIn);
                    }
                }

                // The read uses the Port property and the full BitNumber, not the dpt computed
                // above, which served only the configuration step.
                m_errorInfo = m_board.DBitIn(m_PortType, m_BitNumber, out dln);
                if (m_errorInfo.Value == MccDaq.ErrorInfo.ErrorCode.NoErrors)
                {
                    // The logic state is converted to an int, giving 0 or 1 as the output value.
                    m_BitValue = Convert.ToInt32(dln);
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

        /// <summary>
        /// Snapshot of one sibling port's type and value, held between the read before
        /// reconfiguration and the write back after it.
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

        protected override void GenerateDataEvents()
        {
            // Compares m_status to an exact literal, so any message written by RunDaqBlock
            // suppresses the event.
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

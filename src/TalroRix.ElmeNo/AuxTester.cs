/*
 * Probes a board's digital devices through MccDaq to learn whether one of them is an aux port and
 * whether each one reports a usable configuration. The constructor runs the probe once. Changing
 * BoardNumber to a different value runs it again, so the two flags describe the last probe unless
 * a caller overwrites them through their setters. The DI/DO components build one per run and read
 * IsConfigurable to decide how to treat the aux port and the device indexes.
 */
namespace TalroRix.ElmeNo
{
    public class AuxTester
    {
        private int m_boardNumber;
        private bool m_hasAuxPort;
        private bool m_isConfigurable;

        public AuxTester(int bdnum)
        {
            m_hasAuxPort = false;
            m_isConfigurable = false;
            m_boardNumber = bdnum;
            TestConfigurability();
        }

        public bool IsConfigurable
        {
            get { return m_isConfigurable; }
            set { m_isConfigurable = value; }
        }

        public bool HasAuxPort
        {
            get { return m_hasAuxPort; }
            set { m_hasAuxPort = value; }
        }

        public int BoardNumber
        {
            get { return m_boardNumber; }
            set
            {
                if (value != m_boardNumber)
                {
                    m_boardNumber = value;
                    TestConfigurability();
                }
            }
        }

        /// <summary>
        /// Starts from no aux port and configurable, then lets any device clear configurability.
        /// With zero devices it returns true and reports no aux port.
        /// </summary>
        public bool TestConfigurability()
        {
            int digitalDevs;
            int devtype;
            int configMask;
            MccDaq.MccBoard board = new MccDaq.MccBoard(m_boardNumber);
            board.BoardConfig.GetDiNumDevs(out digitalDevs);
            m_hasAuxPort = false;
            m_isConfigurable = true;
            for (int i = 0; i < digitalDevs; ++i)
            {
                board.DioConfig.GetDevType(i, out devtype);
                if (devtype == ((int)MccDaq.DigitalPortType.AuxPort))
                {
                    m_hasAuxPort = true;
                }
                MccDaq.ErrorInfo error = board.DioConfig.GetConfig(i, out configMask);
                // A failed GetConfig or a mask of 0 on any single device marks the whole board as
                // not configurable.
                if (error.Value != MccDaq.ErrorInfo.ErrorCode.NoErrors || configMask == 0)
                {
                    m_isConfigurable = false;
                }
            }
            return m_isConfigurable;
        }
    }
}

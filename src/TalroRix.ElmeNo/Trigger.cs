using System;
using System.ComponentModel;

namespace TalroRix.ElmeNo
{
    /// <summary>
    /// External trigger settings for a scan. Defaults are triggering off, the first trigger type
    /// and both thresholds at 0, in engineering units.
    /// </summary>
    class Trigger
    {
        private bool enabled;
        private MccDaq.TriggerType type;
        private decimal lowThreshold;
        private decimal highThreshold;
        private DataFormat dataFormat;

        public Trigger()
        {
            enabled = false;
            type = 0;
            lowThreshold = 0;
            highThreshold = 0;
            dataFormat = DataFormat.EngineeringUnits;
        }

        [
        Category("Settings"),
        Description("Enables/Disables external triggering")
        ]
        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        [
        Category("Settings"),
        Description("The trigger type")
        ]
        public MccDaq.TriggerType Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        [
        Category("Settings"),
        Description("The low trigger threshold")
        ]
        public decimal LowThreshold
        {
            get
            {
                return lowThreshold;
            }

            set
            {
                lowThreshold = value;
            }
        }

        [
        Category("Settings"),
        Description("The high trigger threshold")
        ]
        public decimal HighThreshold
        {
            get
            {
                return highThreshold;
            }

            set
            {
                highThreshold = value;
            }
        }

        [
        Category("Settings"),
        Description("Data format of the thresholds")
        ]
        public DataFormat DataFormat
        {
            get
            {
                return dataFormat;
            }

            set
            {
                dataFormat = value;
            }
        }

    }
}

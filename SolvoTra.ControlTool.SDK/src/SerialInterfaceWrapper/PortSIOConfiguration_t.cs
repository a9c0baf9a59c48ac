/*
 * Holds a port's digital input and output settings as five enum properties and compares instances
 * by those five values. The default constructor gives the same values as the shared Default
 * instance, and NotApplicable sets every setting to NOT_APPLICABLE.
 */
using System;
using SolvoTra.SerialInterface;

namespace SolvoTra.SerialInterfaceWrapper
{
    /// <summary>
    /// Contains the configuration settings of a ports digital input and output
    /// </summary>
    [Serializable]
    public class PortSIOConfiguration_t
    {
        public E_DI_THRESHOLD_t DigitalInputThreshold { get; set; }

        public E_DI_CURRENT_STRENGTH_t DigitalInputCurrentStrength { get; set; }

        public E_DI_MODE_t DigitalInputMode { get; set; }

        public E_DO_MODE_t DigitalOutputMode { get; set; }

        public E_DO_SLOPE_t DigitalOutputSlope { get; set; }

        public override bool Equals(
            object obj)
        {
            if (obj == null)
                return (false);

            // Needs an exact type match, so an instance of a derived class never equals this one
            // even when all five values agree.
            if (obj.GetType() != typeof(PortSIOConfiguration_t))
                return (false);

            PortSIOConfiguration_t other = (PortSIOConfiguration_t)obj;

            // Equal only when all five settings match; Default and a new PortSIOConfiguration_t()
            // are equal even though they are different objects.
            return this.DigitalInputCurrentStrength == other.DigitalInputCurrentStrength &&
                   this.DigitalInputThreshold == other.DigitalInputThreshold &&
                   this.DigitalInputMode == other.DigitalInputMode &&
                   this.DigitalOutputMode == other.DigitalOutputMode &&
                   this.DigitalOutputSlope == other.DigitalOutputSlope;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Sets the same five values as Default, so a new instance starts out equal to it.
        /// </summary>
        public PortSIOConfiguration_t()
        {
            this.DigitalInputThreshold = E_DI_THRESHOLD_t.TYPE_1;
            this.DigitalInputCurrentStrength = E_DI_CURRENT_STRENGTH_t.HIGH;
            this.DigitalInputMode = E_DI_MODE_t.FLOATING;
            this.DigitalOutputMode = E_DO_MODE_t.NPN;
            this.DigitalOutputSlope = E_DO_SLOPE_t.SLOW;
        }

        public PortSIOConfiguration_t(E_DI_THRESHOLD_t digitalInputThreshold, E_DI_CURRENT_STRENGTH_t digitalInputCurrentStrength, E_DI_MODE_t diMode, E_DO_MODE_t doMode, E_DO_SLOPE_t doSlope)
        {
            this.DigitalInputThreshold = digitalInputThreshold;
            this.DigitalInputCurrentStrength = digitalInputCurrentStrength;
            this.DigitalInputMode = diMode;
            this.DigitalOutputMode = doMode;
            this.DigitalOutputSlope = doSlope;
        }

        /// <summary>
        /// readonly fixes only the reference. The properties keep public setters, so assigning
        /// Default.DigitalOutputMode would change the object that every user of Default sees.
        /// </summary>
        public static readonly PortSIOConfiguration_t Default = new PortSIOConfiguration_t {
            DigitalInputCurrentStrength = E_DI_CURRENT_STRENGTH_t.HIGH, 
            DigitalInputMode = E_DI_MODE_t.FLOATING, 
            DigitalInputThreshold = E_DI_THRESHOLD_t.TYPE_1, 
            DigitalOutputMode = E_DO_MODE_t.NPN, 
            DigitalOutputSlope = E_DO_SLOPE_t.SLOW 
        };

        /// <summary>
        /// Every setting is NOT_APPLICABLE, so Equals tells this instance apart from Default on all
        /// five properties.
        /// </summary>
        public static readonly PortSIOConfiguration_t NotApplicable = new PortSIOConfiguration_t
        {
            DigitalInputCurrentStrength = E_DI_CURRENT_STRENGTH_t.NOT_APPLICABLE,
            DigitalInputMode = E_DI_MODE_t.NOT_APPLICABLE,
            DigitalInputThreshold = E_DI_THRESHOLD_t.NOT_APPLICABLE,
            DigitalOutputMode = E_DO_MODE_t.NOT_APPLICABLE,
            DigitalOutputSlope = E_DO_SLOPE_t.NOT_APPLICABLE
        };
    }
}

using System;
using SmartFrame.Modules.HW.Helper.Ethernet;

namespace SmartFrame.Modules.HW.Helper
{
    public static class GlobalFcts
    {
        #region Public functions
        /// <summary>
        /// Frequency convert function
        /// </summary>
        /// <param name="frequencySetting">Frequency value</param>
        /// <param name="frequencySettingSuffix">Suffix of the frequency value</param>
        /// <param name="desiredFrequencySuffix">Desired suffix of the given frequency value</param>
        public static float ConvertFrequency(float frequencySetting, FrequencyEnum frequencySettingSuffix, FrequencyEnum desiredFrequencySuffix)
        {
            // The enum values act as scale factors, and the operations run left to right in float.
            // For example, with a source factor of 1000000 and a target factor of 1000, 2.5
            // becomes 2500.
            return frequencySetting * (int)frequencySettingSuffix / (int)desiredFrequencySuffix;
        }

        /// <summary>
        /// Voltage convert function
        /// </summary>
        /// <param name="amplitudeSetting">Voltage value</param>
        /// <param name="amplitudeSettingSuffix">Suffix of the voltage value</param>
        /// <param name="desiredAmplitudeSuffix">Desired suffix of the given voltage value</param>
        public static float ConvertAmplitude(float amplitudeSetting, AmplitudeEnum amplitudeSettingSuffix, AmplitudeEnum desiredAmplitudeSuffix)
        {
            // default return value
            float returnValue = amplitudeSetting;
            
            // differenziate here between power and voltage values because of the nonlinearity in dB determination
            if (amplitudeSettingSuffix == AmplitudeEnum.dBm || amplitudeSettingSuffix == AmplitudeEnum.dBW)
            {
                // due to discrimination of the different levels we have to add 30 dB in case that order is dBW
                if (amplitudeSettingSuffix == AmplitudeEnum.dBW)
                    returnValue += 30;

                // process Leistung
                switch (desiredAmplitudeSuffix)
                {
                    case AmplitudeEnum.dBW:
                        // dBW is dBm minus 30, so 30 dBm becomes 0 dBW.
                        returnValue -= 30;
                        break;
                    case AmplitudeEnum.mW:
                        // dBm to mW is 10^(dBm/10). For example, 20 dBm gives 100 mW and 0.1 W.
                        returnValue = (float)(Math.Pow(10, returnValue / 10));
                        break;
                    case AmplitudeEnum.W:
                        returnValue = (float)Math.Pow(10, returnValue / 10) / 1000;
                        break;
                    // A target not listed here returns the input value unchanged.
                    default:
                        break;
                }
            }
            else if (amplitudeSettingSuffix == AmplitudeEnum.W || amplitudeSettingSuffix == AmplitudeEnum.mW)
            {
                if (amplitudeSettingSuffix == AmplitudeEnum.W)
                    returnValue *= 1000;

                // process Voltage
                switch (desiredAmplitudeSuffix)
                {
                    case AmplitudeEnum.dBm:
                        // Log10 of 0 gives negative infinity and of a negative value gives NaN, so
                        // only positive powers give finite results.
                        returnValue = System.Convert.ToSingle(10 * Math.Log10(returnValue));
                        break;
                    case AmplitudeEnum.dBW:
                        returnValue = System.Convert.ToSingle(10 * Math.Log10(returnValue)) - 30;
                        break;
                    case AmplitudeEnum.W:
                        returnValue /= 1000;
                        break;
                    default:
                        break;
                }
            }

            return returnValue;
        }
        #endregion
    }
}

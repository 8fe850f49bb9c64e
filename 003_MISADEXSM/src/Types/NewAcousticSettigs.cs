/*
 * A settings holder whose constructor sets the same default values as AcousticSettings. The
 * difference is that pressure, temperature and humidity move into a nested AmbientSettings object,
 * and all members are public fields instead of properties.
 */
using System;

namespace MISADEX.SM.Types
{
    public class NewAcousticSettings
    {
        public NewAcousticSettings()
        {
            airAbsorption = false;
            // Each new instance gets its own AmbientSettings with its defaults, so ambientSettings
            // is not null until something assigns null to it.
            ambientSettings = new AmbientSettings();
            transitionFrequency = 400;
            transitionWidth = .5;
            visualizationBand = new double[] { 707, 1414 };
            resolution = 24;
        }

        public AmbientSettings ambientSettings;
        public bool airAbsorption;
        public double transitionFrequency;
        public double transitionWidth;
        public double[] visualizationBand;
        public UInt16 resolution;
    }

    public class AmbientSettings
    {
        public AmbientSettings()
        {
            pressure = 101.325;
            temperature = 20;
            humidity = 60;
        }

        public double temperature;
        public double humidity;
        public double pressure;
    }
}

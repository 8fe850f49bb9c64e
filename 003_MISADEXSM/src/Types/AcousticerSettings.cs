/*
 * Two settings holders whose constructors set defaults. AcousticSettings keeps ambient and
 * calculation parameters as properties, derives a Fahrenheit temperature, and starts its cluster
 * and point-source settings lists empty rather than null. AutosplayEnvironmentSettings holds two
 * thresholds and a step, all set in its constructor.
 */
using System;
using System.Collections.Generic;

namespace MISADEX.SM.Types
{
    public class AcousticSettings
    {
        public AcousticSettings()
        {
            AirAbsorption = false;
            Pressure = 101.325;
            Temperature = 20;
            Humidity = 60;
            FTrans = 400;
            TransWidth = .5;
            // Every instance gets its own two-element Visband array, so changing one instance's
            // array leaves the others as they were.
            Visband = new double[] { 707, 1414 };
            Resolution = 24;
        }

        public double Temperature { get; set; }
        public double Humidity { get; set; }
        public double Pressure { get; set; }
        public bool AirAbsorption { get; set; }
        public double FTrans { get; set; }
        public double TransWidth { get; set; }
        public double[] Visband { get; set; }
        public UInt16 Resolution { get; set; }

        // The listener a quick map is computed for, and the sources of the map (filled by the map calculations).
        public double[] AdditionalEarAngles { get; set; } = new double[0];
        public double DiffractionMetersPerRadian { get; set; }
        public UInt16 DiffractionMode { get; set; }
        /// <summary>
        /// Computed on each read, with no setter. It evaluates as (Temperature*9)/5+32, and because
        /// the product is double there is no integer division. The default of 20 gives 20*9/5+32 =
        /// 68.
        /// </summary>
        public double TemperatureInFahrenheit => Temperature * 9 / 5 + 32;
        /// <summary>
        /// These lists start empty so callers can add entries without checking for null, but their
        /// public setters can still replace them with null.
        /// </summary>
        public List<SmartClusterSettings> SmartClusterSettings { get; set; } = new List<SmartClusterSettings>();
        public List<SubWClusterSettings> SubWClusterSettings { get; set; } = new List<SubWClusterSettings>();
        public List<PointSourcesSettings> PointSourcesSettings { get; set; } = new List<PointSourcesSettings>();
    }

    public class AutosplayEnvironmentSettings 
    {
        public AutosplayEnvironmentSettings()
        {
            // Defaults apply to each new instance. The fields stay public and writable.
            distanceDiffirenceThreshold = 3;
            heightDifferenceThreshold = 2;
            mainFrameStep = 0.1;
        }
        public double distanceDiffirenceThreshold;
        public double heightDifferenceThreshold;
        public double mainFrameStep;
    }
}

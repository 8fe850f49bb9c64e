/*
 * Holds the plain data types and fixed settings used by an array-angle optimization. None of the
 * types here run the optimization itself. The static parameter class mixes get-only constants with
 * settable properties. Values written to those setters are process-wide and seen by every later
 * reader until they are overwritten. ArraySolution.Clone gives a copy whose splay array can be
 * changed apart from its source, and GetRow copies one row of a two-dimensional array out into a
 * plain array.
 */
using System.Collections.Concurrent;
using MISADEX.SM;
using MISADEX.CR.CPL;
using MISADEX.CR.CPL.Types;
using MISADEX.SM.Types;
using Newtonsoft.Json;
using MISADEX.AE.Types.Responses;

namespace MISADEX.AE
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Reads the given row across every column: for a 3x4 matrix and row 1 it returns a new
        /// length-4 array holding matrix[1,0] through matrix[1,3]. A row outside 0 to
        /// GetLength(0)-1 throws IndexOutOfRangeException on the first read. A matrix with zero
        /// columns returns an empty array without ever checking the row.
        /// </summary>
        public static double[] GetRow(this double[,] matrix, int row)
        {
            var columns = matrix.GetLength(1);
            // A fresh array is filled, so changing the result never alters the matrix.
            var result = new double[columns];
            for (var i = 0; i < columns; i++)
            {
                result[i] = matrix[row, i];
            }
            return result;
        }
    }

    /// <summary>
    /// Three-coordinate point with no validation; all members start at zero.
    /// </summary>
    public class PointXYZ
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// Two-value point pairing D with Z, used below for field points and the array origin.
    /// </summary>
    public class PointDZ
    {
        public double D { get; set; }
        public double Z { get; set; }
    }

    public class ArraySolution
    {
        public double TiltAngle { get; set; }
        public double[] SplayAngles { get; set; }
        public double Fitness { get; set; }

        /// <summary>
        /// Array.Clone on a double array copies the values, so perturbing the copy's splay angles
        /// leaves the original untouched. A null SplayAngles throws NullReferenceException here.
        /// </summary>
        public ArraySolution Clone() => new ArraySolution
        {
            TiltAngle = TiltAngle,
            SplayAngles = (double[])SplayAngles.Clone(),
            Fitness = Fitness
        };
    }

    /// <summary>
    /// Plain record of one objective evaluation with no logic; nothing is checked, so any of its
    /// arrays may be null.
    /// </summary>
    public class AutosplayOptimizationObjectiveTracing
    {
        public int stepNumber { get; set; }
        public int numberOfFreqResponseCalls { get; set; }
        public PointXYZ[] points { get; set; }
        public double[] splOverDistance { get; set; }
        public double averageLevelOverDistance { get; set; }
        public double averageFrequencyResponseVariance { get; set; }
        public double lodSmd { get; set; }
        public double[] lodTarget { get; set; }
        public double dBLoss { get; set; }
        public double weightedObjective { get; set; }
        public PointDZ[] fieldPointsDZ { get; set; }
        public PointDZ arrayOriginDZ { get; set; }
        public double[] distanceToCluster { get; set; }
    }

    public static class AutosplayOptimizationParameters
    {
        /// <summary>
        /// Fixed ascending list from about 507 to about 10226. The get-only property hands every
        /// caller the same array instance, so writing to an element changes it for all readers.
        /// </summary>
        public static double[] Frequencies { get; } = { 507.2699, 522.134, 537.4337, 553.1817, 569.3912, 586.0756, 603.249, 620.9255, 639.12, 657.8477, 677.124, 696.9653, 717.3879, 738.409, 760.046, 782.3171, 805.2407, 828.8361, 853.1229, 878.1213, 903.8522, 930.337, 957.598, 985.6578, 1014.54, 1044.268, 1074.867, 1106.363, 1138.782, 1172.151, 1206.498, 1241.851, 1278.24, 1315.695, 1354.248, 1393.931, 1434.776, 1476.818, 1520.092, 1564.634, 1610.481, 1657.672, 1706.246, 1756.243, 1807.704, 1860.674, 1915.196, 1971.316, 2029.079, 2088.536, 2149.735, 2212.727, 2277.565, 2344.302, 2412.996, 2483.702, 2556.48, 2631.391, 2708.496, 2787.861, 2869.552, 2953.636, 3040.184, 3129.268, 3220.963, 3315.344, 3412.491, 3512.485, 3615.409, 3721.348, 3830.392, 3942.631, 4058.159, 4177.072, 4299.47, 4425.454, 4555.129, 4688.605, 4825.992, 4967.404, 5112.96, 5262.781, 5416.992, 5575.722, 5739.104, 5907.272, 6080.368, 6258.537, 6441.926, 6630.688, 6824.983, 7024.97, 7230.817, 7442.696, 7660.784, 7885.262, 8116.318, 8354.145, 8598.939, 8850.907, 9110.259, 9377.21, 9651.983, 9934.808, 10225.92 };
        public static int NumLoopsForPivotPoints { get; } = 5;
        public static double StretchFactorInitial { get; } = 1;
        /// <summary>
        /// Unlike the get-only constants around them, this property and the two zone factors below
        /// have setters over static state that starts at zero. That state is shared by all threads
        /// with no locking.
        /// </summary>
        public static double StretchFactorOptimized { get; set;} = 0;
        public static double StretchFactorZone1Optimized { get; set;} = 0;
        public static double StretchFactorZone2Optimized { get; set;} = 0;
        public static double InitialStep { get; } = 0.1;
        public static double MinStep { get; } = 0.001;
        public static bool FixFreqRespOutliers { get; } = false;
        public static double Step2Tolerance { get; } = 0.0005;
        public static double Step2H { get; } = 0.1;
        public static double GradEps { get; } = 0.001;
        public static double AlphaTop { get; } = 0.1;
        public static double ImprovementThreshold { get; } = 1e-6;
        public static double AlphaInitial { get; } = 0.5;
        /// <summary>
        /// Also settable static state starting at zero, kept apart from the constant AlphaInitial
        /// above it.
        /// </summary>
        public static double AlphaOptimized { get; set;} = 0;
        public static double lrMulti { get; } = 2;
        public static double Step3Tolerance { get; } = 0.05;
        public static double Step3H { get; } = 0.1;
        /// <summary>
        /// Two-element lower and upper bound, 3000 and 8000. As with Frequencies, one shared array
        /// instance is returned.
        /// </summary>
        public static double[] AvoidSPLCalculationBand { get; } = { 3000, 8000 };
        public static double AvoidTargetReductiondB { get; } = 6.0;
        public static double AvoidNormalObjectiveAllowance { get; } = 0.05;
        public static int AvoidOptimizationMaxPasses { get; } = 5;
        public static double AvoidSplayTargetStepDegrees { get; } = 0.5;
    }

    /// <summary>
    /// Every member starts at its default, null for arrays and objects and zero for numbers, until
    /// something assigns it.
    /// </summary>
    public class AutosplayOptimizationResult
    {
        public MISADEX.SM.Types.SmartClusterSettings array { get; set; }
        public double[] Angles { get; set; }
        public double StretchFactor { get; set; }
        public double StretchFactorZone1 { get; set; }
        public double StretchFactorZone2 { get; set; }
        public int Zone1SpeakerCount { get; set; }
        public int Zone2SpeakerCount { get; set; }
        public double[] SplayAnglesStep1 { get; set; }
        public double[] SplayAnglesStep2 { get; set; }
        public double ObjectiveFunctionValueStep1 { get; set; }
        public double ObjectiveFunctionValueStep2 { get; set; }
        public double ObjectiveFunctionValueStep3 { get; set; }
        public int IterationsStep1 { get; set; }
        public int IterationsStep2 { get; set; }
        public int IterationsStep3 { get; set; }
        public int NumCallsStep1 { get; set; }
        public long TimeCallsStep1 { get; set; }
        public int NumCallsStep2 { get; set; }
        public long TimeCallsStep2 { get; set; }
        public int NumCallsStep3 { get; set; }
        public long TimeCallsStep3 { get; set; }
        public long AvgTimePerCall { get; set; }
        public double[] SpeakerGain { get; set; }
        public double[] NormalizedSpeakerGain { get; set; }
        public MISADEX.AE.Types.Responses.FrequencyResponseData FrequencyResponseStep1 { get; set; }
        public MISADEX.AE.Types.Responses.FrequencyResponseData FrequencyResponseStep2 { get; set; }
        public MISADEX.AE.Types.Responses.FrequencyResponseData FrequencyResponseStep3 { get; set; }
        public PointXYZ[] fieldPoints { get; set; }
        public PointDZ[] fieldPointsDZ { get; set; }
        public PointDZ arrayOriginDZ { get; set; }
        public double[] distanceToCluster { get; set; }
    }

    public class AutosplayOptimizationResultStep2
    {
        /// <summary>
        /// Two-dimensional, so a single row is pulled out with the GetRow extension above.
        /// </summary>
        public double[,] ArrayAngles { get; set; }
        public double[] ObjAngles { get; set; }
        public double[] AngleErr { get; set; }
        public int Iterations { get; set; }
    }
}

/// <summary>
/// Declared after the namespace closes, so this class and Point3DWithAvoid are in the global
/// namespace and need no using directive.
/// </summary>
public class DecayData
{
    public double decay { get; set; }
    public double distance { get; set; }
}

/// <summary>
/// Lowercase point that also carries a bool avoid flag, false by default.
/// </summary>
public class Point3DWithAvoid
{
    public double x { get; set; }
    public double y { get; set; }
    public double z { get; set; }
    public bool avoid { get; set; }
}

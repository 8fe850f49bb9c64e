/*
 * Reads the native Solvitra display configuration once, in the constructor, into managed copies:
 * an array of displays with their own outputs, a flat array of outputs with their mode lists, and
 * two lists filled by enumerating output info and sub-output info. The API is initialized,
 * queried, its config released and the API shut down before the constructor returns, so the public
 * methods work only on those copies. GetDesktopInfo turns display and output bounds into a
 * DesktopInfo with non-negative coordinates plus the console offsets, using GetSubOutputMonitors
 * to split outputs. GetModes and GetOutputLayouts build choice strings from outputs that pass
 * IsOutputInsideWall, which decides once, lazily, whether the adapter check applies at all.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using DesktopInfo = NorreTra.Common.DesktopInfo;

using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.VideowallController.SolvitraAPI {
  /// <summary>
  /// Each instance is a snapshot of the configuration at construction time; nothing here re-reads
  /// the native state, so a changed setup needs a new instance.
  /// </summary>
  public class SolvitraAPIPDOutputs {

    /// <summary>
    /// Set only at the very end of a constructor run that did not throw, and true only when at
    /// least one display was read; it does not look at outputs or the enumerated info.
    /// </summary>
    public bool SuccessfullyInitialized;

    /// <summary>
    /// One entry per configured display, each holding copies of its own outputs read through that
    /// display's pointer array; only the current Mode of those outputs is copied, never the full
    /// mode list.
    /// </summary>
    SolvitraPDDisplayConfig[] displays;
    /// <summary>
    /// Flat copy of the config's output array; this is the only place Modes is filled, which is why
    /// GetModes and HasAConsole iterate this array and not the per-display outputs.
    /// </summary>
    SolvitraPDOutputConfig[] outputs;

    /// <summary>
    /// Both lists are filled by the enumeration loops in the constructor and are read only by
    /// GetSubOutputMonitors.
    /// </summary>
    List<SolvitraPDOutputInfo> outputInfos;
    List<SolvitraPDSubOutputInfo> subOutputInfos;

    /// <summary>
    /// Cached result of IsMatroxCSeriesDisplayWall; displayWasChecked makes that scan run at most
    /// once, on the first IsOutputInsideWall call.
    /// </summary>
    bool isSolvitraDisplay;
    bool displayWasChecked;

    /// <summary>
    /// Added to every X, Y and output coordinate that GetDesktopInfo produces; both default to 0
    /// and must be set before that call to take effect.
    /// </summary>
    public int ConsoleOffsetX;
    public int ConsoleOffsetY;

    /// <summary>
    /// The native calls must run in this order: initialize, get config, copy, release config,
    /// enumerate output and sub-output info, shut down. Initialize and config failures throw;
    /// release and shutdown failures are only logged.
    /// </summary>
    public unsafe SolvitraAPIPDOutputs() {

      outputInfos = new List<SolvitraPDOutputInfo>();
      subOutputInfos = new List<SolvitraPDSubOutputInfo>();

      try {

        NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT solvitraApiInitializeResult = NorreTra.VideoWall.Native.SolvitraAPI.SolvitraAPI.SolvitraApiInitialize();
        if (solvitraApiInitializeResult != NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS) {
          this.Log().Error((Func<string>)(() => string.Format("Call to SolvitraApiInitialize failed with the following error {0}", solvitraApiInitializeResult.ToString())));
          throw new Exception(string.Format("SolvitraApiInitialize failed with the following error {0}", solvitraApiInitializeResult.ToString()));
        } else {
          this.Log().Debug((Func<string>)(() => string.Format("SolvitraAPIInitialize success.")));
        }

        // The API allocates the config and writes its address through &config; the version
        // argument packs 1 with the struct size, see GetSolvitraConfigVersion.
        NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraConfig* config = null;
        NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT solvitraGetCurrentConfigResult = NorreTra.VideoWall.Native.SolvitraAPI.SolvitraAPI.SolvitraGetCurrentConfig(&config, GetSolvitraConfigVersion(1));
        if (solvitraGetCurrentConfigResult != NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS) {
          this.Log().Error((Func<string>)(() => string.Format("Call to SolvitraGetCurrentConfig failed with the following error {0}", solvitraGetCurrentConfigResult.ToString())));
          throw new Exception(string.Format("SolvitraGetCurrentConfig failed with the following error {0}", solvitraGetCurrentConfigResult.ToString()));
        } else {
          this.Log().Debug((Func<string>)(() => ("SolvitraGetCurrentConfig success.")));
        }
      
        // The struct is copied here and the raw pointer is kept in cfgPtr. SolvitraReleaseConfig needs
        // the original address, and nothing under it may be read after that call.
        NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraConfig cfg = *config;
        IntPtr cfgPtr = new IntPtr(config);

        // The array length comes straight from the config count; zero displays leaves the array
        // empty and SuccessfullyInitialized false.
        displays = new SolvitraPDDisplayConfig[cfg.uiDisplayCount];

        // The marshalled struct size is the stride through the flat display array.
        int sizeofDisplayConfig = Marshal.SizeOf(typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraDisplayConfig));
        for (int i = 0; i < displays.Length; i++) {

          // The display configs are one contiguous array of structs, so entry i sits at
          // paoDisplays + i * sizeof(SolvitraDisplayConfig).
          NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraDisplayConfig currDisplay = (NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraDisplayConfig)Marshal.PtrToStructure(new IntPtr((long)cfg.paoDisplays + (i * sizeofDisplayConfig)), typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraDisplayConfig));
          displays[i] = new SolvitraPDDisplayConfig();
          displays[i].IsPrimary = currDisplay.bIsPrimary;
          displays[i].OutputCount = currDisplay.uiOutputCount;
          displays[i].Usage = currDisplay.eUsage;
          displays[i].UsageCapability = currDisplay.eUsageCapability;
          displays[i].Version = currDisplay.uiVersion;
          displays[i].PixelFormat = currDisplay.ePixelFormat;
          displays[i].UsedOutputCount = currDisplay.uiUsedOutputCount;

          displays[i].Bounds = new NorreTra.Common.Rectangle(currDisplay.oBounds.iLeft, currDisplay.oBounds.iTop, currDisplay.oBounds.iRight, currDisplay.oBounds.iBottom);
          displays[i].Identifier = currDisplay.szIdentifier;
          // An empty array is set first so later code can read Length without a null check when a
          // display has no outputs.
          displays[i].SolvitraPDOutputs = new SolvitraPDOutputConfig[0];
          if (currDisplay.uiOutputCount > 0) {

            // Unlike the flat display and output arrays, papoOutputs is an array of pointers, and
            // both the array size and the loop use UsedOutputCount.
            SolvitraPDOutputConfig[] dispOutputs = new SolvitraPDOutputConfig[displays[i].UsedOutputCount];
            int sizeofOutputPtr = Marshal.SizeOf(typeof(IntPtr));
            for (int j = 0; j < displays[i].UsedOutputCount; j++) {

              // Two reads per output: first the pointer stored in slot j at papoOutputs + j *
              // pointer size (8 bytes in a 64-bit process), then the struct that pointer
              // addresses.
              IntPtr outputPtr = (IntPtr)Marshal.PtrToStructure(new IntPtr(currDisplay.papoOutputs.ToInt64() + (j * sizeofOutputPtr)), typeof(IntPtr));
              NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputConfig currOutput = (NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputConfig)Marshal.PtrToStructure(outputPtr, typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputConfig));
              dispOutputs[j] = new SolvitraPDOutputConfig();
              dispOutputs[j].Bounds = new NorreTra.Common.Rectangle(currOutput.oBounds.iLeft, currOutput.oBounds.iTop, currOutput.oBounds.iRight, currOutput.oBounds.iBottom);
              dispOutputs[j].Identifier = currOutput.szIdentifier;
              dispOutputs[j].Orientation = currOutput.eOrientation;
              dispOutputs[j].ModeCount = currOutput.uiModeCount;
              dispOutputs[j].MonitorDetected = currOutput.bMonitorDetected;
              dispOutputs[j].MonitorIndex = currOutput.uiMonitorIndex;
              dispOutputs[j].Version = currOutput.uiVersion;
              dispOutputs[j].Used = currOutput.bUsed;
              // A zero mode pointer leaves Mode null; GetDesktopInfo then falls back to 60 Hz for
              // that output.
              if (currOutput.poMode != System.IntPtr.Zero) {
                NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputMode mode = (NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputMode)Marshal.PtrToStructure(currOutput.poMode, typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputMode));
                SolvitraPDOutputMode newMode = new SolvitraPDOutputMode();
                newMode.Height = mode.uiHeight;
                newMode.Width = mode.uiWidth;
                // Integer division truncates fractional rates, e.g. 60000 / 1001 gives 59 rather
                // than 59.94.
                newMode.RefreshRate = mode.uiVRefreshNumerator / mode.uiVRefreshDenominator;
                newMode.Version = mode.uiVersion;
                newMode.VidStandard = mode.eVidStandard;
                newMode.Available = mode.bAvailable;
                dispOutputs[j].Mode = newMode;
              }
              // ParentAdapter stays null when the pointer is zero, and a null adapter makes the
              // output fail IsOutputInsideWall whenever the adapter check is active.
              if (currOutput.poParentAdapter != System.IntPtr.Zero) {
                NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraAdapterInfo parentAdapter = (NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraAdapterInfo)Marshal.PtrToStructure(currOutput.poParentAdapter, typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraAdapterInfo));
                SolvitraPDAdapterInfo newInfo = new SolvitraPDAdapterInfo();
                newInfo.DeviceId = parentAdapter.uiDeviceId;
                newInfo.SubsystemId = parentAdapter.uiSubsystemId;
                dispOutputs[j].ParentAdapter = newInfo;
              }
            }
            displays[i].SolvitraPDOutputs = dispOutputs;
          }
        }

        // The config's own output array is read flat, entry i at paoOutputs + i *
        // sizeof(SolvitraOutputConfig), with the same field copy as the per-display outputs plus
        // the full mode list.
        outputs = new SolvitraPDOutputConfig[cfg.uiOutputCount];
        int sizeofOutputConfig = Marshal.SizeOf(typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputConfig));
        for (int i = 0; i < outputs.Length; i++) {
          NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputConfig currOutput = (NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputConfig)Marshal.PtrToStructure(new IntPtr((long)cfg.paoOutputs + (i * sizeofOutputConfig)), typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputConfig));
          outputs[i] = new SolvitraPDOutputConfig();
          outputs[i].Bounds = new NorreTra.Common.Rectangle(currOutput.oBounds.iLeft, currOutput.oBounds.iTop, currOutput.oBounds.iRight, currOutput.oBounds.iBottom);
          outputs[i].Identifier = currOutput.szIdentifier;
          outputs[i].Orientation = currOutput.eOrientation;
          outputs[i].ModeCount = currOutput.uiModeCount;
          outputs[i].MonitorDetected = currOutput.bMonitorDetected;
          outputs[i].MonitorIndex = currOutput.uiMonitorIndex;
          outputs[i].Version = currOutput.uiVersion;
          outputs[i].Used = currOutput.bUsed;
          // Modes stays null when the count is zero or the pointer is zero; GetModes checks for
          // that null.
          if (currOutput.uiModeCount > 0 && currOutput.paoModes != System.IntPtr.Zero) {
            int sizeofOutputMode = Marshal.SizeOf(typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputMode));
            outputs[i].Modes = new SolvitraPDOutputMode[currOutput.uiModeCount];
            for (int j = 0; j < outputs[i].Modes.Length; j++) {
              // Modes are a flat struct array, so entry j sits at paoModes + j *
              // sizeof(SolvitraOutputMode).
              NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputMode mode = (NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputMode)Marshal.PtrToStructure(new IntPtr(currOutput.paoModes.ToInt64() + (j * sizeofOutputMode)), typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputMode));
              SolvitraPDOutputMode newMode = new SolvitraPDOutputMode();
              newMode.Height = mode.uiHeight;
              newMode.Width = mode.uiWidth;
              newMode.RefreshRate = mode.uiVRefreshNumerator / mode.uiVRefreshDenominator;
              newMode.Version = mode.uiVersion;
              newMode.VidStandard = mode.eVidStandard;
              newMode.Available = mode.bAvailable;
              outputs[i].Modes[j] = newMode;
            }
          }
          if (currOutput.poParentAdapter != System.IntPtr.Zero) {
            NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraAdapterInfo parentAdapter = (NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraAdapterInfo)Marshal.PtrToStructure(currOutput.poParentAdapter, typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraAdapterInfo));
            SolvitraPDAdapterInfo newInfo = new SolvitraPDAdapterInfo();
            newInfo.DeviceId = parentAdapter.uiDeviceId;
            newInfo.SubsystemId = parentAdapter.uiSubsystemId;
            outputs[i].ParentAdapter = newInfo;
          }
        }

        // By now every field needed later has been copied into managed objects, because
        // paoDisplays, paoOutputs and every pointer under them belong to the released block.
        NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT solvitraReleaseConfig = NorreTra.VideoWall.Native.SolvitraAPI.SolvitraAPI.SolvitraReleaseConfig(cfgPtr);
        if (solvitraReleaseConfig != NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS) {
          this.Log().Error((Func<string>)(() => string.Format("Call to SolvitraReleaseConfig failed with the following error {0}", solvitraReleaseConfig.ToString())));
        } else {
          this.Log().Debug((Func<string>)(() => ("SolvitraConfig released successfully.")));
        }

        // One struct is reused for every call: its version is set once and the enumerated fields
        // are overwritten on each successful call.
        uint solvitraOutputInfoVersion = GetSolvitraOutputInfoVersion(1);
        NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputInfo solvitraOutputInfo = new NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputInfo();
        solvitraOutputInfo.uiVersion = solvitraOutputInfoVersion;
        NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT result = NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS;
        uint outputIndex = 0;
        // Any non-success result ends the loop, so the list holds the entries for indices 0 up to
        // the first index that did not succeed.
        while (result == NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS) {

          result = NorreTra.VideoWall.Native.SolvitraAPI.SolvitraAPI.SolvitraEnumOutputInfo(outputIndex, ref solvitraOutputInfo);
          if (result == NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS) {
            SolvitraPDOutputInfo newInfo = new SolvitraPDOutputInfo();
            newInfo.Left = solvitraOutputInfo.iLeft;
            newInfo.Top = solvitraOutputInfo.iTop;
            newInfo.Right = solvitraOutputInfo.iRight;
            newInfo.Bottom = solvitraOutputInfo.iBottom;
            newInfo.Compatible = solvitraOutputInfo.bCompatible;
            newInfo.Display = solvitraOutputInfo.szDisplay;
            newInfo.MonitorDetected = solvitraOutputInfo.bMonitorDetected;
            newInfo.Usage = solvitraOutputInfo.eUsage;
            newInfo.Version = solvitraOutputInfo.uiVersion;
            newInfo.MonitorIndex = solvitraOutputInfo.uiMonitorIndex;
            outputInfos.Add(newInfo);
          }
          outputIndex++;
        }

        // Sub-outputs are enumerated with the same scheme: a versioned struct, an increasing
        // index, and a stop at the first non-success result.
        NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraSubOutputInfo solvitraSubOutputInfo = new NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraSubOutputInfo();
        solvitraSubOutputInfo.uiVersion = GetSolvitraSubOutputInfoVersion(1);
        result = NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS;
        uint subOutputIndex = 0;
        while (result == NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS) {

          result = NorreTra.VideoWall.Native.SolvitraAPI.SolvitraAPI.SolvitraEnumSubOutputInfo(subOutputIndex, ref solvitraSubOutputInfo);
          if (result == NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS) {

            SolvitraPDSubOutputInfo newInfo = new SolvitraPDSubOutputInfo();
            newInfo.Left = solvitraSubOutputInfo.iLeft;
            newInfo.Top = solvitraSubOutputInfo.iTop;
            newInfo.Right = solvitraSubOutputInfo.iRight;
            newInfo.Bottom = solvitraSubOutputInfo.iBottom;
            newInfo.Compatible = solvitraSubOutputInfo.bCompatible;
            newInfo.Display = solvitraSubOutputInfo.szDisplay;
            newInfo.Usage = solvitraSubOutputInfo.eUsage;
            newInfo.Version = solvitraSubOutputInfo.uiVersion;
            subOutputInfos.Add(newInfo);
          }
          subOutputIndex++;
        }

        // Shutdown comes after the last query; no method after the constructor calls the native
        // API.
        NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT solvitraApiShutdownResult = NorreTra.VideoWall.Native.SolvitraAPI.SolvitraAPI.SolvitraApiShutdown();
        if (solvitraApiShutdownResult != NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_RESULT.MTXAPISUCCESS) {
          this.Log().Error((Func<string>)(() => string.Format("Call to SolvitraApiShutdown failed with the following error {0}", solvitraApiShutdownResult.ToString())));
        } else {
          this.Log().Debug((Func<string>)(() => ("SolvitraApiShutdown success.")));
        }

        // Only the display count decides success here, so a config with displays but no usable
        // outputs still counts as initialized.
        SuccessfullyInitialized = (displays.Length > 0);

      } catch (System.Exception e) {
        // The original message and stack trace go only to the log; the exception thrown next
        // carries a fixed message without an inner exception.
        this.Log().Error((Func<string>)(() => string.Format("SolvitraAPIPDOutputs instance failed to initialize due to error {0} at {1}", e.Message, e.StackTrace)));
        throw new Exception("SolvitraAPIPDOutputs failed to initialize.");
      }
    }
    
    /// <summary>
    /// Counts the wall's graphics cards by the first digit in each wall output's identifier, then
    /// lists every "columns x rows" grid that fits in that count.
    /// </summary>
    public void GetOutputLayouts(out List<string> possibleOutputList) {

      possibleOutputList = new List<string>();

      // outputCntr grows only when the digit differs from the previous counted one, so identifiers
      // in order 1,1,2,2 give 2 but 1,2,1 give 3.
      int outputCntr = 0;
      string prevVal = String.Empty;
      foreach (var output in outputs) {
        if (IsOutputInsideWall(output)) {
          string cardInfo = String.Empty;

          // Only the first single digit is matched; an identifier without digits yields an empty
          // Value and is skipped.
          string monitor = Regex.Match(output.Identifier, "[0-9]").Value;
          if (!string.IsNullOrEmpty(monitor)) {
            cardInfo = monitor;
          }

          if (!string.IsNullOrEmpty(cardInfo) && cardInfo != prevVal) {
            prevVal = cardInfo;
            outputCntr++;
          }
        }
      }

      // Example with a count of 4: the list is 1x1, 2x1, 3x1, 4x1, 1x2, 2x2, 1x3, 1x4, columns (j)
      // first and rows (i) second.
      for (int i = 1; i <= outputCntr; i++) {
        for (int j = 1; j <= outputCntr; j++) {
          if (i * j <= outputCntr) {
            possibleOutputList.Add(string.Format("{0}x{1}", j.ToString(), i.ToString()));
          }
        }
      }
    }

    /// <summary>
    /// Collects each distinct available (width, height, refresh rate) across the full mode lists of
    /// wall outputs, sorts them and numbers them from 0.
    /// </summary>
    public void GetModes(out List<string> modeList) {

      modeList = new List<string>();
      List<Tuple<uint, uint, uint>> tupleList = new List<Tuple<uint, uint, uint>>();

      Tuple<uint, uint, uint> newTuple;
      foreach (SolvitraPDOutputConfig output in outputs) {
        if (IsOutputInsideWall(output)) {

          if (output.Modes != null) {

            foreach (SolvitraPDOutputMode mode in output.Modes) {
              if (mode.Available) {
                newTuple = new Tuple<uint, uint, uint>(mode.Width, mode.Height, mode.RefreshRate);
                // Tuple equality compares by value, so the same mode reported by several outputs
                // is kept only once.
                if (!tupleList.Contains(newTuple)) {
                  tupleList.Add(newTuple);
                }
              }
            }
          }
        }
      }

      // Tuple ordering compares width first, then height, then refresh rate, so 1280x720@60 comes
      // before 1920x1080@30.
      tupleList.Sort();

      int cnt = 0;
      foreach (var tuple in tupleList) {
        // Each entry reads like "0 1920x1080@60", with the leading index taken from the sorted
        // position.
        modeList.Add(string.Format("{0} {1}x{2}@{3}", cnt, tuple.Item1, tuple.Item2, tuple.Item3));
        cnt++;
      }
    }

    /// <summary>
    /// Builds one DisplayInfo per non-VGA-only display whose outputs pass the wall check, with
    /// coordinates shifted so the leftmost and topmost display start at 0, then moved by the
    /// console offsets.
    /// </summary>
    public DesktopInfo GetDesktopInfo() {
      this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));

      DesktopInfo desktopInfo = new DesktopInfo();
      // minX and minY start at 0, so only negative origins shift the layout: displays at Left
      // -1920 and 0 give minX -1920, and Math.Abs then moves them to X 0 and 1920 before
      // ConsoleOffsetX is added.
      int minX = 0;
      int minY = 0;
      foreach (var display in displays) {
        // Note: If the display usage actually is MTXAPI_CONFIG_USAGE_VGA_ONLY, then ignore this - as it's unuseful, and without
        // this it could mess up the calculation of our minX below.
        if (display.Usage != VideoWall.Native.SolvitraAPI.Types.MTXAPI_CONFIG_USAGE.MTXAPI_CONFIG_USAGE_VGA_ONLY) {
          minX = Math.Min(minX, display.Bounds.Left);
          minY = Math.Min(minY, display.Bounds.Top);
        }
      }

      foreach (var display in displays) {
        // Note: If the display usage actually is MTXAPI_CONFIG_USAGE_VGA_ONLY, then ignore this - as it's unuseful.
        if (display.Usage != VideoWall.Native.SolvitraAPI.Types.MTXAPI_CONFIG_USAGE.MTXAPI_CONFIG_USAGE_VGA_ONLY) {

          // Only the display's first output decides the wall check; a display with no outputs
          // passes here but is dropped at the Outputs.Count test below.
          if (display.SolvitraPDOutputs.Length <= 0 || IsOutputInsideWall(display.SolvitraPDOutputs[0])) {

            DesktopInfo.DisplayInfo dispInfo = new DesktopInfo.DisplayInfo();
            dispInfo.X = display.Bounds.Left + Math.Abs(minX) + ConsoleOffsetX;
            dispInfo.Y = display.Bounds.Top + Math.Abs(minY) + ConsoleOffsetY;
            // Width and height come from the display bounds, and the minX shift does not change
            // them.
            dispInfo.Width = display.Bounds.Right - display.Bounds.Left;
            dispInfo.Height = display.Bounds.Bottom - display.Bounds.Top;

            // This is only used for the SubOutputs
            int origX = Math.Abs(minX) + display.Bounds.Left + ConsoleOffsetX;
            int origY = Math.Abs(minY) + display.Bounds.Top + ConsoleOffsetY;

            foreach (var output in display.SolvitraPDOutputs) {
              if (output.Used) {

                if (IsOutputInsideWall(output)) {

                  // The PD reports the RefreshRate for all outputs as 60Hz, but that is incorrect. Instead we'll loop through until we find one that reports the real refresh rate
                  // (Since we don't have to worry abou compositing different refresh rates from different monitors.)
                  if (dispInfo.RefreshRate == 0) {
                    // The first used wall output that has a Mode sets the display's rate; later
                    // outputs cannot change it once it is non-zero.
                    if (output.Mode != null) {
                      dispInfo.RefreshRate = Convert.ToInt32(output.Mode.RefreshRate);
                    }
                  }

                  // Output bounds are relative to their display, so adding the display origin
                  // gives coordinates in the unshifted config space that GetSubOutputMonitors
                  // compares against the enumerated info.
                  Rectangle outputBounds = new Rectangle(output.Bounds.Left + display.Bounds.Left, output.Bounds.Top + display.Bounds.Top, output.Bounds.Right + display.Bounds.Left, output.Bounds.Bottom + display.Bounds.Top);

                  // The same output rectangle in the shifted space that DesktopInfo uses, built
                  // from origX and origY.
                  Rectangle originalOutputBounds = new Rectangle(output.Bounds.Left + origX, output.Bounds.Top + origY, output.Bounds.Right + origX, output.Bounds.Bottom + origY);
                  List<SolvitraPDSubOutputInfo> subOutputMonitors = new List<SolvitraPDSubOutputInfo>();
                  GetSubOutputMonitors(outputBounds, subOutputMonitors);

                  // With two or more sub-outputs, each is moved by one offset that maps the first
                  // collected sub-output's top-left onto the output's shifted top-left; e.g.
                  // output Left 1920 and first sub Left 0 give xOffset 1920, so a sub spanning
                  // 960..1920 becomes 2880..3840.
                  if (subOutputMonitors.Count > 1) {

                    int xOffset = originalOutputBounds.Left - subOutputMonitors[0].Left;
                    int yOffset = originalOutputBounds.Top - subOutputMonitors[0].Top;

                    foreach (var subOutput in subOutputMonitors) {

                      DesktopInfo.OutputInfo outputInfo = new DesktopInfo.OutputInfo();
                      outputInfo.Left = subOutput.Left + xOffset;
                      outputInfo.Top = subOutput.Top + yOffset;
                      outputInfo.Right = subOutput.Right + xOffset;
                      outputInfo.Bottom = subOutput.Bottom + yOffset;
                      // Every sub-output takes its parent output's rate, or 60 Hz when the output
                      // has no Mode.
                      outputInfo.VRate_Hz = output.Mode != null ? Convert.ToInt32(output.Mode.RefreshRate) : 60;
                      outputInfo.VidParamIndex = 0;
                      outputInfo.ColorDecimation = ColorDecimationFormat.CD_DECIMATION_UNDEFINED;
                      outputInfo.TenBitMode = 0; // neither 8 nor 10 Bit. let the driver choose what is the best
                      dispInfo.Outputs.Add(outputInfo);
                    }
                  } else {
                    // With zero or one sub-output, the whole output rectangle becomes a single
                    // entry.
                    DesktopInfo.OutputInfo outputInfo = new DesktopInfo.OutputInfo();
                    outputInfo.Left = originalOutputBounds.Left;
                    outputInfo.Top = originalOutputBounds.Top;
                    outputInfo.Right = originalOutputBounds.Right;
                    outputInfo.Bottom = originalOutputBounds.Bottom;
                    if (output.Mode != null) {
                      outputInfo.VRate_Hz = Convert.ToInt32(output.Mode.RefreshRate);
                    } else {
                      outputInfo.VRate_Hz = 60;
                    }
                    outputInfo.VidParamIndex = 0;
                    outputInfo.ColorDecimation = ColorDecimationFormat.CD_DECIMATION_UNDEFINED;
                    outputInfo.TenBitMode = 0; // neither 8 nor 10 Bit. let the driver choose what is the best
                    dispInfo.Outputs.Add(outputInfo);
                  }
                }
              }
            }
            // Displays that produced no outputs are left out entirely; a kept display without any
            // Mode-derived rate gets 60 Hz.
            if (dispInfo.Outputs.Count > 0) {
              if (dispInfo.RefreshRate == 0) {
                dispInfo.RefreshRate = 60;
              }
              desktopInfo.Displays.Add(dispInfo);
            }
          }
        }
      }
      this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
      return desktopInfo;
    }

    /// <summary>
    /// Appends to the caller's list rather than replacing it: for each console output info lying
    /// inside outputConfig, it adds the console sub-outputs on the same display string that are
    /// non-empty and lie inside that output info's bounds.
    /// </summary>
    void GetSubOutputMonitors(Rectangle outputConfig, List<SolvitraPDSubOutputInfo> subOutputs) {
      foreach (var output in outputInfos) {

        if (output.Usage == NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_OUTPUT_USAGE.MTXAPI_OUTPUT_USAGE_CONSOLE &&
            outputConfig.Contains(output.OutputBounds)) {

          foreach (var subo in subOutputInfos) {

            // Sanity checks.
            if (subo.Usage == NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_OUTPUT_USAGE.MTXAPI_OUTPUT_USAGE_CONSOLE &&
                object.Equals(output.Display, subo.Display) &&
                !subo.IsEmptyViewport()) {

              if (output.OutputBounds.Contains(subo.SubOutputBounds)) {
                subOutputs.Add(subo);
              }

            }
          }
        }
      }
    }

    /// <summary>
    /// When no display uses the matching adapter, every output counts as inside; otherwise only
    /// outputs whose parent adapter has the fixed DeviceId and whose SubsystemId matches in its low
    /// 16 bits.
    /// </summary>
    bool IsOutputInsideWall(SolvitraPDOutputConfig output) {
      bool result = false;
      // The display scan is deferred to the first call, after the constructor has filled displays.
      if (!displayWasChecked) {
        IsMatroxCSeriesDisplayWall();
      }
      if (isSolvitraDisplay) {
        if (output.ParentAdapter != null && output.ParentAdapter.DeviceId == 0x6808 && (output.ParentAdapter.SubsystemId & 0xFFFF) == 0x102B) {
          result = true;
        }
      } else {
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Sets isSolvitraDisplay when any non-VGA-only display's first output has the same adapter ids
    /// that IsOutputInsideWall checks.
    /// </summary>
    void IsMatroxCSeriesDisplayWall() {
      if (isSolvitraDisplay || displayWasChecked) {
        return;
      }

      // The flag is set before the loop, so the scan runs only once even when no display matches.
      displayWasChecked = true;

      foreach (var display in displays) {
        if (display.Usage != VideoWall.Native.SolvitraAPI.Types.MTXAPI_CONFIG_USAGE.MTXAPI_CONFIG_USAGE_VGA_ONLY &&
            display.SolvitraPDOutputs != null && display.SolvitraPDOutputs.Length > 0 &&
            display.SolvitraPDOutputs[0].ParentAdapter != null &&
            display.SolvitraPDOutputs[0].ParentAdapter.DeviceId == 0x6808 &&
            (display.SolvitraPDOutputs[0].ParentAdapter.SubsystemId & 0xFFFF) == 0x102B) {

          isSolvitraDisplay = true;
          break;
        }
      }
    }

    /// <summary>
    /// Returns true as soon as any flat output fails the wall check; with no matching adapter every
    /// output passes, so the result is false, as it is for an empty outputs array.
    /// </summary>
    public bool HasAConsole() {
      foreach (SolvitraPDOutputConfig output in outputs) {
        if (!IsOutputInsideWall(output)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Packs the version into the upper 16 bits and the struct size into the lower 16 bits, e.g.
    /// version 1 with a 0x40-byte struct gives 0x00010040.
    /// </summary>
    public static uint GetSolvitraConfigVersion(uint version) {
      return ((version << 16)
          | (((uint)(Marshal.SizeOf(typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraConfig)))) & 0xFFFF));
    }

    /// <summary>
    /// Uses the same packing with the size of SolvitraOutputInfo; the constructor sets the result
    /// once on the reused enumeration struct.
    /// </summary>
    public static uint GetSolvitraOutputInfoVersion(uint version) {
      return ((version << 16)
          | (((uint)(Marshal.SizeOf(typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraOutputInfo)))) & 0xFFFF));
    }

    /// <summary>
    /// Uses the same packing with the size of SolvitraSubOutputInfo, for the sub-output enumeration
    /// loop.
    /// </summary>
    public static uint GetSolvitraSubOutputInfoVersion(uint version) {
      return ((version << 16)
          | (((uint)(Marshal.SizeOf(typeof(NorreTra.VideoWall.Native.SolvitraAPI.Types.SolvitraSubOutputInfo)))) & 0xFFFF));
    }
  }
}

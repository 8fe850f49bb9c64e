/*
 * Detects which video wall hardware is present through the native VWLib and writes a capabilities
 * data file by taking one column out of an Excel sheet. GenerateCapsList is the entry point. On
 * first use it initializes the library, collects board and display product names (which sets the
 * OPX, IPX and C-series flags), builds the caps file, and releases the library. Later calls
 * rebuild the file only when overwriteExisting is true, and they reuse the flags from the first
 * run. The flags and the detected hardware string live on a lazily created singleton, while
 * IsCapsListGenerated is static, and IsOPX triggers generation if needed before reading the OPX
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Excel;
using NorreTra.Common.Logging;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;

namespace NorreTra.Common
{
    public class NorreTraCapsListGenerator
    {
        #region singleton pattern

        /// <summary>
        /// Holds the single instance, which is created on the first access of Instance.
        /// </summary>
        private static NorreTraCapsListGenerator instance = null;

        /// <summary>
        /// Private constructor to force to use the singleton instance
        /// </summary>
        private NorreTraCapsListGenerator()
        {
            // The flags start false, and GetProductsNames only ever sets them to true, so each one
            // records whether at least one matching device was seen.
            productsNames = new List<string>();
            HasOPX = false;
            HasAnyIPX = false;
            HasAnyCSeries = false;
            IsCapsListGenerated = false;
        }

        /// <summary>
        /// Returns the instance of the singleton
        /// </summary>
        public static NorreTraCapsListGenerator Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NorreTraCapsListGenerator();
                }

                return instance;
            }
        }

        #endregion

        #region public methods and members

        /// <summary>
        /// Becomes true only after a complete successful run of GenerateCapsList; once it is true,
        /// later calls skip library initialization and product detection entirely.
        /// </summary>
        public static bool IsCapsListGenerated { get; private set; }

        /// <summary>
        /// Holds the framework string chosen by the last CreateCapsDataFile call, for example
        /// "CSeries/IPX" or "OPXPrimary"; it stays empty until generation has run.
        /// </summary>
        public string CurrentDetectedHardware
        {
            get { return currentDetectedHardware; }
        }


        /// <summary>
        /// The method is called to get the Hardware series on which the VwLib is running 
        /// and generate the corresponding caps.dat file.
        /// </summary>
        /// <param name="overwriteExisting">if true, an already generated caps file is generated again and overwritten</param>
        /// <param name="isInPrimaryMode">if true, the function generates a caps list for primary machine.</param>
        public bool GenerateCapsList(bool overwriteExisting = false, bool isInPrimaryMode = false)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));

                bool result = true;

                // When the list already exists and no overwrite is requested, nothing is done and
                // the method still reports success.
                if (!IsCapsListGenerated || overwriteExisting)
                {
                    // Initialize the VWLib only if list is not generated
                    if (!IsCapsListGenerated)
                    {
                        this.Log().Debug(string.Format("Initialization of VwLib..."));

                        // A failed init jumps straight to the catch below; unlike the later
                        // failure paths, no release is attempted here.
                        result = InitVwLib();

                        if (!result)
                        {
                            throw new Exception();
                        }

                        this.Log().Debug(string.Format("Get products names..."));

                        // Detection must run before CreateCapsDataFile, because the flags it sets
                        // select the Excel column.
                        result = GetProductsNames();

                        if (!result)
                        {
                            ReleaseVwLib();
                            throw new Exception();
                        }
                    }

                    this.Log().Debug(string.Format("Create caps data file..."));

                    // On an overwrite run this reuses the flags from the first detection, so the
                    // hardware is not queried again.
                    result = CreateCapsDataFile(isInPrimaryMode);

                    if (!result)
                    {
                        ReleaseVwLib();
                        throw new Exception();
                    }

                    // Release the VWLib only if list is not generated
                    if (!IsCapsListGenerated)
                    {
                        this.Log().Debug(string.Format("Release VwLib..."));

                        result = ReleaseVwLib();

                        if (!result)
                        {
                            throw new Exception();
                        }
                    }

                    // Reached only if every step succeeded; any exception leaves the flag false,
                    // so the next call retries the full sequence.
                    IsCapsListGenerated = true;
                }

                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));

                return true;
            }
            catch
            {
                // Every failure ends here, including thrown file or Excel errors from
                // CreateCapsDataFile, and becomes a false result.
                this.Log().Error(string.Format("{0} : Unable to generate caps list", NorreTraUtils.GetCurrentMethodName()));

                return false;
            }
        }

        public static bool IsOPX()
        {
            bool result = false;

            NorreTraCapsListGenerator instance = NorreTraCapsListGenerator.Instance;
            // Generates the list if it is not done yet, without overwriting and in non-primary
            // mode; a failed generation surfaces as an exception rather than as false.
            bool resultGenerateCapsList = instance.GenerateCapsList(false, false);

            if (resultGenerateCapsList)
            {
                result = instance.HasOPX;
            }
            else
            {
                throw new Exception();
            }

            return result;
        }

        #endregion

        #region Private methods and data members

        private string currentDetectedHardware = string.Empty;
        /// <summary>
        /// Gathers board product names and display descriptions; it is only added to, never
        /// cleared.
        /// </summary>
        private List<string> productsNames;
        private bool HasOPX;
        private bool HasAnyIPX;
        private bool HasAnyCSeries;

        /// <summary>
        /// Called to initialize the VWLib which will be further used to fetch the products names.
        /// </summary>
        private bool InitVwLib()
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));

                // Initialize VwLib in BACKGROUND mode to avoid opening the start security keys dialog box
                VwStatus eStatus = 0;
                VwLibOptions stLibOptions = new VwLibOptions();
                stLibOptions.eBkgFlags = VwInitBkgFlag.VW_BKGFLAG_BACKGROUND;
                uint uiAPIVers = 104;
                // The outcome of this call alone decides success; an exception from the native
                // call is turned into false by the catch below.
                eStatus = VwLib.VwApi_Init(uiAPIVers, ref stLibOptions);

                // Check if we have successfully initialized VWLib or it is already initialized
                if (eStatus != VwStatus.VW_ERR_NONE &&
                    eStatus != VwStatus.VW_ERR_ALREADY_INIT)
                {
                    // VW_ERR_ALREADY_INIT is deliberately treated like success by the condition
                    // above, so a library already initialized by the process is accepted.
                    this.Log().Error(() => string.Format("Call to VwApi_Init failed with status {0}", eStatus.ToString()));
                    return false;
                }
                else
                {
                    this.Log().Debug(() => string.Format("Call to VwApi_Init succeeded."));
                }

                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Called to release the VWLib after all the operation are completed
        /// </summary>
        private bool ReleaseVwLib()
        {
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));

            VwStatus eStatus = 0;

            // Inside NorreTra.Manager.exe the library stays initialised for that process, and this
            // counts as a successful release.
            if (AppDomain.CurrentDomain.FriendlyName.Equals("NorreTra.Manager.exe", StringComparison.InvariantCultureIgnoreCase))
            {
                this.Log().Debug(() => string.Format("VwLib is not released since it is already in use by NorreTra.Manager.exe"));
                return true;
            }
            else
            {
                // Outside that process the release status alone decides the return value.
                eStatus = VwLib.VwApi_Release();

                if (eStatus == VwStatus.VW_ERR_NONE)
                {
                    this.Log().Debug(() => string.Format("Call to VwApi_Release succeeded."));
                }
                else
                {
                    this.Log().Error(() => string.Format("Call to VwApi_Release failed with status " + eStatus.ToString()));
                }
            }

            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));

            // True only when VwApi_Release returned VW_ERR_NONE.
            return eStatus == VwStatus.VW_ERR_NONE;
        }

        /// <summary>
        /// Called to get the Products names of the graphics cards / decoders
        /// </summary>
        private bool GetProductsNames()
        {
            uint uiBoardsCount = 0;
            // If the count call fails, the board loop is skipped and detection continues with
            // displays instead of failing.
            VwStatus eStatus = VwLib.VwBoard_GetCount(ref uiBoardsCount);

            if (eStatus == VwStatus.VW_ERR_NONE)
            {
                for (uint i = 0; i < uiBoardsCount; ++i)
                {
                    uint uiBoardID = 0;
                    eStatus = VwLib.VwBoard_GetID(i, ref uiBoardID);

                    if (eStatus != VwStatus.VW_ERR_NONE)
                    {
                        return false;
                    }

                    VwLib.VwBoardInfo sInfo = new VwLib.VwBoardInfo();
                    eStatus = VwLib.VwBoard_GetInfo(uiBoardID, ref sInfo);

                    if (eStatus != VwStatus.VW_ERR_NONE)
                    {
                        return false;
                    }

                    string sProductName = new string(sInfo.szProductName);
                    // The product name comes from a fixed character array, so everything from the
                    // first null character on is dropped.
                    sProductName = sProductName.Remove(sProductName.IndexOf('\0'));

                    productsNames.Add(sProductName);

                    // The OPX prefix is tested first because it also starts with "MURA-IPX"; in
                    // the other order an OPX board would be counted as IPX. A board matching
                    // neither prefix makes the whole detection fail.
                    if (sProductName.StartsWith("MURA-IPX-O", StringComparison.InvariantCultureIgnoreCase))
                    {
                        HasOPX = true;
                    }
                    else if (sProductName.StartsWith("MURA-IPX", StringComparison.InvariantCultureIgnoreCase) ||
                             sProductName.StartsWith("MURAIPX", StringComparison.InvariantCultureIgnoreCase))
                    {
                        HasAnyIPX = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            uint uiDisplaysCount = 0;
            // As with boards, a failed count call skips the display loop silently.
            eStatus = VwLib.VwDisplay_GetCount(ref uiDisplaysCount);

            if (eStatus == VwStatus.VW_ERR_NONE)
            {
                for (uint i = 0; i < uiDisplaysCount; ++i)
                {
                    uint uiDisplayID = 0;
                    eStatus = VwLib.VwDisplay_GetID(i, ref uiDisplayID);

                    if (eStatus != VwStatus.VW_ERR_NONE)
                    {
                        return false;
                    }

                    // The 256-space buffer gives the native call room to write the description,
                    // and its Length is passed as that capacity.
                    System.Text.StringBuilder stbDescription = new System.Text.StringBuilder(new string(' ', 256));
                    uint uiDescriptionLength = 0;
                    eStatus = VwLib.VwDisplay_GetDescription(uiDisplayID, stbDescription, (uint)stbDescription.Length, ref uiDescriptionLength);

                    if (eStatus != VwStatus.VW_ERR_NONE)
                    {
                        return false;
                    }

                    productsNames.Add(stbDescription.ToString());

                    // An unrecognized display description is still recorded but sets no flag; only
                    // these two prefixes mark C-series hardware.
                    if (stbDescription.ToString().StartsWith("MATROX C", StringComparison.InvariantCultureIgnoreCase) ||
                        stbDescription.ToString().StartsWith("Graphical Output", StringComparison.InvariantCultureIgnoreCase))
                    {
                        HasAnyCSeries = true;
                    }
                }
            }

            // Fails when neither boards nor displays were found, for example when both counts were
            // zero or both count calls failed.
            if (productsNames.Count == 0)
            {
                return false;
            }

            return true;
        }


        private bool CreateCapsDataFile(bool isInPrimaryMode)
        {
            // In primary mode this value replaces the whole detected framework string.
            string isInPrimaryModeStringValue = "OPXPrimary";

            string capsExcelFilePath = NorreTraUtils.GetCapabilitiesExcelFileLocation(Environment.OSVersion.Platform);
            string capsDataFilePath = NorreTraUtils.GetCapabilitiesDataFileLocation(Environment.OSVersion.Platform);

            string currentPlatform = string.Empty;

            // The platform also chooses the value that the first of the three header rows must
            // hold.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                currentPlatform = "Windows_CrossPlatform";
            }
            else if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                currentPlatform = "Linux_CrossPlatform";
            }
            else
            {
                this.Log().Error(string.Format("{0} - Error : Invalid OS supported version.", NorreTraUtils.GetCurrentMethodName()));
                return false;
            }
            
            string currentFramework = string.Empty;

            string columnHeader = "NorreTra.Net";

            int capsColumnIndex = -1;
            
            // The framework is built in the fixed order CSeries, IPX, OPX and joined with '/'; for
            // example C-series plus OPX gives "CSeries/OPX", and with no flags set it stays empty.
            if(HasAnyCSeries)
            {
                currentFramework = "CSeries";
            }
            
            if(HasAnyIPX)
            {
                currentFramework += string.IsNullOrEmpty(currentFramework)? "IPX" : "/IPX";
            }
            
            if(HasOPX)
            {
                currentFramework += string.IsNullOrEmpty(currentFramework)? "OPX" : "/OPX";
            }

            if(isInPrimaryMode)
            {
                currentFramework = isInPrimaryModeStringValue;
            }
            
            // This is stored before the sheet is read, so it is set even when the column search
            // later fails.
            currentDetectedHardware = currentFramework;
            
            // Reading from excel file
            List<string> stringsToWrite = new List<string>();

            // The file is opened read-only; File.Open throws if it is missing, and
            // GenerateCapsList's catch handles that.
            FileStream fileStream = File.Open(capsExcelFilePath, FileMode.Open, FileAccess.Read);

            IExcelDataReader excelReader = null;
            DataSet capsDataSet;
            try
            {
                excelReader = ExcelReaderFactory.CreateOpenXmlReader(fileStream);
                capsDataSet = excelReader.AsDataSet();
            }
            finally
            {
                if (excelReader != null)
                {
                    excelReader.Close();
                }
                fileStream.Close();
            }

            // Only the first worksheet is searched.
            DataTable capsDataTable = capsDataSet.Tables[0];

            // check for the number of rows in the excel little bit defensively programming :)
            if(capsDataTable.Rows.Count < 3)
            {
                return false;
            }
            
            // find the caps column: platform, hardware and column header stacked in three consecutive rows
            for(int i = 0; i < capsDataTable.Rows.Count - 2 && capsColumnIndex == -1; ++i)
            {
                for(int j = 0; j < capsDataTable.Columns.Count; ++j)
                {
                    if( string.Equals(capsDataTable.Rows[i][j].ToString(), currentPlatform, StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(capsDataTable.Rows[i+1][j].ToString(), currentFramework, StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(capsDataTable.Rows[i+2][j].ToString(), columnHeader, StringComparison.InvariantCultureIgnoreCase))
                    {
                        capsColumnIndex = j;
                    }
                }
            }
            
            if(capsColumnIndex < 0)
            {
                this.Log().Error(string.Format("{0} - Error : Unable to find caps Excel Sheet column", NorreTraUtils.GetCurrentMethodName()));
                return false;
            }

            foreach (DataRow currentRow in capsDataTable.Rows)
            {
                // Only cells holding exactly the string "Yes" select a row (case-sensitive, no
                // trimming); the capability name is taken from the second column and trimmed.
                if(currentRow[capsColumnIndex].Equals("Yes"))
                {
                    stringsToWrite.Add(currentRow[1].ToString().Trim());
                }
            }

            // The previous file is removed first, and the new file then holds one selected
            // capability per line in sheet order.
            File.Delete(capsDataFilePath);
            File.WriteAllLines(capsDataFilePath, stringsToWrite.ToArray());

            return true;
        }

        #endregion
    }
}

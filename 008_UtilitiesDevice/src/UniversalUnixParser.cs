using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using log4net;

namespace Utilities.Device
{
    /// <summary>
    /// This parser receives the Json file and divides the whole document into lines
    /// A central parsing function takes into account which line it is currently parsing and its location inside the doc
    /// The parsing is done with methods designed to match expected outcomes,
    /// switches between lines where the setting and its value are on the same line,
    /// lines defining a setting that holds a nested object and lines containing the keys of a nested array
    /// The data extracted is stored as an object into a dictionary, using the name of the setting as a key.
    /// </summary>
    internal static class UniversalUnixParser
    {
        private static readonly Log4netExt Log = new Log4netExt(
          LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));
        	
		/// <summary>
		/// Works on whitespace-separated tokens, so '=', '[' and ']' are recognised only when they
		/// stand alone. For example, "A = 1 B = [ x=1, y=2 ]" gives A -&gt; "1" and B -&gt; {x:
		/// "1", y: "2"}. After '[', an immediate ']' gives null, a token containing '=' gives a
		/// dictionary, and one containing '.' or ':' gives a list; anything else is dropped. A
		/// repeated setting name throws ArgumentException from Dictionary.Add.
		/// </summary>
		public static Dictionary<string, object> ParseProcessContent(string inputString)
        {
            /************************************ SPACE SEPERATOR ********************************/
            // Splits the processed file in one continuous string,
            // practically returns each keys/values in its own line, should be called with a single line for efficiency.
            string[] processedFile = Regex.Split(inputString, "\\s+");
			
            /************************************ LOCATING KEYS/VALUES ********************************/
            // Initializes a dictionary to store key names and their corresponding values.
            Dictionary<string, object> collectedValues = new Dictionary<string, object>();
            // Finds the specific symbol"=" in the document and returns their locations, wich will be used as an index from the dictionnary created by the split.
            List<int> equalSigns = FindSpecificElementLocations(processedFile, "=");
            // Finds the closure brackets
            List<int> closureBrackets = FindSpecificElementLocations(processedFile, "]");

            // Iterates through each locations, helper for all parsing functions
            foreach (int index in equalSigns)
            {
                // if CurentSetting is not holding anything
                if (!processedFile[index + 1].Equals("["))
                {
                    // ADD TO DICTIONARY WHERE THE NAME OF THE CURRENT SETTING IS THE KEY, THE VALUE IS THE SETTING.
                    collectedValues.Add(processedFile[index - 1], processedFile[index + 1]);
                }
                // IF THE CURRENT SETTING HOLDS A NULL VALUE
                else if (processedFile[index + 2].Equals("]"))
                {
                    // ADD TO DICTIONARY WHERE THE NAME OF THE CURRENT SETTING IS THE KEY, THE VALUE IS NULL.
                    collectedValues.Add(processedFile[index - 1], null);
                }
                else if (processedFile[index + 2].Contains("="))
                {
                    // FIND LINES CURRENT VALUE TO NEXT CLOSURE BRACKET LOCATION
                    List<int> nestedLineLocations = FindLinesBetweenBrackets(index, closureBrackets);

                    // IF BRACKET CLOSURE WAS FOUND
                    if (nestedLineLocations[1] != 0)
                    {
                        // RECOMPILE OBJECT TO NESTED PARSING FUNCTION THAT RETURNS A DICTIONNARY AND ADD THAT DICTIONNARY 
                        Dictionary<string, string> recompiledObject = NestedEqualityParser(processedFile, nestedLineLocations);
                        // Add recompiledObject to the main dictionary
                        collectedValues.Add(processedFile[index - 1], recompiledObject);
                    }
                    else
                    {
                        // Reached when no standalone ']' follows the value; the setting is skipped
                        // and parsing continues.
                        Log.Error("UniversalUnixParser could not find the matching bracket for the setting located at " +
                            (index - 1) + "within the document to be parsed.");
                    }
                }
                // IF THE CURRENT SETTING HOLDS A LIST
                else if (processedFile[index + 2].Contains(".") || processedFile[index + 2].Contains(".com") || processedFile[index + 2].Contains(":"))
                {
                    // FIND LINES CURRENT VALUE TO NEXT CLOSURE BRACKET LOCATION
                    List<int> nestedLineLocations = FindLinesBetweenBrackets(index, closureBrackets);

                    // IF BRACKET CLOSURE WAS FOUND
                    if (nestedLineLocations[1] != 0)
                    {
                        // RECOMPILE OBJECT TO NESTED PARSING FUNCTION THAT RETURNS A LIST AND ADD THAT LIST 
                        List<string> recompiledObject = NestedListParser(processedFile, nestedLineLocations);
                        // Add recompiledObject to the main dictionary
                        collectedValues.Add(processedFile[index - 1], recompiledObject);
                    }
                    else
                    {
                        // Same as above for list values: the setting is skipped and parsing
                        // continues.
                        Log.Error("UniversalUnixParser could not find the matching bracket for the setting located at " +
                            (index - 1) + "within the document to be parsed.");
                    }
                }
                else if (processedFile[index + 1].Equals(string.Empty) || processedFile[index - 1].Equals(string.Empty))
                {
                    // Only logged; the setting is not added to the result.
                    Log.Error("UniversalUnixParser detected a faulty input at line " + index + "within the document to be parsed.");
                }
            }
            return collectedValues;
        }
        /// <summary>
        /// Every token in the range must contain '=', or Substring throws. Commas are removed, and
        /// the split is at the first '=', so "mtu=1500," gives mtu -&gt; "1500". A repeated name
        /// throws.
        /// </summary>
        private static Dictionary<string, string> NestedEqualityParser(string[] inputContent, List<int> nestedContentLines)
        {
            // Initializing Empty Dictionnary To Return
            Dictionary<string, string> returnValue = new Dictionary<string, string>();
            // Iterating Across The Passed In Find Lines
            for (int i = nestedContentLines[0]; i < nestedContentLines[1]; i++)
            {
                // Replacing comma string
                string workingString = inputContent[i].Replace(",", string.Empty);
                // Finding Index of "=" Digit In The String
                int signIndex = workingString.IndexOf("=");
                // Grabing Equality Members As Strings
                string settingName = workingString.Substring(0, signIndex);
                // The value is everything after the first '=', so "a=b=c" gives a -> "b=c".
                string settingValue = workingString.Substring(signIndex + 1, workingString.Length - signIndex - 1);
                // Adding Setting Of Name/Value To Dictionnary At The Index Corresponding To Index In The Working String
                returnValue.Add(settingName, settingValue);
            }
            return returnValue;
        }

        private static List<string> NestedListParser(string[] inputContent, List<int> nestedContentLines)
        {
            // Initializing Empty List To Return
            List<string> returnValue = new List<string>();
            // Iterating Across The Passed In Find Lines
            for(int i = nestedContentLines[0]; i < nestedContentLines[1]; i++)
            {
                returnValue.Add(inputContent[i].Replace(",", string.Empty));
            }
            return returnValue;
        }

        /// <summary>
        /// Matches whole tokens only. Indexes come back in ascending order, which
        /// FindLinesBetweenBrackets relies on.
        /// </summary>
        private static List<int> FindSpecificElementLocations(string[] inputContent, string element)
        {
            List<int> index = new List<int>();
            int currentIndex = 0;
            foreach (string s in inputContent)
            {
                if (s.Equals(element))
                {
                    index.Add(currentIndex);
                }
                currentIndex++;
            }
            return index;
        }
        /// <summary>
        /// Returns [first, end). first is two tokens after '=', skipping '['. end is the first ']'
        /// index beyond first, or 0 if there is none. For example, '=' at 4 and ']' at 8 gives [6,
        /// 8]. An inner array therefore closes the outer value early.
        /// </summary>
        private static List<int> FindLinesBetweenBrackets(int signLocation, List<int> bracketLocations)
        {
            List<int> returnValue = new List<int>();
            int contentFirstLine = signLocation + 2;
            int contentLastLine = 0;
            returnValue.Add(contentFirstLine);
            foreach(int closure in bracketLocations)
            {
                if (closure > contentFirstLine)
                {
                    contentLastLine = closure;
                    break;
                }
            }
            returnValue.Add(contentLastLine);
            return returnValue;
        }
    }
}

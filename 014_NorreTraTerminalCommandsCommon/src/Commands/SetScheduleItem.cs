/*
 * Adds or modifies one schedule entry at root, layout or window level and sends it through
 * NorreTraRemote.SetScheduleItem. The constructor keeps the raw parameter text. Execute splits it,
 * finds the action word at position 0, 1 or 2 to fix the level, reads any layout name and window
 * reference placed before it, and treats the pieces after the schedule text as commands.
 * GetActionType turns the action word into an action and an optional index, and GetScheduleItem
 * uses GetDelayType's pattern match to build an interval, weekly, monthly or date item. Each
 * command is then sent in turn until one returns a result other than Error.
 */
using NorreTra.Common;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetScheduleItem : BaseCommand
    {
        #region Attributes
        /// <summary>
        /// Raw text given to the constructor. Execute parses this instead of its own parameters
        /// argument, and the base class receives an empty string.
        /// </summary>
        private string parameters;
		private SetScheduleActionType actionType;
        private string layoutName;
        private WindowReference windowReference;
        /// <summary>
        /// -1 means no index. GetActionType sets it from the number after the colon, for example 3
        /// for Modify:3.
        /// </summary>
        private int scIndexToModify = -1;
        private ScheduleItemLevel scLevel;
        #endregion

        #region Constructor
        public SetScheduleItem(string parameters) : base(string.Empty)
        {
            this.parameters = parameters;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Always true. All checks happen in Execute, which reports bad input through its return
        /// code.
        /// </summary>
        public override bool IsValid
        {
            get 
            {                
                return true;
            }
        }

        public override string Execute(string parameters)
        {            
            if(!IsStarted)
            {
                return TerminalCommands.Common.Messages.ReturnCodes.NotStarted;
            }
            string[] allParametersSplitted = SplitParameters(input: this.parameters);
            // Even at root level, an action, a schedule and at least one command are needed. The
            // deeper levels raise this minimum to 4 and 5 below.
            if (allParametersSplitted.Length < 3)
            {
                return NorreTraResult.NotSuccessful.ToString();
            }
            // Add must match exactly, while Modify and ModifyOrAdd are matched by prefix because
            // they carry an index such as Modify:2. A word like Modifyx passes here but is turned
            // into Unknown later by GetActionType.
            int IndexOfActionParameter = -1;
            // check action parameter is [0], members working with 0 level
            if ( allParametersSplitted[0].Equals(SetScheduleActionType.Add.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                 allParametersSplitted[0].StartsWith(SetScheduleActionType.Modify.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                 allParametersSplitted[0].StartsWith(SetScheduleActionType.ModifyOrAdd.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                IndexOfActionParameter = 0;
            }
            // check action parameter is [1], members working with 1 level
            else if (allParametersSplitted[1].Equals(SetScheduleActionType.Add.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                 allParametersSplitted[1].StartsWith(SetScheduleActionType.Modify.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                 allParametersSplitted[1].StartsWith(SetScheduleActionType.ModifyOrAdd.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                IndexOfActionParameter = 1;
                // A layout name, the action, the schedule and at least one command make four
                // pieces.
                if (allParametersSplitted.Length < 4)
                {
                    return NorreTraResult.NotSuccessful.ToString();
                }
            }
            // check action parameter is [2], members working with 2 level
            else if (allParametersSplitted[2].Equals(SetScheduleActionType.Add.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                 allParametersSplitted[2].StartsWith(SetScheduleActionType.Modify.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                 allParametersSplitted[2].StartsWith(SetScheduleActionType.ModifyOrAdd.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                IndexOfActionParameter = 2;
                // A layout name, a window reference, the action, the schedule and at least one
                // command make five pieces.
                if (allParametersSplitted.Length < 5)
                {
                    return NorreTraResult.NotSuccessful.ToString();
                }
            }
            else
            {
                return NorreTraResult.NotSuccessful.ToString();
            }

            string actionParameter;
            string scheduleParameter;
            if (IndexOfActionParameter == 0) // this means 0 level                                
            {
                actionParameter = allParametersSplitted[0];
                scheduleParameter = allParametersSplitted[1];                
                // At root level layoutName and windowReference are not assigned. They keep
                // whatever values the fields already hold, and those values are copied onto the
                // item later.
                scLevel = ScheduleItemLevel.Root;
            }
            else if (IndexOfActionParameter == 1) // this means 1 level                                
            {                
                layoutName = allParametersSplitted[0];
                actionParameter = allParametersSplitted[1];
                scheduleParameter = allParametersSplitted[2];
                scLevel = ScheduleItemLevel.Layout;
            }
            else // this means 2 level
            {                
                layoutName = allParametersSplitted[0];
                windowReference = new WindowReference(allParametersSplitted[1]);
                actionParameter = allParametersSplitted[2];                
                scheduleParameter = allParametersSplitted[3];
                scLevel = ScheduleItemLevel.Window;
            }
            
            // The index from Modify:n or ModifyOrAdd:n lands in scIndexToModify, while Add leaves
            // it at -1.
            GetActionType(actionParameter, out actionType, out scIndexToModify);
            
            if(actionType == SetScheduleActionType.Unknown)
            {
                return TerminalCommands.Common.Messages.ReturnCodes.InvalidParameter;
            }

            List<string> commandsToSet = new List<string>();

            // Commands start two places after the action, which skips the schedule text. For
            // example, with the action at position 1, pieces 3 onward are commands.
            for (int iCommandsIndex = IndexOfActionParameter + 2; iCommandsIndex < allParametersSplitted.Length; iCommandsIndex ++)
            {
                string currentCommand = allParametersSplitted[iCommandsIndex];
                // Take the first word, so we can get the command name
                string commandNameToValidate = currentCommand.Split(' ')[0];
                // Only the first word is checked against the level. A single command unsupported
                // at this level rejects the whole request before anything is sent.
                if (!NorreTraUtils.IsScheduleCommandValid(commandNameToValidate, scLevel))
                {
                    return TerminalCommands.Common.Messages.ReturnCodes.NotSupported;
                }
                // Collapses each doubled quote into a single quote before the command is stored.
                currentCommand = currentCommand.Replace("\"\"", "\"");                
                commandsToSet.Add(currentCommand);
            }

            // Null means the schedule text matched no pattern or held an impossible date, such as
            // 31/4/2024, since April has 30 days.
            BaseScheduleItem scItem = GetScheduleItem(scheduleParameter);
            if (scItem == null)
            {
                return TerminalCommands.Common.Messages.ReturnCodes.InvalidParameter;
            }
           
            // The same item object is reused for every command, and only its Command property
            // changes between remote calls.
            scItem.LayoutName = layoutName;
            scItem.WindowReference = windowReference;

            NorreTraResult result = NorreTraResult.Error;

            // The loop stops at the first result that is not Error, so later commands are sent
            // only while earlier ones return Error. If every call returns Error, the last Error is
            // returned.
            foreach (string command in commandsToSet)
            {
                scItem.Command = command;
                result = NorreTraRemote.SetScheduleItem(scItem: scItem,
                                                           scActionType: actionType,
                                                           scIndex: scIndexToModify);

                // if not error, just return the actual result (success or not successful)
                if(result != NorreTraResult.Error)
                {
                    return result.ToString();
                }
            }

            return result.ToString();            
        }
        #endregion

        /// <summary>
        /// Add is accepted only without a colon, while Modify and ModifyOrAdd need exactly one
        /// colon followed by an integer. For example, Add gives Add and -1, Modify:3 gives Modify
        /// and 3, and Add:1 or Modify:x give Unknown.
        /// </summary>
        private void GetActionType(string parameter, out SetScheduleActionType actionType, out int scIndexToModify)
        {
            actionType = SetScheduleActionType.Unknown;
            scIndexToModify = -1;

            string[] actionTypeSplitted = parameter.Split(':');
            string actionTypeString = actionTypeSplitted[0];

            // If it is an Add action type, there should no be index
            if(actionTypeSplitted.Length == 1 && 
                actionTypeString.Equals(SetScheduleActionType.Add.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                    actionType = SetScheduleActionType.Add;
                    return;
            }
            else if(actionTypeSplitted.Length == 2) // There can be an index
            {
                if (actionTypeString.Equals(SetScheduleActionType.Modify.ToString(), StringComparison.InvariantCultureIgnoreCase) &&
                    int.TryParse(actionTypeSplitted[1], out scIndexToModify))
                {
                    actionType = SetScheduleActionType.Modify;
                }                

                if (actionTypeString.Equals(SetScheduleActionType.ModifyOrAdd.ToString(), StringComparison.InvariantCultureIgnoreCase) &&
                    int.TryParse(actionTypeSplitted[1], out scIndexToModify))
                {
                    actionType = SetScheduleActionType.ModifyOrAdd;
                }                
            }                        
        }

        /// <summary>
        /// The four patterns are anchored at both ends and tried in order, so the first full match
        /// decides the type. For example, "Interval,1:30:15" is Interval, "Monday,08:30" is Weekly,
        /// "15,23:59" is Monthly and "1/2/2024,07:05" is Date.
        /// </summary>
        private ScheduleDelayType GetDelayType(string parameter)
        {
            ScheduleDelayType type = ScheduleDelayType.Unknown;
            
            Regex intervalType = new Regex(@"^Interval,\d+:\d+:\d+$", RegexOptions.IgnoreCase);
            Regex weeklyType = new Regex(@"^(Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday),([0-1][0-9]|2[0-3]):[0-5][0-9]$", RegexOptions.IgnoreCase);
            Regex monthlyType = new Regex(@"^([1-9]|0[1-9]|[1-2][0-9]|3[0-1]),([0-1][0-9]|2[0-3]):[0-5][0-9]$", RegexOptions.IgnoreCase);
            // Accepts day/month/year with years from 1400 to 9999 and days 1 to 31 for every
            // month. Whether the day exists in that month is checked later in GetScheduleItem.
            Regex dateType = new Regex(@"^([1-9]|0[1-9]|[1-2][0-9]|3[0-1])/([1-9]|0[1-9]|1[0-2])/(1[4-9]|[2-9][0-9])[0-9][0-9],([0-1][0-9]|2[0-3]):[0-5][0-9]$", RegexOptions.IgnoreCase);
           
            if (intervalType.Match(parameter).Length > 0)
            {
                type = ScheduleDelayType.Interval;
            }
            else if (weeklyType.Match(parameter).Length > 0)
            {
                type = ScheduleDelayType.Weekly;
            }
            else if (monthlyType.Match(parameter).Length > 0)
            {
                type = ScheduleDelayType.Monthly;
            }
            else if (dateType.Match(parameter).Length > 0)
            {
                type = ScheduleDelayType.Date;
            }
			return type;
        }

        /// <summary>
        /// Returns null for any text that GetDelayType rejects or that fails parsing. Otherwise it
        /// returns the item class that matches the detected type.
        /// </summary>
        private BaseScheduleItem GetScheduleItem(string parameter)
        {
            BaseScheduleItem scheduleItem = null;
            ScheduleDelayType type = ScheduleDelayType.Unknown;
            int year = 0;
            int month = 1;
            int day = 1;
            int hour = 0;
            int minute = 0;
            int second = 0;

            type = GetDelayType(parameter);
            if (type == ScheduleDelayType.Unknown)
            {
                return null;
            }

            switch (type)
            {
                case ScheduleDelayType.Interval:
                    String[] spl = parameter.Split(',');
                    var splTime = spl[1].Split(':');                    
                    if (splTime.Length != 3 ||
                        !int.TryParse(splTime[0], out hour) ||
                        !int.TryParse(splTime[1], out minute) ||
                        !int.TryParse(splTime[2], out second)) { return null; }
                    // The interval becomes total seconds. For "Interval,1:30:15" that is 1*3600 +
                    // 30*60 + 15 = 5415.
                    scheduleItem = new IntervalScheduleItem()
                    {
                        IntervalTimeInSeconds = hour * 60 * 60 +
                                                minute * 60 + 
                                                second 
                    };
                    break;
                case ScheduleDelayType.Weekly:
                    spl = parameter.Split(',');
                    string dayofweek = spl[0];                    
                    splTime = spl[1].Split(':');                    
                    WeeklyScheduleItem weeklyItem = new WeeklyScheduleItem();
                    // DayOfWeek
                    try
                    {
                        // The parse ignores case, so "monday" works. On failure the method yields
                        // null, because scheduleItem is still unset at this point.
                        weeklyItem.DayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayofweek, true);
                    }
                    catch(Exception)
                    {
                        return scheduleItem;
                    }                    
                    // Hour and Minute
                    if (splTime.Length != 2 ||
                        !int.TryParse(splTime[0], out hour) ||
                        !int.TryParse(splTime[1], out minute)) { return null; }
                    weeklyItem.Hour = hour;
                    weeklyItem.Minute = minute;
                    scheduleItem = weeklyItem;
                    break;
                case ScheduleDelayType.Monthly:
                    spl = parameter.Split(',');
                    // The pattern already limits the day to 1 through 31, written with or without
                    // a leading zero.
                    if (!int.TryParse(spl[0], out day))
                    {
                        return null;
                    }
                    splTime = spl[1].Split(':');                    
                    if (splTime.Length != 2 ||
                        !int.TryParse(splTime[0], out hour) ||
                        !int.TryParse(splTime[1], out minute)) { return null; }
                    MonthlyScheduleItem monthlyItem = new MonthlyScheduleItem();
                    scheduleItem = monthlyItem;
                    monthlyItem.DayOfMonth = day;
                    monthlyItem.Hour = hour;
                    monthlyItem.Minute = minute;
                    scheduleItem = monthlyItem;
                    break;
                case ScheduleDelayType.Date:
                    spl = parameter.Split(',');
                    var splDate = spl[0].Split('/');
                    if (splDate.Length != 3 ||
                        !int.TryParse(splDate[0], out day) ||
                        !int.TryParse(splDate[1], out month) ||
                        !int.TryParse(splDate[2], out year))
                    {
                        return null;
                    }
                    splTime = spl[1].Split(':');                                        
                    if (splTime.Length != 2 ||
                        !int.TryParse(splTime[0], out hour) ||
                        !int.TryParse(splTime[1], out minute)) { return null; }
                    // Rejects days past the end of the month, such as 29/2 in a non-leap year,
                    // before the DateTime constructor would throw for them.
                    if (day > DateTime.DaysInMonth(year, month))
                    {
                        return null;
                    }
                    // Seconds are fixed at 0, because the date format carries only hours and
                    // minutes.
                    scheduleItem = new DateScheduleItem()
                    {
                        DateTime = new DateTime(year, month, day, hour, minute, 0)
                    };
                    break;
                default:
                    return null;
            }

            return scheduleItem;
        }
    }
}

/*
 * Turns one line of Telnet text into a command object and a reply. The first word of the message
 * is looked up in a static registry of command types. The matching type is built with the rest of
 * the text as its constructor argument and then executed, and any exception is mapped to a return
 * code. SetCommandTypeArray must supply the types before any message is looked up, since every
 * lookup searches the array it stores. When the dispatcher is in primary mode with a virtual wall
 * selected, messages go to devices instead of running locally. Commands marked with a
 * listener-event attribute also yield a comma-separated notification, and the property attribute
 * at the end describes how a command parameter is found, by position or by token.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.OPXMaster;
using NorreTra.TerminalCommands.Common.TypeConverters;
using NorreTra.TerminalCommands.Common.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace NorreTra.TerminalCommands.Common
{
    public static class NorreTraCommands
    {
        /// <summary>
        /// Set only by SetCommandTypeArray and null until then. Array.Find on a null array throws,
        /// which ProcessTelnetCommand reports as an internal error; in the hidden-command branch
        /// that throw is swallowed and the message becomes an invalid command.
        /// </summary>
        private static Type[] commandTypes;

        /// <summary>
        /// Registers the project's converters with TypeDescriptor, so TypeDescriptor.GetConverter
        /// for these geometry, flag and window types returns them. The static constructor runs
        /// before the first use of any member of this class.
        /// </summary>
        static NorreTraCommands()
        {
            TypeDescriptor.AddAttributes(typeof(Rectangle), new Attribute[] { new TypeConverterAttribute(typeof(RectConverter)) });
            TypeDescriptor.AddAttributes(typeof(RectangleF), new Attribute[] { new TypeConverterAttribute(typeof(RectConverterF)) });
            TypeDescriptor.AddAttributes(typeof(Flag), new Attribute[] { new TypeConverterAttribute(typeof(FlagConverter)) });
            TypeDescriptor.AddAttributes(typeof(WindowReference), new Attribute[] { new TypeConverterAttribute(typeof(WindowReferenceConverter)) });
            TypeDescriptor.AddAttributes(typeof(Point<int>), new Attribute[] { new TypeConverterAttribute(typeof(PointConverter)) });
            TypeDescriptor.AddAttributes(typeof(Point<float>), new Attribute[] { new TypeConverterAttribute(typeof(PointConverterF)) });
        }

        /// <summary>
        /// Copies the list into the array that every lookup searches, so replacing it later changes
        /// which commands are recognised. A null list throws here; otherwise it returns true.
        /// </summary>
        public static bool SetCommandTypeArray(List<Type> commandTypeList)
        {
            commandTypes = commandTypeList.ToArray();
            return true;
        }

        /// <summary>
        /// For callers that have no use for the listener notification, which is discarded.
        /// </summary>
        public static bool PerformTelnetCommand(string telnetMessage, out string response)
        {
            string listenerMessage;
            return PerformTelnetCommand(telnetMessage, out response, out listenerMessage);
        }

        public static bool PerformTelnetCommand(string telnetMessage, out string response, out string listenerMessage)
        {
            // Forwarding needs both primary mode and a selected virtual wall name; if either is
            // missing, the command runs on this machine.
            if (NorreTraCommandDispatcher.Instance.IsInPrimaryMode && NorreTraCommandDispatcher.Instance.CurrentVirtualWallName != null)
            {
                return NorreTraCommandDispatcher.Instance.DispatchToDevices(telnetMessage, out response, out listenerMessage);
            }
            else
            {
                return ProcessTelnetCommand(telnetMessage, out response, out listenerMessage);
            }
        }

        /// <summary>
        /// The first space-separated word names the command, and everything after it, with leading
        /// spaces removed, is the single string passed to the command's constructor. For example,
        /// "WindowDelete Main 2" gives commandName "WindowDelete" and parameters "Main 2". A name
        /// written as ***Name*** is searched only among types carrying Undocumented, and a plain
        /// name only among types without it, so neither kind is reachable through the other form.
        /// Names match the type's Name, ignoring case. An unknown name throws
        /// InvalidCommandException rather than returning null.
        /// </summary>
        public static BaseCommand GetCommandObject(string telnetMessage, out string commandName, out string commandParameters,
                out Type commandType)
        {
            BaseCommand command = null;
            commandName = string.Empty;
            commandParameters = string.Empty;
            commandType = null;

            string[] commandList = telnetMessage.Split(new char[] { ' ' });

            string commandString = commandList[0];

            // Build the parameter string according to what is left after the command string is removed
            string paramString = string.Empty;
            // Equal lengths mean the message contains no space, so there are no parameters. A
            // message that starts with a space gives an empty first word, which matches no type
            // name.
            if (commandString.Length != telnetMessage.Length)
            {
                paramString = telnetMessage.Remove(0, commandString.Length).TrimStart();
            }


            //
            // Find the type of command based on the first entry from
            // the incoming Telnet string
            //
            if (commandString.StartsWith("***"))
            {
                try
                {
                    // Look for an Undocumented Command Hidden Command
                    commandString = commandString.Remove(0, 3);
                    // Three characters are removed from each end whatever they are, so ***Reset***
                    // becomes Reset. A word shorter than six characters makes Remove throw
                    // ArgumentOutOfRangeException; the empty catch absorbs it and commandType
                    // stays null.
                    commandString = commandString.Remove(commandString.Length - 3, 3);
                    commandType = Array.Find(commandTypes, 
                        c => c.Name.Equals(commandString, StringComparison.InvariantCultureIgnoreCase)
                        && c.GetCustomAttributes(typeof(Undocumented),false).Length != 0);
                }
                catch
                {
                    // Handled below
                }
            }
            else
            {
                // Look for a regular Command
                commandType = Array.Find(commandTypes,
                        c => c.Name.Equals(commandString, StringComparison.InvariantCultureIgnoreCase)
                        && c.GetCustomAttributes(typeof(Undocumented), false).Length == 0);
            }

            // return the name of the command
            commandName = commandString;

            // Return the parameters
            commandParameters = paramString;

            if (commandType == null)
            {
                throw new BaseCommand.InvalidCommandException();
            }
            else
            {
                // Needs a public constructor taking one string. If that constructor throws,
                // Activator wraps the exception in TargetInvocationException, which
                // ProcessTelnetCommand unpacks. If no such constructor exists,
                // MissingMethodException is thrown and reported as an internal error.
                command = (BaseCommand)Activator.CreateInstance(commandType, new object[] { paramString });

            }
            return command;
        }

        /// <summary>
        /// Runs the command locally and always assigns response: the command's own reply on
        /// success, otherwise one of the Messages.ReturnCodes values with a return of false.
        /// listenerMessage stays empty unless the command carries a listener event and its reply
        /// counts as success.
        /// </summary>
        public static bool ProcessTelnetCommand(string telnetMessage, out string response, out string listenerMessage)
        {
            listenerMessage = string.Empty;

            ILogger logger = LogManager.GetLogger<BaseCommand>();

            logger.Debug(() => string.Format("TelnetServer received {0}", telnetMessage) );

            // A starting value only; every path below overwrites it before it is returned.
            string retString = Messages.ReturnCodes.InvalidCommand;
            bool success;
            try
            {
                try
                {
                    //
                    // Find the type of command based on the first entry from
                    // the incoming Telnet string
                    //
                    string commandName = string.Empty;
                    string commandParameters = string.Empty; ;
                    Type commandType = null;

                    BaseCommand command = GetCommandObject(telnetMessage, out commandName, out commandParameters,
                        out commandType);

                    if (command != null)
                    {
                        //
                        // Execute the command and hold on to the response
                        // The command response may contain the result value
                        // of the command as well.
                        //
                        retString = command.Execute(string.Empty);

                        //
                        // If this command should generate a listener message,
                        // create one.
                        //
                        if (Attribute.GetCustomAttribute(command.GetType(), typeof(BaseCommand.ListenerEventAttribute))
                            != null)
                        {
                            // Only a reply of exactly the Ok text, or an all-digit string such as
                            // "4", counts as success here. Any other reply, including an error
                            // text returned without throwing, produces no listener message.
                            if (retString == NorreTraResult.Ok.ToString() || Regex.IsMatch(retString,@"^\d+$",RegexOptions.Compiled))
                            {
                                var attrs = command.GetType().GetCustomAttribute<BaseCommand.ListenerEventAttribute>();

                                // The raw parameter text is split again because the notification
                                // needs individual values, such as the name at index 0 and, for
                                // renames or window changes, the value at index 1.
                                string[] paramList = BaseCommand.SplitParameters(commandParameters);

                                switch (attrs.ListenerEventType)
                                {
                                    case BaseCommand.ListenerEventAttribute.EventType.SourceCommand:
                                        listenerMessage = DisplaySourceListenerEvent(attrs.ListenerEvent, paramList);
                                        break;
                                    case BaseCommand.ListenerEventAttribute.EventType.WindowCommand:
                                        // If the window was added, the reply is the window index, otherwise it's the second parameter
                                        var windowIndex = attrs.ListenerEvent == BaseCommand.ListenerEventAttribute.Event.Add ? retString : paramList[1];
                                        // paramList[0] is passed as the layout name. If the
                                        // command had fewer parameters than these indexes need,
                                        // the resulting IndexOutOfRangeException falls to the
                                        // general handler and is reported as an internal error.
                                        listenerMessage = DisplayWindowListenerEvent(attrs.ListenerEvent, paramList[0], windowIndex);
                                        break;
                                    case BaseCommand.ListenerEventAttribute.EventType.LayoutCommand:
                                        listenerMessage = DisplayLayoutListenerEvent(attrs.ListenerEvent, paramList[0]);
                                        break;
                                }
                            }
                        }

                    }
                }
                catch (TargetInvocationException tie)
                {
                    Console.WriteLine("Exception:" + tie.Message);
                    logger.Debug(() => string.Format("NorreTra Command error {0}", tie.Message));

                    // Constructor failures arrive wrapped. This check looks two levels down and
                    // matches the exception by its message text, not its type, then throws a
                    // mapped exception so the outer handlers turn it into a return code. For
                    // example, an inner message containing "NotSupportedException" yields
                    // NotSupported.
                    if (tie.InnerException != null && tie.InnerException.InnerException != null
                        && tie.InnerException.InnerException.Message != null)
                    {
                        if (tie.InnerException.InnerException.Message.Contains("InvalidParameterException"))
                        {
                            throw new BaseCommand.InvalidParameterException();
                        }
                        if (tie.InnerException.InnerException.Message.Contains("InvalidCommandException"))
                        {
                            throw new BaseCommand.InvalidCommandException();
                        }
                        if (tie.InnerException.InnerException.Message.Contains("NotSupportedException"))
                        {
                            throw new NotSupportedException();
                        }
                    }

                    // Also reached when the nested exceptions are absent, so any wrapped failure
                    // without a recognised message is reported as an invalid parameter.
                    throw new BaseCommand.InvalidParameterException();
                }
                // Reached only when the command was found, built and executed, and the listener
                // step finished, all without an exception.
                success = true;
            }
            catch (BaseCommand.InvalidParameterException)
            {
                retString = Messages.ReturnCodes.InvalidParameter;
                success = false;
            }
            catch (BaseCommand.InvalidCommandException)
            {
                retString = Messages.ReturnCodes.InvalidCommand;
                success = false;
            }
            catch (NotSupportedException)
            {
                retString = Messages.ReturnCodes.NotSupported;
                success = false;
            }
            catch (ArgumentOutOfRangeException)
            {
                // Out-of-range failures that escape unwrapped are treated as a bad parameter, not
                // as an internal error.
                retString = Messages.ReturnCodes.InvalidParameter;
                success = false;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception:" + e.Message);
                logger.Debug(() => string.Format("NorreTra Command error {0}", e.Message));
                // Any other exception, such as a null command array or a missing constructor, is
                // logged and reported as an internal error.
                retString = Messages.ReturnCodes.InternalError;
                success = false;
            }

            response = retString;
            logger.Debug(() => string.Format("TelnetServer response {0}", retString));

            return success;
        }

        /// <summary>
        /// Builds Source,&lt;verb&gt;,"&lt;name&gt;". For Rename, the second value is appended
        /// after a space, so Rename with ["Cam1","Cam2"] gives Source,Renamed,"Cam1" "Cam2". An
        /// event value outside the four cases adds no verb, leaving two adjacent commas.
        /// </summary>
        private static string DisplaySourceListenerEvent(BaseCommand.ListenerEventAttribute.Event e, string[] paramList)
        {
            string retMsg = "Source";
            retMsg += ",";

            switch (e)
            {
                case BaseCommand.ListenerEventAttribute.Event.Add:
                    retMsg += "Created";
                    break;
                case BaseCommand.ListenerEventAttribute.Event.Change:
                    retMsg += "Changed";
                    break;
                case BaseCommand.ListenerEventAttribute.Event.Delete:
                    retMsg += "Deleted";
                    break;
                case BaseCommand.ListenerEventAttribute.Event.Rename:
                    retMsg += "Renamed";
                    break;
            }

            retMsg += ",";
            retMsg += "\"";
            retMsg += paramList[0];
            retMsg += "\"";

            if (e == BaseCommand.ListenerEventAttribute.Event.Rename)
            {
                retMsg += " \"";
                retMsg += paramList[1];
                retMsg += "\"";
            }

            return retMsg;
        }

        /// <summary>
        /// Produces Window,&lt;verb&gt;,"&lt;layout&gt;" &lt;index&gt;; for example, Add on layout
        /// Main with reply 3 gives Window,Created,"Main" 3. Rename has no case here, so it yields
        /// Window,, followed by the layout and index.
        /// </summary>
        private static string DisplayWindowListenerEvent(BaseCommand.ListenerEventAttribute.Event e, string layoutName, string windowIndex)
        {
            string retMsg = "Window";
            retMsg += ",";
            switch (e)
            {
                case BaseCommand.ListenerEventAttribute.Event.Add:
                    retMsg += "Created";
                    break;
                case BaseCommand.ListenerEventAttribute.Event.Change:
                    retMsg += "Changed";
                    break;
                case BaseCommand.ListenerEventAttribute.Event.Delete:
                    retMsg += "Deleted";
                    break;
            }

            retMsg += ",";
            retMsg += "\"";
            retMsg += layoutName;
            retMsg += "\"";
            retMsg += " ";
            retMsg += windowIndex;

            return retMsg;
        }
        /// <summary>
        /// Same shape as the source message but with no second value: Delete on Main gives
        /// Layout,Deleted,"Main", and for Rename only the first parameter appears.
        /// </summary>
        private static string DisplayLayoutListenerEvent(BaseCommand.ListenerEventAttribute.Event e, string layoutName)
        {
            string retMsg = "Layout";
            retMsg += ",";
            switch (e)
            {
                case BaseCommand.ListenerEventAttribute.Event.Add:
                    retMsg += "Created";
                    break;
                case BaseCommand.ListenerEventAttribute.Event.Change:
                    retMsg += "Changed";
                    break;
                case BaseCommand.ListenerEventAttribute.Event.Delete:
                    retMsg += "Deleted";
                    break;
                case BaseCommand.ListenerEventAttribute.Event.Rename:
                    retMsg += "Renamed";
                    break;
            }

            retMsg += ",";
            retMsg += "\"";
            retMsg += layoutName;
            retMsg += "\"";

            return retMsg;
        }
    } // class



    /// <summary>
    /// Allowed on properties only, once per property, and not inherited by overriding properties.
    /// The two constructors choose the ParseType; every property has a setter, so named arguments
    /// can add the rest, and DefaultValue stays null unless set that way.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class NorreTraParameterAttribute : Attribute
    {
        /// <summary>
        /// Positional form: the value comes from the parameter slot given by order. ValidationType
        /// is left at the enum's default value here, whereas the token form sets None explicitly.
        /// </summary>
        public NorreTraParameterAttribute(int order, Type valueType)
        {
            ParseType = ParseType.Position;
            Position = order;
            ValueType = valueType;
            UseDelimiter = false;
        }

        /// <summary>
        /// Token form: the value is located by the given start marker, and Position is -1 rather
        /// than a slot index.
        /// </summary>
        public NorreTraParameterAttribute(string valueStartID, Type valueType)
        {
            ParseType = ParseType.Token;
            Position = -1;
            ValueType = valueType;
            Token = valueStartID;
            UseDelimiter = false;
            ValidationType = DataValidation.None;
        }

        public ParseType ParseType { get; set; }
        public int Position { get; set; }
        public Type ValueType { get; set; }
        public string Token { get; set; }
        public bool UseDelimiter { get; set; }
        public object DefaultValue { get; set; }
        public DataValidation ValidationType { get; set; }
    }
}

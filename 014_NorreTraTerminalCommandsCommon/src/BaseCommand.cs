/*
 * Turns a command's raw parameter text into typed property values on a derived command object. The
 * constructor splits the text with SplitParameters into quote-aware sections. It then passes every
 * property that carries NorreTraParameterAttribute to ProcessPropertyAttribute, which picks a
 * section by position or by token prefix, strips any token and colon delimiter, converts the text,
 * assigns it and marks the section processed. Any section left unprocessed, or a false IsValid
 * afterwards, makes the constructor throw InvalidParameterException, so a constructed command has
 * already passed parsing. Derived types implement Execute and reach the running service through
 * the NorreTraRemote IPC proxy.
 */
namespace NorreTra.TerminalCommands.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using NorreTra.Common;
    using NorreTra.Common.Logging;
    using NorreTra.Remoting;
    using NorreTra.TerminalCommands.Common.TypeConverters;
    using NorreTra.TerminalCommands.Common.Utilities;

    /// <summary>
    /// Parses the text parameters of a command into properties marked with
    /// NorreTraParameterAttribute, using reflection, and then checks that every section was consumed.
    /// Derived commands supply validation and execution.
    /// </summary>
    public abstract class BaseCommand
    {
        /// <summary>
        /// Thrown from the constructor and from ProcessPropertyAttribute when the parameter text
        /// cannot be mapped onto the command's properties or fails a validation check.
        /// </summary>
        public class InvalidParameterException : Exception { }
        public class InvalidCommandException : Exception { }

        /// <summary>
        /// Represents a section in the command string that has been processed. 
        /// </summary>
        private class CommandSection
        {
            public CommandSection(string command)
            {
                this.Command = command;
                this.Processed = false;
            }
            public string Command { get; set; }
            /// <summary>
            /// Set by ProcessPropertyAttribute when a property takes this section; the constructor
            /// throws for any section still false after all properties are handled.
            /// </summary>
            public bool Processed { get; set; }
        }

        /// <summary>
        /// Attribute that stores an entity kind and an event kind passed to its constructor and
        /// exposes both read-only.
        /// </summary>
        public class ListenerEventAttribute : Attribute
        {
            public enum EventType
            {
                SourceCommand,
                WindowCommand,
                LayoutCommand
            }

            public enum Event
            {
                Add,
                Change,
                Rename,
                Delete
            }

            private EventType listenerEventType;
            private Event listenerEvent;

            public ListenerEventAttribute(EventType t, Event e)
            {
                listenerEventType = t;
                listenerEvent = e;
            }

            public EventType ListenerEventType
            {
                get { return this.listenerEventType; }
            }

            public Event ListenerEvent
            {
                get { return this.listenerEvent; }
            }
        }

        /// <summary>
        /// Splits on spaces outside double quotes and drops runs of spaces, so a  "b c" d yields a,
        /// b c and d. A closing quote ends the section even without a following space. A doubled
        /// quote inside a quoted part is kept as two quote characters. A closing quote followed by
        /// a comma continues the section, so "x",y yields x,y. An unterminated quote keeps the rest
        /// of the text as the last section.
        /// </summary>
        public static string[] SplitParameters(string input)
        {
            List<string> result = new List<string>();
            StringBuilder current = new StringBuilder();
            int i = 0;
            bool inString = false;

            // The do-while reads input[0] before any length test, so null or empty input must
            // return an empty array here.
            if (string.IsNullOrEmpty(input))
            {
                return result.ToArray();
            }

            do
            {
                switch (input[i])
                {
                    case ' ':
                        if (inString)
                        {
                            current.Append(input[i]);
                        }
                        else if (current.Length > 0)
                        {
                            result.Add(current.ToString());
                            current.Remove(0, current.Length);
                        }
                        break;
                    case '\"':
                        if (inString)
                        {
                            if ((i + 1 < input.Length) && (input[i + 1] == '\"'))
                            {
                                current.Append("\"\"");
                                i++;
                            }
                            else if ((i + 1 < input.Length) && (input[i + 1] == ','))
                            {
                                i++;
                                inString = false;
                                current.Append(input[i]);
                            }
                            else
                            {
                                // A closing quote emits the section even when it is empty, so ""
                                // produces an empty-string section; this is how a caller passes an
                                // explicitly empty value.
                                inString = false;
                                result.Add(current.ToString());
                                current.Remove(0, current.Length);
                            }
                        }
                        else
                        {
                            inString = true;
                        }
                        break;
                    default:
                        current.Append(input[i]);
                        break;
                }

                i++;
            }

            while (i < input.Length);

            // Flushes the last unquoted section, or the rest of an unterminated quoted one.
            if (current.Length > 0)
            {
                result.Add(current.ToString());
            }
            return result.ToArray();
        }

        /// <summary>
        /// Derived property setters run inside this base constructor. Derived field initializers
        /// have already run, but derived constructor bodies have not, so setters and IsValid may
        /// only rely on initialized fields.
        /// </summary>
        public BaseCommand(string parameters)
        {
            // SetPassword parameters are replaced by **** in both log lines, while CommandString
            // keeps the raw text.
            string loggedParameters = (this.GetType() == typeof(NorreTra.TerminalCommands.Common.Commands.SetPassword)) ? "****" : parameters;
            this.Log().Debug(() => string.Format("NorreTra command =  {0} with parameters [{1}]", this.GetType(), loggedParameters));

            this.CommandString = this.GetType().Name + " " + parameters;
            this.Log("CommandsSet").Info(this.GetType().Name + " " + loggedParameters);

            string[] splitParams = SplitParameters(parameters);
            CommandSection[] sections = new CommandSection[splitParams.Length];
            for (int i = 0; i < splitParams.Length; i++)
            {
                sections[i] = new CommandSection(splitParams[i]);
            }

            Type classType = this.GetType();
            var props = classType.GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(NorreTraParameterAttribute)));
            // With no sections, for example empty or all-space parameter text, nothing is parsed:
            // properties keep their field values and DefaultValue is not applied.
            if (sections.Length > 0)
            {

                foreach (PropertyInfo p in props)
                {
                    // A false return means no section applied to the property, so a non-null
                    // DefaultValue is assigned instead. Validation and conversion failures inside
                    // the call are thrown, not returned.
                    if (!ProcessPropertyAttribute(p, sections))
                    {
                        NorreTraParameterAttribute param = (NorreTraParameterAttribute)Attribute.GetCustomAttribute(p, typeof(NorreTraParameterAttribute));
                        if (param.DefaultValue != null)
                        {
                            p.SetValue(this, param.DefaultValue);
                        }
                    }
                }
            }

            // Any section that no property claimed rejects the whole command, for example a stray
            // third word on a two-parameter command.
            foreach (var s in sections)
            {
                if (!s.Processed)
                {
                    this.Log().Debug(() => string.Format("InvalidParameterException: The telnet message was not recognized as a command because of the following:\n {0}", s.Command));
                    throw new InvalidParameterException();
                }
            }

            // IsValid is evaluated only after all assignments, so it can test combinations of
            // properties.
            if (!this.IsValid)
            {
                this.Log().Debug(() => "InvalidParameterException: The telnet message was not recognized as a command because of the following:\n");
                throw new InvalidParameterException();
            }
        }

        public string CommandString { get; private set; }

        /// <summary>
        /// Returns false instead of throwing when the remote service cannot be reached, so Execute
        /// implementations can test it first and return a not-started code.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                try
                {
                    return this.NorreTraRemote.IsStarted;
                }
                catch
                {
                    return false;
                }
            }
        }
        public abstract bool IsValid { get; }
        public abstract string Execute(string parameters);

        /// <summary>
        /// Each access builds a new .NET Remoting proxy for the same IPC endpoint. Obtaining the
        /// proxy does not contact the server, so connection failures show up on the first member
        /// call.
        /// </summary>
        protected INorreTraRemote NorreTraRemote
        {
            get
            {
                return Activator.GetObject(typeof(INorreTraRemote), "ipc://MyIpcChannel/RemoteAccess.rem") as INorreTraRemote;
            }
        }

        /// <summary>
        /// Finds and converts the value for one property. Position parsing takes the section at the
        /// attribute's index; Token parsing takes any section that starts with the token, ignoring
        /// case. Returns false when no section applies, which leaves the caller to apply a default,
        /// and true once the property has been assigned.
        /// </summary>
        private bool ProcessPropertyAttribute(PropertyInfo p, CommandSection[] commandSections)
        {
            NorreTraParameterAttribute attr = (NorreTraParameterAttribute)Attribute.GetCustomAttribute(p, typeof(NorreTraParameterAttribute));
            string param = string.Empty;

            Type classType = this.GetType();
            if (attr.ParseType == ParseType.Position)
            {
                // A position past the end leaves the property unassigned, for example Position 1
                // when only one section was given.
                if (attr.Position <= commandSections.Count() - 1)
                {
                    param = commandSections[attr.Position].Command;

                    // If the position contains a slash parameter (such as /F or /ALL), this is not valid. 
                    if ((classType != typeof(NorreTra.TerminalCommands.Common.Commands.Dir))
                        && (classType != typeof(NorreTra.TerminalCommands.Common.Commands.SetLayoutImage))
                        && (classType != typeof(NorreTra.TerminalCommands.Common.Commands.SetWindowImageOverlay))
                        && (classType != typeof(NorreTra.TerminalCommands.Common.Commands.SetSourceImageOverlay))
                        && (classType != typeof(NorreTra.TerminalCommands.Common.Commands.SetPassword))
                        && (classType != typeof(NorreTra.TerminalCommands.Common.Commands.CreateRecording))
                        && param.StartsWith("/"))
                    {
                        // Declining here leaves a slash section such as /ALL at a property's
                        // position free for a token property to claim, unless the command type is
                        // one of those listed above.
                        return false;
                    }

                    // SetPassword appends every later section to its value and marks those
                    // sections processed so the leftover check passes. Unquoted spaces are not
                    // kept, so sections a and b give ab. A doubled quote then becomes a single
                    // quote.
                    if (classType == typeof(NorreTra.TerminalCommands.Common.Commands.SetPassword))
                    {
                        // An empty first section followed by more text is rejected.
                        if ((param == string.Empty) && commandSections.Length > 1)
                        {
                            throw new InvalidParameterException();
                        }

                        for (int i = attr.Position + 1; i < commandSections.Length; i++)
                        {
                            param = param + commandSections[i].Command;
                            commandSections[i].Processed = true;
                        }

                        param = param.Replace("\"\"", @"""");
                    }

                    commandSections[attr.Position].Processed = true;
                }
                else
                {
                    return false;
                }
            }
            else if (attr.ParseType == ParseType.Token)
            {
                bool tokenExists = false;
                // Every matching section is marked processed and the last match supplies the
                // value, so a repeated token does not trigger the leftover check.
                for (int i = 0; i < commandSections.Length; i++)
                {
                    if (commandSections[i].Command.StartsWith(attr.Token, StringComparison.InvariantCultureIgnoreCase))
                    {
                        param = commandSections[i].Command;

                        // Remove the token if the parameter being processed is not a flag. 
                        if (attr.ValueType != typeof(Flag))
                        {
                            // For a token /T and a section /T:5 this leaves :5, which the colon
                            // split below reduces to 5. Flag values keep the token so they can be
                            // compared with it.
                            int index = param.IndexOf(attr.Token, StringComparison.InvariantCultureIgnoreCase);
                            param = (index < 0) ? param : param.Remove(index, attr.Token.Length);
                        }

                        commandSections[i].Processed = true;

                        tokenExists = true;
                    }
                }

                if (!tokenExists)
                {
                    return false;
                }
            }
            else
            {
                // Any other parse type assigns nothing and falls back to the default.
                return false;
            }

            // Solve delimiter parameters, such as /T: or /E:. 
            string valueStr = string.Empty;
            if (attr.UseDelimiter)
            {
                // Takes all text after the first colon, including any further colons. A delimited
                // parameter with no colon makes parts[1] throw
                // IndexOutOfRangeException.
                string[] parts = param.Split(new char[1] { ':' }, 2);
                valueStr = parts[1];
            }
            else
            {
                valueStr = param;
            }

            // Solve values.  
            object value;
            if (attr.ValueType == typeof(string))
            {
                value = valueStr;

                // An empty value passes both the file-name and the path check; only non-empty text
                // with invalid characters throws.
                if (attr.ValidationType == DataValidation.ValidFileName)
                {
                    var s = (string)value;

                    /*
                     * It is important to use an empty string in the command parameter if no value is to be specified. 
                     */
                    if ((!string.IsNullOrEmpty(s)) &&
                        (s.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0))
                    {
                        throw new InvalidParameterException();
                    }
                }

                if (attr.ValidationType == DataValidation.ValidPathName)
                {
                    var s = (string)value;

                    /*
                     * It is important to use an empty string in the command parameter if no value is to be specified. 
                     */
                    if ((!string.IsNullOrEmpty(s)) &&
                        ((s.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)))
                    {
                        throw new InvalidParameterException();
                    }
                }

                p.SetValue(this, value);
            }
            else if (attr.ValueType == typeof(Flag))
            {
                //flag is true if the value string is equal to (ignore case) the flag parameter.
                value = (string.Compare(valueStr, attr.Token, true) == 0);
                // A section only needs to start with the token to be matched, but it must equal
                // the token to count as set, so /ALLX throws instead of being ignored.
                if (!(bool)value)
                {
                    throw new InvalidParameterException();
                }

                p.SetValue(this, value);
            }
            else if (!string.IsNullOrEmpty(valueStr) && (attr.ValueType == typeof(Rectangle)))
            {
                // The geometry and fraction types below use dedicated converters; no exception
                // from ConvertFrom is caught here, so a converter's failure leaves the constructor
                // as that converter threw it.
                object o = Activator.CreateInstance(attr.ValueType);
                RectConverter typeConverter = new RectConverter();
                value = typeConverter.ConvertFrom(valueStr);
                p.SetValue(this, value);
            }
            else if (!string.IsNullOrEmpty(valueStr) && (attr.ValueType == typeof(RectangleF)))
            {
                object o = Activator.CreateInstance(attr.ValueType);
                RectConverterF typeConverter = new RectConverterF();
                value = typeConverter.ConvertFrom(valueStr);
                p.SetValue(this, value);
            }
            else if (!string.IsNullOrEmpty(valueStr) && (attr.ValueType == typeof(Point<int>)))
            {
                object o = Activator.CreateInstance(attr.ValueType);
                PointConverter typeConverter = new PointConverter();
                value = typeConverter.ConvertFrom(valueStr);
                p.SetValue(this, value);
            }
            else if (!string.IsNullOrEmpty(valueStr) && (attr.ValueType == typeof(Point<float>)))
            {
                object o = Activator.CreateInstance(attr.ValueType);
                PointConverterF typeConverter = new PointConverterF();
                value = typeConverter.ConvertFrom(valueStr);
                p.SetValue(this, value);
            }
            else if (!string.IsNullOrEmpty(valueStr) && (attr.ValueType == typeof(Size)))
            {
                object o = Activator.CreateInstance(attr.ValueType);
                SizeConverter typeConverter = new SizeConverter();
                value = typeConverter.ConvertFrom(valueStr);
                p.SetValue(this, value);
            }
            else if (!string.IsNullOrEmpty(valueStr) && (attr.ValueType == typeof(Fraction)))
            {
                object o = Activator.CreateInstance(attr.ValueType);
                FractionConverter typeConverter = new FractionConverter();
                value = typeConverter.ConvertFrom(valueStr);
                p.SetValue(this, value);
            }
            else if (!string.IsNullOrEmpty(valueStr))
            {
                object o = Activator.CreateInstance(attr.ValueType);
                // Any other type uses the converter registered with TypeDescriptor; for example,
                // an int property receives Int32Converter's result for 5.
                TypeConverter typeConverter = TypeDescriptor.GetConverter(attr.ValueType);
                value = typeConverter.ConvertFrom(valueStr);
                p.SetValue(this, value);
            }
            else
            {
                p.SetValue(this, valueStr);
            }

            return true;
        }
    }
}

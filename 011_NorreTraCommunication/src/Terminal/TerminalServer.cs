/*
 * Turns the raw bytes of a terminal session into an edited command line, one byte at a time, with
 * all state held in a per-client ClientSession. ProcessChar sends each byte to arrow-key handling,
 * UTF-8 decoding, line editing or line completion. Every edit appends to session.Response the
 * characters that redraw the line on the terminal. A finished line is recorded in history and,
 * unless it toggles or falls under event-monitoring mode, handed through TerminalMessage to the
 * static OnTerminalMessage event, whose handler supplies the reply and listener text.
 * ProcessPasswordPacket is a separate path that edits a whole packet with masked echo and returns
 * the text at Return.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace NorreTra.Communication.Terminal
{
    public class TerminalServer
    {
        /// <summary>
        /// Per-connection state: the line being typed, pending output, partial escape and UTF-8
        /// sequences, and command history. The methods in this file keep CursorPosition between 0
        /// and Message.Length.
        /// </summary>
        protected class ClientSession
        {
            private List<string> commandHistory;
            /// <summary>
            /// After AddCommand this equals Count, one past the newest entry; recall moves it
            /// within 0..Count-1.
            /// </summary>
            private int commandIndex;

            public ClientSession()
            {
                Message = new StringBuilder();
                ListenerMessage = new StringBuilder();
                Response = new StringBuilder();
                CursorPosition = 0;
                Escaped = false;
                EscapeValue = 0;
                EscapeCode = 0;
                Listening = false;

                commandIndex = -1;
                commandHistory = new List<string>();
            }

            public StringBuilder Message { get; internal set; }
            public StringBuilder ListenerMessage { get; internal set; }
            public StringBuilder Response { get; internal set; }
            public int CursorPosition { get; internal set; }
            public bool Escaped { get; set; }
            public int EscapeValue { get; set; }
            public byte EscapeCode { get; set; }
            public bool Listening { get; set; }

            public bool UTF8CharFound { get; internal set; }
            public int UTF8BytesToReadCount { get; internal set; }
            public int UTF8BytesReadCount { get; internal set; }
            public char UTF8Char { get; internal set; }

            public void AddCommand(string command)
            {
                commandHistory.Add(command);
                commandIndex = commandHistory.Count;
            }

            /// <summary>
            /// Steps back and returns that entry, staying on the oldest. With history [a, b] just
            /// after adding b, Up gives b, then a, then a again.
            /// </summary>
            public string GetPreviousCommand()
            {
                if (commandHistory.Count == 0)
                {
                    return string.Empty;
                }
                if (commandIndex > 0)
                {
                    commandIndex--;
                }
                string response = commandHistory[commandIndex];
                return response;
            }

            /// <summary>
            /// Returns empty when nothing has been recalled since the last AddCommand, because the
            /// index is then Count. Otherwise it steps forward but stops on the newest entry rather
            /// than returning to a blank line: from a in [a, b], Down gives b, then b again.
            /// </summary>
            public string GetNextCommand()
            {
                if (commandHistory.Count == 0 || commandIndex >= commandHistory.Count)
                {
                    return string.Empty;
                }
                if (commandIndex < commandHistory.Count - 1)
                {
                    commandIndex++;
                }
                string response = commandHistory[commandIndex];
                return response;
            }
        }

        /// <summary>
        /// Carries the finished line in Message; TerminalMessage reads Response and ListenerMessage
        /// back once the handler returns.
        /// </summary>
        public class TerminalMessageEventArgs : EventArgs
        {
            public TerminalMessageEventArgs(string message)
            {
                Message = message;
            }
            public string Message { get; set; }
            public string ListenerMessage { get; set; }
            public string Response { get; set; }
        }

        /// <summary>
        /// Final bytes of the ANSI cursor-key sequences ESC [ A..D; the range checks below rely on
        /// them running from 0x41 to 0x44.
        /// </summary>
        private const byte UP = 0x41;
        private const byte DOWN = 0x42;
        private const byte RIGHT = 0x43;
        private const byte LEFT = 0x44;

        private static readonly byte Backspace = 0x08;
        private static readonly byte Del = 0x7F;
        private static readonly byte Return = 0x0D;
        private static readonly byte Escape = 0x1B;
        /// <summary>
        /// The '[' that follows ESC in a cursor-key sequence.
        /// </summary>
        private static readonly byte Escape2 = 0x5B;

        public delegate void TerminalMessageHandler(object sender, TerminalMessageEventArgs e);
        public static event TerminalMessageHandler OnTerminalMessage;

        /// <summary>
        /// Returns true only when the line was dispatched to OnTerminalMessage. If an escape
        /// sequence ends with anything but a digit or A-D, the escape state is cleared and that
        /// byte is handled as an ordinary one.
        /// </summary>
        protected static bool ProcessChar(ClientSession session, byte data)
        {
            bool isTerminalMessage = false;
            if (data == Escape)
            {
                session.Escaped = true;
            }
            else if (session.Escaped)
            {
                // Up arrives as 0x1B, 0x5B, 0x41: the first byte sets Escaped, the '[' is
                // swallowed here, and the 'A' reaches ProcessEscapeSequence.
                if (data == Escape2)
                {
                    return isTerminalMessage;
                }

                if (0x30 <= data && data <= 0x39)
                {
                    // Digits build a decimal parameter, so ESC [ 1 2 leaves EscapeValue at 12
                    // until the sequence ends.
                    session.EscapeValue = session.EscapeValue * 10 + (data - 0x30);
                    return isTerminalMessage;
                }

                if ((data >= UP && data <= LEFT))
                {
                    session.EscapeCode = data;

                    ProcessEscapeSequence(session);

                    return isTerminalMessage;
                }
                else
                {
                    session.Escaped = false;
                    session.EscapeValue = 0;
                    session.EscapeCode = 0;
                }
            }
            else if (data >= 128)
            {
                // Outside an escape sequence, bytes from 0x80 up are UTF-8 lead or continuation
                // bytes and never reach the editing cases below.
                ProcessUTF8Sequence(session, data);
                return isTerminalMessage;
            }
            if (data == Backspace)
            {
                BackSpace(session);
            }
            else if (data == Del)
            {
                Delete(session);
            }
            else if (data == Return)
            {
                // if user typed backspace and then Enter key.
                if (session.Message.Length > 0)
                {
                    // Stored before dispatch, so monitoring commands and lines typed while
                    // listening can be recalled too.
                    session.AddCommand(session.Message.ToString());

                    bool isKeyMonitoringControlMessage = false;

                    // Monitorisation commands that control the listening state.
                    //
                    // Handle session messages
                    if (string.Equals(session.Message.ToString(), "StartEventMonitoring", StringComparison.CurrentCultureIgnoreCase))
                    {
                        session.Listening = true;
                        isKeyMonitoringControlMessage = true;
                        session.Response.Append((char)Return);
                        session.Response.Append('\n');
                        session.Response.Append("Entering event monitoring mode...");
                    }
                    else if (string.Equals(session.Message.ToString(), "StopEventMonitoring", StringComparison.CurrentCultureIgnoreCase))
                    {
                        session.Listening = false;
                        isKeyMonitoringControlMessage = true;
                        session.Response.Append((char)Return);
                        session.Response.Append('\n');
                        session.Response.Append("Exiting event monitoring mode...");
                    }

                    // While Listening is true, only StopEventMonitoring is acted on. Any other
                    // line is cleared without reaching the handler, and the return value stays
                    // false.
                    if (!isKeyMonitoringControlMessage && !session.Listening)
                    {
                        string listenerMessage;

                        // The session object itself is passed as the event's sender.
                        string commandResponse = TerminalMessage(session, session.Message, out listenerMessage);
                        isTerminalMessage = true;

                        if (listenerMessage != string.Empty)
                        {
                            session.ListenerMessage.Append(listenerMessage);
                            session.ListenerMessage.Append((char)Return);
                            session.ListenerMessage.Append('\n');
                        }

                        session.Response.Append((char)Return);
                        session.Response.Append('\n');
                        session.Response.Append(commandResponse);
                    }
                    else
                    {
                        isTerminalMessage = false;
                    }

                    session.CursorPosition = 0;
                    session.Message.Clear();
                }

                // Every Return, including one on an empty line, ends with CR LF and, outside
                // monitoring mode, a fresh '>' prompt, so entering monitoring mode leaves the
                // prompt off.
                session.Response.Append((char)Return);
                session.Response.Append('\n');

                if (!session.Listening)
                {
                    session.Response.Append(">");
                }
            }
            else if (data >= 32 && data <= 126)
            {
                // Only printable ASCII 0x20-0x7E is inserted; other control bytes are dropped.
                Insert(session, (char)data);
            }
            return isTerminalMessage;
        }

        /// <summary>
        /// Decodes UTF-8 across calls using the session's UTF8 fields. The lead byte's leading ones
        /// give the byte count and its remaining bits start the value; each continuation byte
        /// shifts in six more bits. For 0xC3 0xA9, the lead gives count 2 and value 3, the next
        /// byte makes 3 &lt;&lt; 6 | 0x29 = 0xE9, and 'é' is inserted.
        /// </summary>
        private static void ProcessUTF8Sequence(ClientSession session, byte data)
        {
            /*
            U+0000   - U+007F   - 0xxxxxxx
            U+0080   - U+07FF   - [XXX]10xxxxx 10xxxxxx
            U+0800   - U+0FFF   - [XXXX]0010x  10xxxxxx 10xxxxxx
            U+1000   - U+CFFF   - [XXXX]00xx   10xxxxxx 10xxxxxx 10xxxxxx
            U+D000   - U+D7FF   - [XXXX]0100   10xxxxxx 10xxxxxx 10xxxxxx
            U+E000   - U+FFFF   - [XXXX]00xx   10xxxxxx 10xxxxxx 10xxxxxx
            U+10000  - U+3FFFF  - [XXXX]0000   10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx
            U+40000  - U+FFFFF  - [XXXX]01xx   10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx
            U+100000 - U+10FFFF - [XXXX]1000   10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx

            <XXX> means 3 bits thats can change for code referencing
            [XXXX] means 4 bits that can change for code referencing
            */


            // We only support up to 3 bytes
            // Ignore input of 4 bytes and above
            if (data >= 0xF0)
            {
                return;
            }

            if (data >= 0xC0 && session.UTF8CharFound == false)
            {
                session.UTF8BytesToReadCount = 0;
                session.UTF8Char = (char)0x00;
                BitVector32 bits = new BitVector32(data);
                int[] masks = new int[8];
                masks[0] = BitVector32.CreateMask();
                for (int index = 1; index <= 7; index++)
                {
                    masks[index] = BitVector32.CreateMask(masks[index - 1]);
                }

                bool mergeBit = true;

                // Walks bits 7 down to 0. Leading ones add to the count while mergeBit holds; the
                // first zero ends that run, and it and every later bit are shifted in. For 0xE2
                // (1110 0010) the count becomes 3 and the value 2.
                for (int index = 7; index >= 0; index--)
                {
                    if (bits[masks[index]] == true && mergeBit == true)
                    {
                        session.UTF8CharFound = true;
                        session.UTF8BytesToReadCount++;
                    }
                    else if (session.UTF8BytesToReadCount > 1)
                    {
                        mergeBit = false;
                        session.UTF8Char = (char)(session.UTF8Char << 1);
                        session.UTF8Char = (char)(session.UTF8Char | (bits[masks[index]] == true ? 1 : 0));
                    }
                    else
                    {
                        session.UTF8CharFound = false;
                        return;
                    }
                }
            }
            else if (session.UTF8BytesToReadCount > 0 && data >= 0x80)
            {
                // For 0xE2 0x82 0xAC, the count goes from 3 to 2 with value 2 << 6 | 0x02 = 130,
                // then from 2 to 1 with 130 << 6 | 0x2C = 0x20AC, and '€' is inserted.
                session.UTF8BytesToReadCount--;
                if (session.UTF8BytesToReadCount > 0)
                {
                    session.UTF8Char = (char)(session.UTF8Char << 6);
                    session.UTF8Char = (char)(session.UTF8Char | (0x3F & data));
                }

                // The count is left at 1 after insertion; the next lead byte resets it, because
                // UTF8CharFound is false again.
                if (session.UTF8BytesToReadCount <= 1)
                {
                    Insert(session, session.UTF8Char);
                    session.UTF8CharFound = false;
                }
            }
        }

        /// <summary>
        /// Processes the first length bytes for password entry. Left and Right move the cursor, Up
        /// and Down do nothing, typed characters echo as '*', and bytes from 0x80 up are ignored.
        /// It returns the text at the first Return, leaving later bytes unprocessed, or null when
        /// no Return arrived, so an empty string means an empty password.
        /// </summary>
        protected static string ProcessPasswordPacket(ClientSession session, byte[] packet, int length)
        {
            for (int i = 0; i < length; i++)
            {
                if (packet[i] == Escape)
                {
                    session.Escaped = true;
                }
                else if (session.Escaped)
                {
                    if (packet[i] == Escape2)
                    {
                        continue;
                    }
                    if (0x30 <= packet[i] && 0x39 >= packet[i])
                    {
                        session.EscapeValue = session.EscapeValue * 10 + (packet[i] - 0x30);
                        continue;
                    }
                    else if (packet[i] >= UP && packet[i] <= LEFT)
                    {
                        session.EscapeCode = packet[i];

                        switch (session.EscapeCode)
                        {
                            // UP Support
                            case UP:
                                break;
                            // DOWN Support
                            case DOWN:
                                break;
                            // LEFT Cursor Position
                            case LEFT:
                                if (session.CursorPosition > 0)
                                {
                                    session.CursorPosition--;
                                    session.Response.Append((char)Backspace);
                                }
                                break;
                            // RIGHT Cursor Position
                            case RIGHT:
                                {
                                    if (session.CursorPosition < session.Message.Length)
                                    {
                                        session.Response.Append(session.Message[session.CursorPosition]);
                                        session.CursorPosition++;
                                    }
                                }
                                break;
                            default:
                                // Reached only if EscapeCode falls outside UP..LEFT, which the
                                // check above rules out.
                                throw new Exception("Catastrophic error occurred with terminal server.");
                        }
                        session.Escaped = false;
                        session.EscapeValue = 0;
                        session.EscapeCode = 0;
                        continue;
                    }
                    else
                    {
                        session.Escaped = false;
                        session.EscapeValue = 0;
                        session.EscapeCode = 0;
                    }
                }

                if (packet[i] == Backspace)
                {
                    BackSpace(session);
                }
                else if (packet[i] == Del)
                {
                    Delete(session);
                }
                else if (packet[i] == Return)
                {
                    string response = session.Message.ToString();
                    session.CursorPosition = 0;
                    session.Message.Clear();
                    // Return here adds nothing to history or Response and raises no event; the
                    // line is cleared so the next entry starts empty.
                    return response;
                }
                else if (packet[i] >= 32 && packet[i] <= 126)
                {
                    Insert(session, (char)packet[i], true);
                }
            }
            return null;
        }

        /// <summary>
        /// Raises the static event synchronously and copies back what the handler set; with no
        /// subscriber, both results are empty.
        /// </summary>
        private static string TerminalMessage(object sender, StringBuilder message, out string listenerMessage)
        {
            if (OnTerminalMessage == null)
            {
                listenerMessage = string.Empty;
                return string.Empty;
            }

            var e = new TerminalMessageEventArgs(message.ToString());
            OnTerminalMessage(sender, e);
            listenerMessage = e.ListenerMessage;
            return e.Response;
        }

        /// <summary>
        /// Acts on a completed arrow sequence and then resets all escape state. Left echoes a
        /// backspace to move the terminal cursor; Right moves forward by re-echoing the character
        /// under the cursor.
        /// </summary>
        private static void ProcessEscapeSequence(ClientSession session)
        {
            switch (session.EscapeCode)
            {
                // Command Previous
                case UP:
                    SwapCommand(session, session.GetPreviousCommand());
                    break;
                // Command Next
                case DOWN:
                    SwapCommand(session, session.GetNextCommand());
                    break;
                // LEFT Cursor Position
                case LEFT:
                    if (session.CursorPosition > 0)
                    {
                        session.CursorPosition--;
                        session.Response.Append((char)Backspace);
                    }
                    break;
                // RIGHT Cursor Position
                case RIGHT:
                    {
                        if (session.CursorPosition < session.Message.Length)
                        {
                            session.Response.Append(session.Message[session.CursorPosition]);
                            session.CursorPosition++;
                        }
                    }
                    break;
                default:
                    // ProcessChar calls this only with EscapeCode in 0x41-0x44.
                    throw new Exception("Catastrophic error occurred with terminal server.");
            }
            session.Escaped = false;
            session.EscapeValue = 0;
            session.EscapeCode = 0;
        }

        /// <summary>
        /// Redraws the line as the recalled command. Backspaces return to column 0, the new text is
        /// written, and if the old line was longer its leftover columns are blanked and backed
        /// over. Replacing "status" (cursor 6) with "ls" emits 6 backspaces, "ls", 4 spaces and 4
        /// backspaces.
        /// </summary>
        private static void SwapCommand(ClientSession session, string command)
        {
            string response = string.Empty;
            int index;
            for (index = 0; index < session.CursorPosition; index++)
            {
                response += (char)Backspace;
            }

            response += command;
            // Negative when the new command is longer, in which case both loops below run zero
            // times.
            int diff = session.Message.Length - command.Length;

            for (int count = 0; count < diff; count++)
            {
                response += (char)0x20; // Space
            }
            for (int count = 0; count < diff; count++)
            {
                response += (char)Backspace;
            }
            session.Message.Clear();
            session.Message.Append(command);

            session.CursorPosition = session.Message.Length;
            // Discards any output already pending for this session, so only the redraw is sent.
            session.Response.Clear();
            session.Response.Append(response);
        }

        /// <summary>
        /// Forward delete, with no effect at the end of the line. It reprints the shifted tail plus
        /// a space over the old last column, then backs up tail length + 1. For "abcd" with the
        /// cursor at 1, the line becomes "acd", "cd " is echoed, and 3 backspaces follow.
        /// </summary>
        private static void Delete(ClientSession session)
        {
            if (session.CursorPosition != session.Message.Length)
            {
                session.Message = session.Message.Remove(session.CursorPosition, 1);
                session.Response.Append(session.Message.ToString().Substring(session.CursorPosition));
                session.Response.Append(" ");

                for (int index = 0; index < session.Message.Length - session.CursorPosition + 1; index++)
                {
                    session.Response.Append((char)Backspace);
                }
            }
        }

        /// <summary>
        /// No effect at column 0. For "abcd" with the cursor at 2, the line becomes "acd" with the
        /// cursor at 1, and the echo is a backspace, "cd ", then 3 backspaces, leaving the terminal
        /// cursor on 'c'.
        /// </summary>
        private static void BackSpace(ClientSession session)
        {
            if (session.CursorPosition != 0)
            {
                session.Message = session.Message.Remove(session.CursorPosition - 1, 1);
                session.Response.Append((char)Backspace);
                session.CursorPosition--;
                session.Response.Append(session.Message.ToString().Substring(session.CursorPosition));
                session.Response.Append(" ");

                for (int index = 0; index < session.Message.Length - session.CursorPosition + 1; index++)
                {
                    session.Response.Append((char)Backspace);
                }
            }
        }

        /// <summary>
        /// Echoes from the new character to the end of the line, then backs up to just after it.
        /// Typing 'b' into "ac" at cursor 1 gives "abc", echoes "bc" plus one backspace, and moves
        /// the cursor to 2. In password state, the same number of '*' is echoed instead.
        /// </summary>
        private static void Insert(ClientSession session, char data, bool isPasswordState = false)
        {
            if (session.CursorPosition == session.Message.Length)
            {
                session.Message.Append(data);
            }
            else
            {
                session.Message.Insert(session.CursorPosition, data);
            }
            string echoedTail;
            if (isPasswordState)
            {
                echoedTail = new string('*', session.Message.Length - session.CursorPosition);
            }
            else
            {
                echoedTail = session.Message.ToString().Substring(session.CursorPosition);
            }
            session.Response.Append(echoedTail);

            session.CursorPosition++;

            for (int index = 0; index < session.Message.Length - session.CursorPosition; index++)
            {
                session.Response.Append((char)Backspace);
            }
        }
    }
}

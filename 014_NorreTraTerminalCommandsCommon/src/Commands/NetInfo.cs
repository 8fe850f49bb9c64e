/*
 * Reports network adapter settings on Windows only. With an adapter index given, it validates the
 * index and returns that adapter's own result text; without one, it lists every adapter returned
 * by NetworkAdapter.GetAdapterListForOutput, each prefixed by its zero-based position.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using System.Collections.Generic;

    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.CommandOutput;

    /// <summary>
    /// Terminal command which displays current IP settings.
    /// </summary>
    public class NetInfo : BaseCommand
    {
        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NetInfo"/> class.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public NetInfo(string parameters)
            : base(parameters)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the adapter index.
        /// </summary>
        /// <value>
        /// The adapter index.
        /// </value>
        [NorreTraParameter(0, typeof(int), UseDelimiter = false)]
        public int? AdapterIndex
        {
            get
            {
                return this.adapterIndex;
            }

            set
            {
                this.adapterIndex = value;
            }
        }
        #endregion
        #region Private fields
        /// <summary>
        /// Null when no index was given on the command line, which selects the list output in
        /// Execute.
        /// </summary>
        private int? adapterIndex;
        #endregion
        #region Public Methods and Operators

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Executes the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Net settings</returns>
        public override string Execute(string parameters)
        {
            string result = string.Empty;

            // Any platform other than Win32NT answers NotSupported before any adapter is touched.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                result = Messages.ReturnCodes.NotSupported;
            }
            else
            {
                if (this.adapterIndex != null)
                {
                    // The index is checked with NetworkAdapter.IsValidIndex before an adapter
                    // object is built from it.
                    if (!NetworkAdapter.IsValidIndex(this.adapterIndex.Value))
                    {
                        result = Messages.ReturnCodes.InvalidIndex;
                    }
                    else
                    {
                        NetworkAdapter adapter = new NetworkAdapter(this.AdapterIndex.Value);
                        result = adapter.ToResult();
                    }
                }
                else
                {
                    List<string> adapterList = NetworkAdapter.GetAdapterListForOutput();
                    string listOut = string.Empty;
                    int index = 0;
                    foreach (string name in adapterList)
                    {
                        // Builds one line per adapter, e.g. adapters A and B give "0 A" and "1 B",
                        // each followed by Environment.NewLine.
                        listOut += index + " " + name + Environment.NewLine;
                        index++;
                    }
                    // Trims the last line break so the reply has no trailing newline; with no
                    // adapters the result is an empty string.
                    result = listOut.TrimEnd('\r','\n');
                }
            }

            return result;
        }
        #endregion
    }
}

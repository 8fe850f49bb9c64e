/*
 * Command that queries virtual walls on an OPX system, and only while IsStarted is false. A wall
 * name and an IP address as positional arguments, plus the /ALL flag, pick one of four queries.
 * These are: list all walls, describe one wall, describe one device of a wall, or list every
 * device of a wall. The setters validate their input and keep only the first parse error in
 * parametersParsingResult, which Execute reports after checking the argument combination. Every
 * query goes through NorreTraCommandDispatcher.Instance, and replies are CRLF-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.OPXMaster;
using NorreTra.TerminalCommands.Common.CommandOutput;
using System.IO;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class VirtualWall : BaseCommand
	{
		private string virtualWallName;
		private string ipAddress;
		/// <summary>
		/// Starts as the OK name and is overwritten only by the first setter to fail, so a later
		/// error never replaces an earlier one.
		/// </summary>
		private string parametersParsingResult = NorreTraResult.OK.ToString();

		public VirtualWall(string parameters)
		: base(parameters) { }

		[NorreTraParameter(0, typeof(string), UseDelimiter = false)]
		public string VirtualWallName
		{
			set
			{
				// A name containing any character from Path.GetInvalidFileNameChars is dropped.
				// That leaves virtualWallName null and records InvalidName.
				if (value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
				{
					virtualWallName = value;
				}
				else
				{
					if (parametersParsingResult == NorreTraResult.OK.ToString())
						parametersParsingResult = Messages.ReturnCodes.InvalidName;
				}
			}
		}

		[NorreTraParameter(1, typeof(string), UseDelimiter = false)]
		public string IPAddress
		{
			set
			{
                if (!NorreTraUtils.IsIPAddress(value) || value.Equals("127.0.0.1"))
				{
					if (parametersParsingResult == NorreTraResult.OK.ToString())
						parametersParsingResult = Messages.ReturnCodes.InvalidIP;
				}
				else
				{
					ipAddress = value;
				}
			}
		}

		[NorreTraParameter("/ALL", typeof(Utilities.Flag), UseDelimiter = false)]
		public bool ShowAllVirtualWallDevices { get; set; }

		public override bool IsValid { get { return true; } }

        public override string Execute(string parameters)
        {
	        try
	        {
		        // On non-OPX systems the command is reported as invalid.
		        if (!NorreTraCapsListGenerator.IsOPX())
		        {
			        return Messages.ReturnCodes.InvalidCommand;
		        }

		        // Unlike the other commands here, this one runs only while IsStarted is false.
		        if (IsStarted)
		        {
			        return Messages.ReturnCodes.AlreadyStarted;
		        }
				// Return invalid in case virtual walls name is empty and the ip address is not empty.
				if ((string.IsNullOrWhiteSpace(virtualWallName) && !string.IsNullOrWhiteSpace(ipAddress)) ||
					(string.IsNullOrWhiteSpace(virtualWallName) && ShowAllVirtualWallDevices) ||
					(!string.IsNullOrWhiteSpace(ipAddress) && ShowAllVirtualWallDevices))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }
	            // The combination check runs first. So a rejected name sent with a valid IP yields
	            // InvalidParameter rather than InvalidName, because the rejected name left
	            // virtualWallName empty.
	            if (parametersParsingResult != NorreTraResult.OK.ToString())
	            {
		            return parametersParsingResult;
	            }

					string[] virtualWallNames;
				// Generate allVirtualWall.
		        if (string.IsNullOrWhiteSpace(virtualWallName) &&
		            string.IsNullOrWhiteSpace(ipAddress) &&
		            !ShowAllVirtualWallDevices)
		        {
						
				       // No arguments and no flag: list every wall name, or return NotFound when
				       // the list is null or empty.
				       var result = NorreTraCommandDispatcher.Instance.VirtualWall(out virtualWallNames);
						
			         if (result == NorreTraResult.OK)
			         {
				         if (virtualWallNames == null || virtualWallNames.Length == 0)
				         {
					         return Messages.ReturnCodes.NotFound;
				         }
				         return string.Join("\r\n", virtualWallNames);
			         }
						else
				         return result.ToString();
		         }
				else if (!string.IsNullOrWhiteSpace(virtualWallName) && string.IsNullOrWhiteSpace(ipAddress) && !ShowAllVirtualWallDevices)
				{
		        		// Name only: reply with the wall's details from VirtualWallInfo.ToResult.
		        		var getEmail = NorreTraCommandDispatcher.Instance.VirtualWall(virtualWallName, out VirtualWallInfo virtualWallInfo);
		        		if (getEmail != NorreTraResult.OK)
			        			return getEmail.ToString();
		        		return virtualWallInfo.ToResult();
				}
				else if (!string.IsNullOrWhiteSpace(virtualWallName) && !string.IsNullOrWhiteSpace(ipAddress) && !ShowAllVirtualWallDevices)
	            {
		            // Name and IP: reply with the details of that one device.
		            var getEmail = NorreTraCommandDispatcher.Instance.VirtualWall(virtualWallName, ipAddress, out var virtualWallDeviceInfo);
		            if (getEmail != NorreTraResult.OK)
			            return getEmail.ToString();
		            return virtualWallDeviceInfo.ToResult();
	            }
				else if (!string.IsNullOrWhiteSpace(virtualWallName) && string.IsNullOrWhiteSpace(ipAddress) && ShowAllVirtualWallDevices)
	            {
		            var allDevices = new Dictionary<string, VirtualWallDeviceInfo>(StringComparer.CurrentCultureIgnoreCase);
		            // Name with /ALL: fetch every device of the wall; the out argument replaces
		            // the dictionary created above.
		            var result = NorreTraCommandDispatcher.Instance.VirtualWall(virtualWallName, out allDevices);
		            if (result != NorreTraResult.OK)
			            return result.ToString();
		            if (allDevices == null || allDevices.Count == 0)
		            {
			            return Messages.ReturnCodes.NotFound;
		            }
		            StringBuilder res = new StringBuilder();
		            foreach (VirtualWallDeviceInfo vwd in allDevices.Values)
		            {
			            // Each device is written as its IP label entry, then CRLF, its details and
			            // another CRLF.
			            res.AddKeyValuePair(Messages.Labels.IPAddress, vwd.IPAddress);
			            res.Append("\r\n" + vwd.ToResult() + "\r\n");
		            }
		            // Removes the CRLF appended after the last device, so the reply does not end
		            // with a line break.
		            res.Remove(res.Length - 2, 2);
		            return res.ToString();
	            }
				else return Messages.ReturnCodes.InvalidParameter;

				
	        }
	        catch (IOException)
	        {
		        // Only IOException becomes InternalError; any other exception propagates to the
		        // caller.
		        return Messages.ReturnCodes.InternalError;
	        }
		}
    }
}

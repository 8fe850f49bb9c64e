/*
 * Handles the terminal command that selects a device time zone by index into the DeviceTimeZones
 * list. Execute range-checks the index and applies the zone through the DateTimeManager singleton.
 * On success it clears cached culture data and, when started, the remote's date/time cache. Unlike
 * most commands, it runs without a started connection.
 */
using NorreTra.Common;
using System;
using System.Globalization;
using System.Linq;
using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
	/// <summary>
	/// Represents the settimezone-command of the terminal-interface. Look at norretra-manual for
	/// more informations.
	/// </summary>
	public class SetTimeZone : BaseCommand
	{
		#region c'tor

		public SetTimeZone( string parameters )
			: base( parameters )
		{
		}
		#endregion

		#region properties

		[NorreTraParameter(0, typeof(int), UseDelimiter = false)]
		public int TimeZoneIndex
		{
			get;
			set;
		}

		#endregion

		#region BaseCommand overrides

		public override bool IsValid
		{
			get
			{
				// The index is checked in Execute against the current list, so parsing alone
				// decides validity here.
				return true;
			}
		}

		public override string Execute( string parameters )
		{

			DateTimeManager dtm = DateTimeManager.Instance;
			if ( dtm.IsTimeDateCtlAvailable )
			{
				// Zero and values above the list count are rejected. For example, with 5 entries
				// index 5 passes, while 0 or 6 return InvalidIndex. An empty list rejects every
				// index.
				if ( ( DeviceTimeZones.deviceTimeZoneList.Count < 1 ) || ( TimeZoneIndex > DeviceTimeZones.deviceTimeZoneList.Count ) || ( TimeZoneIndex == 0 ) )
					return Messages.ReturnCodes.InvalidIndex;

				DeviceTimeZones.DeviceTimeZoneInfo selectedTimeZone = DeviceTimeZones.deviceTimeZoneList[ ( DeviceTimeZones.DeviceTimeZone )TimeZoneIndex ];
				
				// The caches are cleared only after a successful change, so later reads see the
				// new zone. A failed change returns InternalError.
				if ( dtm.SetTimeZone( selectedTimeZone.TimeZone ) )
				{
					// Clear the TimeZone-cache:
					CultureInfo.CurrentCulture.ClearCachedData( );

					// Clear the cache of the NorreTra too:
                    if ( IsStarted )
                    {
                        NorreTraRemote.ResetDateTimeCache( );
                    }

					return Messages.ReturnCodes.Ok;
				}

				return Messages.ReturnCodes.InternalError;
			}

			// This is reached whenever time/date control is unavailable, whatever the index.
			return Messages.ReturnCodes.NotSupported;
		}
		#endregion

	}
}

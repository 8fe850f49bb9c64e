using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.Utilities;
using NorreTra.TerminalCommands.Common.CommandOutput;


namespace NorreTra.TerminalCommands.Common.Commands
{
	public class Source : BaseCommand
	{
		#region c'tors

		public Source( string parameters )
			: base( parameters )
		{
		}

		#endregion

		#region Parameters
        
        /// <summary>
		/// Sets or Gets the source-name
		/// </summary>
        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
		public string SourceName
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates that only available sources shall be present within the response list.
		/// </summary>
		[NorreTraParameter( "/Available", typeof( Flag ), UseDelimiter = false )]
		public bool Available
		{
			get;
			set;
		}

		/// <summary>
		/// If <b>true</b> all inforamtions about the specified source  or sources are sent.
		/// </summary>
		[NorreTraParameter( "/ALL", typeof( Flag ), UseDelimiter = false )]
		public bool ShowAllInfos
		{
			get;
			set;
		}

		/// <summary>
		/// If <b>true</b> infomrations about all active sources are sent.
		/// </summary>
		[NorreTraParameter( "/Active", typeof( Flag ), UseDelimiter = false )]
		public bool Active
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
				return true;
			}
		}

		public override string Execute( string parameters )
		{
			if ( !IsStarted )
				return Messages.ReturnCodes.NotStarted;

            // Validate the parameters
			if ( ShowAllInfos || Available || Active || SourceName != null )
			{
				// XOR over four flags is also true when three of them are set, so this check only
				// rejects even counts such as two or four.
				if ( !( ShowAllInfos ^ Available ^ Active ^ ( SourceName != null ) ) )
				{
					// only one set true
					return Messages.ReturnCodes.InvalidParameter;
				}
			}

			string returnString = String.Empty;

			if ( SourceName == null ) // no source-name gotten -> give list of sources
			{
				if ( !ShowAllInfos && !Active ) // only names
				{
                    if (NorreTraCapsListGenerator.IsOPX() && Available)
                    {
						this.Log().Debug("CMD " + GetType() + ": Available is not supported");
                        return Messages.ReturnCodes.NotSupported;
                    }

					string[] tmpNames;
					NorreTraResult netRet = NorreTraRemote.Source( out tmpNames, Available );
					if ( netRet != NorreTraResult.Success )
					{
						return netRet.ToString( );
					}

					// An empty list is reported as NotFound and not as an empty answer.
					if ( tmpNames == null || tmpNames.Length == 0 )
						return Messages.ReturnCodes.NotFound;

					foreach ( string name in tmpNames )
					{
						// Each name is quoted on its own line; the trailing line break is removed
						// below.
						returnString += "\"" + name + "\"\r\n";
					}
					returnString = returnString.Remove( returnString.Length - 2, 2 );    // Remove the last 2 chars "\r\n"
				}
				else // get all infos about a sources
				{
					if ( ShowAllInfos )
					{
						List<SourceInfo> tmpInfos = new List<SourceInfo>();
						NorreTraResult norreTraRet = NorreTraRemote.Sources( out tmpInfos );
						if ( norreTraRet != NorreTraResult.Success )
						{
							return norreTraRet.ToString( );
						}

						if ( tmpInfos == null || tmpInfos.Count == 0 )
							return Messages.ReturnCodes.NotFound;
						
						StringBuilder sb = new StringBuilder();
						foreach ( SourceInfo sInfo in tmpInfos )
						{
							sb.AddKeyValuePair( Messages.Labels.Source, sInfo.SourceName );
							sb.Append("\r\n" + sInfo.ToResult() + "\r\n");
						}
						// The list is known to be non-empty here, so at least two characters can
						// be removed.
						sb.Remove( sb.Length - 2, 2 );    // Remove the last 2 chars "\r\n"
						return sb.ToString( );
					}
					else
					{
						List<SourceInfo> allInfos = new List<SourceInfo>();
						NorreTraResult norreTraRet = NorreTraRemote.Sources( out allInfos );
						if ( norreTraRet != NorreTraResult.Success )
						{
							return norreTraRet.ToString( );
						}

						if ( allInfos == null || allInfos.Count == 0 )
							return Messages.ReturnCodes.NotFound;
						
						StringBuilder sb = new StringBuilder();
						foreach ( SourceInfo sInfo in allInfos )
						{
							// Only live sources and trigger slideshows count as active, and only
							// while Active is set; other types are never listed.
							if ( ( sInfo.Type == SourceType.LIVE ) || ( sInfo.Type == SourceType.TRIGGER_SLIDESHOW ) ) // Live-Sources are always Active,  Trigger-Slideshows are Active when presenting,  therefore we don't list them if inactive           
							{
								if ( sInfo.Active )    // if it is not Active, it is not playing -> not needed in "active source" list
								{
									sb.AddKeyValuePair( Messages.Labels.Source, sInfo.SourceName );
									sb.Append( "\r\n" + sInfo.ToResult( ) + "\r\n" );
								}
							}
						}
						// No match leaves the builder empty, so the trim is guarded and an empty
						// string is returned, not NotFound.
						if ( sb.Length >= 2 )
							sb.Remove( sb.Length - 2, 2 );    // Remove the last 2 chars "\r\n"
						return sb.ToString( );
					}
				}
			}
			else // get one source and its parameter
			{
				SourceInfo tmpInfo = new SourceInfo();
				NorreTraResult norreTraRet = NorreTraRemote.Source( SourceName, out tmpInfo );
				if ( norreTraRet != NorreTraResult.Success )
				{
					return norreTraRet.ToString( );
				}
				return tmpInfo.ToResult( );
			}
			return returnString;
		}

		#endregion

	}
}

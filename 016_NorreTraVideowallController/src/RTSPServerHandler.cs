/*
 * Wraps one native RTSP server handle from SourceFactory.VideoWall that streams from an encoder
 * looked up by name through EncodingManager. The constructor and SetRTSPServer both end in
 * ApplyRTSPServerSettings, which creates the handle if RTSPServerID is 0 and then sends the
 * source, ports, folder name, routing scheme and multicast TTL in that order. Start makes sure the
 * encoder is started, starts the server and waits for it to report a URL. Release stops and
 * destroys the handle and sets the ID back to 0. CurrentInfo holds the state that all of these
 * read and change.
 */
using System;
using NorreTra.Common;
using System.Threading;

namespace NorreTra.VideowallController
{
    public class RTSPServerHandler
    {
        private EncodingManager encodingManager;

        public RTSPServerHandler(RTSPServerInfo info, EncodingManager encodingMgr,
                                 out NorreTraResult norreTraResult)
        {
            // Null arguments throw. A failed native setup does not throw: the handler is still
            // built and the error comes back through norreTraResult.
            norreTraResult = NorreTraResult.UnknownError;
            if (encodingMgr == null) { throw new Exception("EncodingManager cannot be null"); }
            if (info == null) { throw new Exception("RTSPServer info cannot be null"); }
            CurrentInfo = info;
            encodingManager = encodingMgr;
            norreTraResult = ApplyRTSPServerSettings();
        }

        public RTSPServerInfo CurrentInfo { get; set; }

        /// <summary>
        /// Set RTSP server. Ignore null field
        /// </summary>
        /// <param name="newInfo"></param>
        /// <returns></returns>
        public NorreTraResult SetRTSPServer(RTSPServerInfo newInfo)
        {
            // Null fields in newInfo are skipped. Each failure path after a field has changed
            // assigns backup back to CurrentInfo so the managed settings return to what they were.
            // The encoder check comes before any field changes, so its early return needs no
            // restore.
            NorreTraResult ret = NorreTraResult.Failed;
            RTSPServerInfo backup = new RTSPServerInfo(CurrentInfo);
            if (!string.IsNullOrEmpty(newInfo.EncoderName) &&
                !newInfo.EncoderName.Equals(CurrentInfo.EncoderName, StringComparison.InvariantCultureIgnoreCase))
            {
                EncoderHandler targetEncoder = encodingManager.GetEncoder(newInfo.EncoderName);
                if (targetEncoder == null) { return NorreTraResult.EncoderNotFound; }
                CurrentInfo.EncoderName = newInfo.EncoderName;
            }
            if (newInfo.BasePort != null &&
                (CurrentInfo.BasePort == null || newInfo.BasePort != CurrentInfo.BasePort))
            {
                CurrentInfo.BasePort = newInfo.BasePort;
            }
            if (newInfo.RTSPPort != null &&
                (CurrentInfo.RTSPPort == null || CurrentInfo.RTSPPort.Value != newInfo.RTSPPort.Value))
            {
                CurrentInfo.RTSPPort = newInfo.RTSPPort;
            }
            if (newInfo.Suffix != null)
            {
                if (newInfo.Suffix == string.Empty)
                {
                    CurrentInfo.Suffix = string.Empty;
                    // An empty suffix asks for a generated folder name from encodingManager. The
                    // uniqueness check in the else branch is not run on that name.
                    CurrentInfo.Suffix = encodingManager.GenerateDefaultFolderName();
                }
                else
                {
                    // The uniqueness check skips this server, so setting the suffix it already
                    // has is accepted.
                    bool inUse = encodingManager.GetRTSPServers().Exists(r => r != this && r.CurrentInfo.Suffix.Equals(newInfo.Suffix, StringComparison.InvariantCultureIgnoreCase));
                    if (inUse)
                    {
                        CurrentInfo = backup;
                        return NorreTraResult.RTSPServerFolderAlreadyInUse;
                    }
                    CurrentInfo.Suffix = newInfo.Suffix;
                }
            }
            if (newInfo.Scheme != null)
            {
                if (CurrentInfo.Scheme == null ||
                    CurrentInfo.Scheme != newInfo.Scheme)
                {
                    CurrentInfo.Scheme = newInfo.Scheme;
                }
            }
            if (newInfo.MulticastAddress != null)
            {
                CurrentInfo.MulticastAddress = newInfo.MulticastAddress;
            }
            if (newInfo.MCTTL != null)
            {
                CurrentInfo.MCTTL = newInfo.MCTTL;
            }

                // Runs even when no field changed. Because RTSPServerID is already set, it reuses
                // the handle and sends every setting again. On failure only CurrentInfo is
                // restored; ApplyRTSPServerSettings is not run a second time with the backup.
                ret = ApplyRTSPServerSettings();
                if (ret != NorreTraResult.Success)
                {
                    CurrentInfo = backup;
                }

            return ret;
        }

        /// <summary>
        /// relase DLLs handles
        /// </summary>
        /// <returns></returns>
        public NorreTraResult Release()
        {
            // The ID check makes repeated calls harmless: after the first call the ID is 0 and
            // nothing runs. The result of Stop is not checked before the handle is destroyed.
            if (this.CurrentInfo.RTSPServerID != 0)
            {
                Stop();
                SourceFactory.VideoWall.DestroyRTSPServer(this.CurrentInfo.RTSPServerID);
                this.CurrentInfo.RTSPServerID = 0;
            }
            return NorreTraResult.Success;
        }

        /// <summary>
        /// Start RTSP server
        /// </summary>
        /// <returns></returns>
        public NorreTraResult Start()
        {
            // Steps run in order: find the encoder and check it has an ID, start it if needed,
            // start the native server if needed, check that the encoder is encoding, then wait for
            // a URL. Any failure returns at once. A failure after the native start leaves
            // IsStarted false.
            NorreTraResult ret = NorreTraResult.Success;
            EncoderHandler targetEncoder = encodingManager.GetEncoder(this.CurrentInfo.EncoderName);
            if (targetEncoder == null || targetEncoder.CurrentInfo.EncoderID == 0)
            {
                return NorreTraResult.Failed;
            }
            if (!targetEncoder.CurrentInfo.IsStarted)
            {
                ret = targetEncoder.Start();
                if (ret != NorreTraResult.Success)
                {
                    return ret;
                }
            }

            if (!CurrentInfo.IsStarted)
            {
                VideoWallResult vResult = VideoWallResult.Success;
                vResult = SourceFactory.VideoWall.StartRTSPServer(this.CurrentInfo.RTSPServerID);
                if (vResult != VideoWallResult.Success)
                {
                    return NorreTraResult.ErrorHandlingRTSPServerStart;
                }
            }

            if (!targetEncoder.IsEncoding())
            {
                return NorreTraResult.ErrorHandlingRTSPServerSource;
            }

            // take some time (several hundreds of ms) to let RTSP server get ready
            if (!IsURLAvailable()) { return NorreTraResult.Failed; }

            // IsStarted is set only after every check has passed.
            this.CurrentInfo.IsStarted = true;
            return NorreTraResult.Success;
        }

        /// <summary>
        /// Polls the native URL length up to 40 times with a 500 ms sleep after each miss, so it
        /// gives up after about 20 seconds. It passes as soon as the length is greater than 7.
        /// </summary>
        private bool IsURLAvailable()
        {
            bool pass = false;
            int counter = 0;
            uint length = 0;

            do
            {
                SourceFactory.VideoWall.RTSPServerGetURLLength(CurrentInfo.RTSPServerID, ref length);
                if (length > 7) { pass = true; break; }
                ++counter;
                Thread.Sleep(500);
            } while (counter < 40);

            return pass;
        }

        /// <summary>
        /// Stop RTSP server
        /// </summary>
        /// <returns></returns>
        public NorreTraResult Stop()
        {
            // IsStarted is cleared only when the native stop succeeds. A failed stop leaves the
            // flag as it was.
            VideoWallResult vResult = SourceFactory.VideoWall.StopRTSPServer(this.CurrentInfo.RTSPServerID);
            if (vResult != VideoWallResult.Success)
            {
                return NorreTraResult.Failed;
            }
            this.CurrentInfo.IsStarted = false;
            return NorreTraResult.Success;
        }

        /// <summary>
        /// Get the up to date RTSP server settings from DLL
        /// </summary>
        /// <returns></returns>
        public RTSPServerInfo GetRTSPServerSettings()
        {
            // When the server is not started, or the native read fails, this returns the live
            // CurrentInfo object itself rather than a copy. Only a successful read returns a
            // separate object.
            if (!this.CurrentInfo.IsStarted) { return this.CurrentInfo; }

            RTSPServerInfo retInfo = new RTSPServerInfo(this.CurrentInfo);
            VideoWallResult vResult = SourceFactory.VideoWall.GetRTSPServerSettings(ref retInfo);
            if (vResult != VideoWallResult.Success) 
            {
                return this.CurrentInfo;
            }
            return retInfo;
        }

        /// <summary>
        /// Creation counts as successful only when the call returns Success and
        /// CurrentInfo.RTSPServerID is non-zero afterwards. Each later step returns its own error
        /// code at the first failure and leaves any handle it has created in place.
        /// </summary>
        private NorreTraResult ApplyRTSPServerSettings()
        {
            VideoWallResult vResult = VideoWallResult.Success;

            if (this.CurrentInfo.RTSPServerID == 0)
            {
                vResult = SourceFactory.VideoWall.CreateRTSPServer(this.CurrentInfo);
                if (vResult != VideoWallResult.Success ||
                    this.CurrentInfo.RTSPServerID == 0)
                {
                    return NorreTraResult.FailedCreateRTSPHandle;
                }
            }

            // For RTSP server, source is always be stream
            EncoderHandler targetEncoder = encodingManager.GetEncoder(this.CurrentInfo.EncoderName);
            if (targetEncoder == null || targetEncoder.CurrentInfo.EncoderID == 0)
            {
                return NorreTraResult.ErrorHandlingRTSPServerSource;
            }

            // set right source
            vResult = SourceFactory.VideoWall.RTSPServerSetSource(this.CurrentInfo.RTSPServerID, targetEncoder.CurrentInfo.EncoderID);
            if (vResult != VideoWallResult.Success)
            {
                return NorreTraResult.ErrorSettingSource;
            }
            // set base port
            uint basePort = this.CurrentInfo.BasePort == null ? 8646 : this.CurrentInfo.BasePort.Value;
            vResult = SourceFactory.VideoWall.RTSPServerSetBasePort(this.CurrentInfo.RTSPServerID, basePort);
            if (vResult != VideoWallResult.Success)
            {
                return NorreTraResult.ErrorHandlingRTSPServerBasePort;
            }

            // Null ports fall back to 8646 for the base port and 3049 for the RTSP port. Those
            // values are sent to the native server, but CurrentInfo still holds null.
            uint rtspPort = this.CurrentInfo.RTSPPort == null ? 3049 : this.CurrentInfo.RTSPPort.Value;
            vResult = SourceFactory.VideoWall.RTSPServerSetRtspPort(this.CurrentInfo.RTSPServerID, rtspPort);
            if (vResult != VideoWallResult.Success)
            {
                return NorreTraResult.ErrorHandlingRTSPServerRtspPort;
            }

            if (!string.IsNullOrEmpty(this.CurrentInfo.Suffix))
            {
                vResult = SourceFactory.VideoWall.RTSPServerSetFolderName(this.CurrentInfo.RTSPServerID, this.CurrentInfo.Suffix);
                if (vResult != VideoWallResult.Success)
                {
                    return NorreTraResult.ErrorHandlingRTSPServerFolderName;
                }
            }
            // The routing scheme is always sent. The multicast TTL is sent only when Scheme is
            // Multicast and MCTTL is set.
            vResult = SourceFactory.VideoWall.RTSPServerSetRoutingScheme(this.CurrentInfo);
            if (vResult != VideoWallResult.Success)
            {
                return NorreTraResult.ErrorSettingRoutingScheme;
            }
            if (this.CurrentInfo.Scheme != null)
            {
                if (this.CurrentInfo.Scheme == RoutingScheme.Multicast)
                {
                    if (this.CurrentInfo.MCTTL != null)
                    {
                        vResult = SourceFactory.VideoWall.RTSPServerSetMulticastTTL(this.CurrentInfo);
                        if (vResult != VideoWallResult.Success)
                        {
                            return NorreTraResult.ErrorSettingMulticastTTL;
                        }
                    }
                }
            }
            return NorreTraResult.Success;
        }
    }
}

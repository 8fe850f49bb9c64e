/*
 * Drives the running manager in two ways: as telnet lines sent through the base class's Session,
 * whose replies are result names, and as direct calls on the INorreTraRemote proxy reached over an
 * IPC client channel. Each test adds the delete line for what it creates to the cleanup list
 * before creating it, and Dispose sends those lines before the base class is disposed. Write and
 * ReadUntil drive a second raw connection to port 23 for event monitoring. The OPX class runs the
 * same kind of telnet checks against its own fixture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using System.Threading;
using NorreTra.Common;
using NorreTra.Remoting;
using Xunit;

namespace NorreTra.Tests
{
    /// <summary>
    /// The source, encoder, recording, RTSP server and IP device commands as a user types them:
    /// `Start` brings NorreTra.Manager up on the stand-in boards (an IPX here), each command goes
    /// through the daemon and the IPC proxy to VideoShell and its managers. Every test deletes what
    /// it made and stops the manager.
    /// </summary>
    [Collection("TelnetDaemon")]
    public class SourceEncoderCommandsTests : ManagerSessionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder; the "N"
        /// format gives the GUID as 32 hex digits with no dashes. The generated PNG files and the
        /// recording's clip.mp4 are written here.
        /// </summary>
        private readonly string files = Path.Combine(Path.GetTempPath(), "norretra-sources-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Entries are added before the matching create, so a create that fails midway still gets
        /// its delete; a delete for something never made or already gone just gets an error reply,
        /// which Dispose ignores.
        /// </summary>
        private readonly List<string> cleanup = new List<string>();

        public SourceEncoderCommandsTests(TelnetDaemonFixture daemon)
            : base(daemon)
        {
            // Created in the constructor so Png and CreateRecording find the folder already there.
            Directory.CreateDirectory(files);
        }

        /// <summary>
        /// The cleanup lines need Session, so they are sent before base.Dispose; the folder goes
        /// last, and the recursive flag also removes the files inside it.
        /// </summary>
        public override void Dispose()
        {
            foreach (string line in cleanup)
                Session.Send(line);
            base.Dispose();
            Directory.Delete(files, true);
        }

        /// <summary>
        /// A new Bitmap has every pixel zeroed, so the file is a blank image of the given size; the
        /// full path is returned because the commands take absolute paths.
        /// </summary>
        private string Png(string name, int width, int height)
        {
            string path = Path.Combine(files, name);
            using (Bitmap bitmap = new Bitmap(width, height))
                bitmap.Save(path, ImageFormat.Png);
            return path;
        }

        [Fact]
        public void SourcesOfEachTypeAreCreatedSetRenamedAndDeleted()
        {
            string picture = Png("picture.png", 64, 48);
            TelnetSession session = Session;
            {
                foreach (string type in new[] { "Image", "IP", "Video", "Html", "Application" })
                {
                    cleanup.Add("DeleteSource S16" + type);
                    Assert.Equal("Ok", session.Send("CreateSource S16" + type + " " + type));
                }
                // S16Image is renamed to S16Picture further down, so the delete for the new name
                // is queued here; the earlier delete for S16Image then just gets an error reply.
                cleanup.Add("DeleteSource S16Picture");
                Assert.Equal("SourceAlreadyExists", session.Send("CreateSource S16Image Image"));
                // Inputs come from the boards; a None source shows nothing.
                Assert.Equal("NotSupported", session.Send("CreateSource S16Input Input"));
                cleanup.Add("DeleteSource S16None");
                Assert.Equal("Ok", session.Send("CreateSource S16None None"));
                // The list names each source in quotes, one per line, with the two board inputs
                // listed next to each other.
                Assert.Contains("\"Input 1\"\r\n\"Input 2\"", session.Send("Source"));
                Assert.Contains("\"S16Html\"", session.Send("Source"));

                Assert.Equal("Ok", session.Send("SetSource S16Image Image /p:" + picture));
                // Detail lines pad the label to 21 characters ("Path:" plus 16 spaces), so every
                // value starts in column 22.
                Assert.Contains("Path:                " + picture, session.Send("Source S16Image"));
                Assert.Equal("Ok", session.Send("SetSource S16Html Html /p:http://127.0.0.1/page"));
                // A path that is not a URL is refused for an Html source.
                Assert.Equal("InvalidPath", session.Send("SetSource S16Html Html /p:nowhere"));
                // An IP source takes its URL before any window shows it.
                Assert.Equal("Ok", session.Send("SetSource S16IP IP /URL:rtsp://127.0.0.1/cam"));
                string ip = session.Send("Source S16IP");
                Assert.Contains("URL:                 rtsp://127.0.0.1/cam", ip);
                // No window shows the source yet, so it reports NO; the window test later sees
                // YES.
                Assert.Contains("Connected:           NO", ip);
                // The Video options set the mode and volume together; /V:40 then appears as
                // AudioVolume.
                Assert.Equal("Ok", session.Send("SetSource S16Video Video /p:file://" + picture + " /M:VideoOnly /V:40"));
                Assert.Contains("AudioVolume:         40", session.Send("Source S16Video"));
                Assert.Equal("Ok", session.Send("SetSource \"Input 1\" Input /b:40 /co:60"));
                string input = session.Send("Source \"Input 1\"");
                Assert.Contains("Brightness:          40", input);
                Assert.Contains("Contrast:            60", input);
                // Board inputs are not removed by cleanup and the daemon is shared by the
                // collection, so the test sets brightness and contrast back to 50.
                Assert.Equal("Ok", session.Send("SetSource \"Input 1\" Input /b:50 /co:50"));
                // A token of another source type, a value out of its type, an application command off Windows.
                Assert.Equal("InvalidParameters", session.Send("SetSource S16Image Image /URL:rtsp://127.0.0.1/cam"));
                Assert.Equal("InvalidParameters", session.Send("SetSource S16Image Image /b:abc"));
                Assert.Equal("NotSupported", session.Send("SetSource S16Application Application /CMD:xterm"));

                Assert.Equal("Ok", session.Send("RenameSource S16Image S16Picture"));
                Assert.Contains("Path:                " + picture, session.Send("Source S16Picture"));
                // A missing source on rename answers INPUT_NOT_EXIST, while delete and the other
                // commands answer SourceNotFound.
                Assert.Equal("INPUT_NOT_EXIST", session.Send("RenameSource S16Nothing S16Other"));
                Assert.Equal("Ok", session.Send("DeleteSource S16Picture"));
                // The second delete fails because the first one removed the source.
                Assert.Equal("SourceNotFound", session.Send("DeleteSource S16Picture"));
                Assert.DoesNotContain("S16Picture", session.Send("Source"));
            }
        }

        [Fact]
        public void SourceOverlaysAndClientDataAreKeptWithTheSource()
        {
            string overlay = Png("overlay.png", 32, 32);
            TelnetSession session = Session;
            {
                cleanup.Add("DeleteSource S16Slide");
                Assert.Equal("Ok", session.Send("CreateSource S16Slide Image"));

                // The position comes as "x,y" before the file; the detail line shows x, y and the
                // path followed by further fields.
                Assert.Equal("Ok", session.Send("SetSourceImageOverlay S16Slide 10,20 " + overlay));
                Assert.Contains("OverlayImage:        10,20," + overlay + ",", session.Send("Source S16Slide"));
                Assert.Equal("ImageNotFound", session.Send("SetSourceImageOverlay S16Slide 10,20 nosuch.png"));
                // The quotes keep "Hello there" as one argument; /A sets the anchor and /FS the
                // font size.
                Assert.Equal("Ok", session.Send("AddSourceTextOverlay S16Slide \"Hello there\" /A:TopLeft /FS:20"));
                Assert.Contains("OverlayText:         \"Hello there\",TopLeft,", session.Send("Source S16Slide"));
                // An anchor name that is not known fails the whole command.
                Assert.Equal("InvalidParameters", session.Send("AddSourceTextOverlay S16Slide Hi /A:Nowhere"));
                Assert.Equal("Ok", session.Send("ClearSourceOverlay S16Slide"));
                string cleared = session.Send("Source S16Slide");
                // After clearing, the image line still appears with None, while the text line is
                // gone.
                Assert.Contains("OverlayImage:        None", cleared);
                Assert.DoesNotContain("OverlayText", cleared);
                Assert.Equal("SourceNotFound", session.Send("ClearSourceOverlay S16Nothing"));

                Assert.Equal("Ok", session.Send("SetSourceClientData S16Slide app title \"Lobby slide\""));
                Assert.Equal("Ok", session.Send("SetSourceClientData S16Slide app owner Ann"));
                // Looked up with APP but set with app, so the first key is matched without regard
                // to case; values come back in quotes.
                Assert.Equal("\"Lobby slide\"", session.Send("GetSourceClientData S16Slide APP title"));
                Assert.Equal("Ok", session.Send("DeleteSourceClientData S16Slide app title"));
                // Deleting one key leaves the other key of the same group, checked on the next
                // line.
                Assert.Equal("ClientDataNotFound", session.Send("GetSourceClientData S16Slide app title"));
                Assert.Equal("\"Ann\"", session.Send("GetSourceClientData S16Slide app owner"));
                Assert.Equal("SourceNotFound", session.Send("GetSourceClientData S16Nothing app owner"));

                // The preview is the Windows controller's.
                Assert.Equal("InvalidCommand", session.Send("CreateSourcePreviewImage \"Input 1\" /Size:320,180 /Name:preview"));
            }
        }

        /// <summary>
        /// An IP source shown in a window connects on the stand-in boards (an application beside it
        /// gets a native window); the wall's stream event reaches a monitoring session as the
        /// "sourceChanged" notice (the daemon waits 5 s).
        /// </summary>
        [Fact]
        public void SourceShownInAWindowConnectsAndItsChangeReachesAMonitoringSession()
        {
            TelnetSession session = Session;
            {
                cleanup.Add("DeleteLayout S16Wall");
                cleanup.Add("DeleteSource S16Camera");
                cleanup.Add("DeleteSource S16Desk");
                Assert.Equal("Ok", session.Send("CreateSource S16Camera IP"));
                Assert.Equal("Ok", session.Send("SetSource S16Camera IP /URL:rtsp://127.0.0.1/camera"));
                Assert.Equal("Ok", session.Send("CreateSource S16Desk Application"));
                Assert.Equal("Ok", session.Send("CreateLayout S16Wall"));
                // AddWindow answers with the new window's index, so the first window is 0 and the
                // second 1.
                Assert.Equal("0", session.Send("AddWindow S16Wall 0,0,640,360 S16Camera /C:camera"));
                // An application gets a native window of its own.
                Assert.Equal("1", session.Send("AddWindow S16Wall 640,0,640,360 S16Desk /C:desk"));

                // A second telnet connection that only listens; the commands still go through
                // Session.
                using (TcpClient monitor = new TcpClient("127.0.0.1", 23))
                {
                    // Thirty seconds is well above the daemon's 5 s wait, so a notice that never
                    // comes ends in an IOException from Read instead of a hang.
                    monitor.ReceiveTimeout = 30000;
                    NetworkStream stream = monitor.GetStream();
                    // The ">" prompt shows the daemon is ready for a line.
                    ReadUntil(stream, ">");
                    Write(stream, "StartEventMonitoring");
                    // The reply to StartEventMonitoring ends with "mode..." and a line break; the
                    // notices that follow are read after it.
                    ReadUntil(stream, "mode...\r\n");

                    // The layout is applied from the main session, and the notice must arrive on
                    // the monitoring connection.
                    Assert.Equal("Ok", session.Send("ApplyLayout S16Wall"));
                    Assert.Contains("Source,Changed,\"S16Camera\"\r\n", ReadUntil(stream, "Source,Changed,\"S16Camera\"\r\n"));
                    Write(stream, "StopEventMonitoring");
                    // Waiting for the prompt again makes sure monitoring has stopped before the
                    // connection is closed.
                    ReadUntil(stream, ">");
                }
                // Once the applied layout shows the camera, its detail reports the connection.
                Assert.Contains("Connected:           YES", session.Send("Source S16Camera"));
                Assert.Equal("Ok", session.Send("DeleteLayout S16Wall"));
            }
        }

        /// <summary>
        /// The encoder, recording and RTSP server commands are the Windows controller's: off
        /// Windows each answers so before it reaches the controller; a wrong token is refused
        /// while the line is parsed.
        /// </summary>
        [Fact]
        public void EncoderRecordingAndRtspCommandsAreRefusedOffWindows()
        {
            TelnetSession session = Session;
            {
                Assert.Equal("NotSupported", session.Send("Encoder /ALL"));
                Assert.Equal("InvalidCommand", session.Send("CreateEncoder E16 /S:\"Input 1\""));
                Assert.Equal("NotSupported", session.Send("SetEncoder E16 /TBR:4000000 /RCM:ConstantBitRate"));
                // An unknown token is refused as InvalidParameters even though the same command
                // with valid tokens answers NotSupported, so parsing comes before the platform
                // check.
                Assert.Equal("InvalidParameters", session.Send("SetEncoder E16 /TBR:4000000 /Nope:1"));
                Assert.Equal("NotSupported", session.Send("CreateRecording R16 E16 " + files + " clip /Username:ann /Password:secret"));
                Assert.Equal("NotSupported", session.Send("StartRecording R16"));
                Assert.Equal("NotSupported", session.Send("RTSPServer"));
                Assert.Equal("NotSupported", session.Send("CreateRTSPServer S16 E16"));
                // An extra argument fails parsing before the platform check is reached.
                Assert.Equal("InvalidParameters", session.Send("StartRTSPServer S16 extra"));
            }
        }

        /// <summary>
        /// What those commands hand the manager (a Windows controller sends the same calls):
        /// EncodingManager builds the encoder on an input, the recording writes its file through
        /// the stand-in, the RTSP server streams the encoder; the password is kept as CreateRecording
        /// encrypts it.
        /// </summary>
        [Fact]
        public void EncodersRecordingsAndRtspServersRunInTheStartedManager()
        {
            // The IPC proxy the commands reach the manager through, over a client channel of this
            // test's own (other tests register channels of their own in this process).
            IpcClientChannel channel = new IpcClientChannel(new System.Collections.Hashtable { ["name"] = "SourceEncoderCommandsTests" }, null);
            // The false argument registers the channel without security; the name must be
            // unregistered again because the next test registers a channel with the same name.
            ChannelServices.RegisterChannel(channel, false);
            // GetObject returns a proxy for the IPC port MyIpcChannel and object URI
            // RemoteAccess.rem without contacting it; the first call below is the first message
            // sent.
            INorreTraRemote manager = (INorreTraRemote)Activator.GetObject(typeof(INorreTraRemote), "ipc://MyIpcChannel/RemoteAccess.rem");
            try
            {
                Assert.Equal(NorreTraResult.Ok, manager.CreateEncoder("E16", "Input 2", null));
                // A second encoder under the same name is refused.
                Assert.Equal(NorreTraResult.NameAlreadyExists, manager.CreateEncoder("E16", "Input 2", null));
                Assert.Equal(NorreTraResult.SourceDoesNotExist, manager.CreateEncoder("E16b", "S16Nothing", null));
                Assert.Equal(NorreTraResult.Ok, manager.SetEncoder(new EncoderInfo("E16") { TargetBitRate = 4000000 }));
                // 4000000 is accepted just above, while a target of 50 is refused with its own
                // result code.
                Assert.Equal(NorreTraResult.ErrorSetTargetBitRate, manager.SetEncoder(new EncoderInfo("E16") { TargetBitRate = 50 }));
                EncoderInfo encoder;
                Assert.Equal(NorreTraResult.Ok, manager.Encoder("E16", out encoder));
                Assert.Equal("Input 2", encoder.SourceName);
                // TargetBitRate is unsigned, so the expected value is written as 4000000u.
                Assert.Equal(4000000u, encoder.TargetBitRate);

                // The password is encrypted here, as CreateRecording does for a typed password, so
                // the proxy only ever sees the ciphertext.
                string encrypted = NorreTraUtils.AESManagedEncrypt("secret");
                Assert.NotEqual("secret", encrypted);
                RecordingInfo recording = new RecordingInfo { RecordingName = "R16", EncoderName = "E16", FilePath = files, FileName = "clip", Username = "ann", EncryptedPassword = encrypted };
                Assert.Equal(NorreTraResult.Ok, manager.CreateRecording(recording));
                // A recording on an encoder that does not exist is refused.
                Assert.Equal(NorreTraResult.EncoderDoesNotExist, manager.CreateRecording(new RecordingInfo { RecordingName = "R16b", EncoderName = "E16b", FilePath = files, FileName = "x" }));
                Assert.Equal(NorreTraResult.Ok, manager.StartRecording("R16"));
                // The recording runs for one second so the file has content before it is stopped.
                Thread.Sleep(1000);
                Assert.Equal(NorreTraResult.Ok, manager.StopRecording("R16"));
                // The file is FileName plus ".mp4" inside FilePath, here clip.mp4 in the test
                // folder.
                Assert.True(new FileInfo(Path.Combine(files, "clip.mp4")).Length > 0);
                Assert.Equal(NorreTraResult.Ok, manager.RenameRecording("R16", "R16Lobby"));
                RecordingInfo stored;
                Assert.Equal(NorreTraResult.Ok, manager.Recording("R16Lobby", out stored));
                Assert.Equal("ann", stored.Username);
                // The stored password is the same ciphertext that was handed in, so it is kept as
                // given, not encrypted again.
                Assert.Equal(encrypted, stored.EncryptedPassword);
                // The recording still uses E16, so the encoder cannot be deleted yet.
                Assert.Equal(NorreTraResult.ReferenceStillExists, manager.DeleteEncoder("E16"));

                Assert.Equal(NorreTraResult.Ok, manager.CreateRTSPServer(new RTSPServerInfo { RTSPServerName = "S16", EncoderName = "E16" }));
                // Only the name, port and suffix are given; the encoder set at creation stays,
                // since the server still starts next.
                Assert.Equal(NorreTraResult.Ok, manager.SetRTSPServer(new RTSPServerInfo { RTSPServerName = "S16", RTSPPort = 8554, Suffix = "lobby" }));
                Assert.Equal(NorreTraResult.Ok, manager.StartRTSPServer("S16"));
                RTSPServerInfo server;
                Assert.Equal(NorreTraResult.Ok, manager.RTSPServer("S16", out server));
                Assert.True(server.IsStarted);
                Assert.Equal(8554u, server.RTSPPort);
                Assert.Equal(NorreTraResult.Ok, manager.StopRTSPServer("S16"));
                Assert.Equal(NorreTraResult.Ok, manager.RenameRTSPServer("S16", "S16Lobby"));
                // The server and the recording are deleted before the encoder, the order that
                // avoids ReferenceStillExists.
                Assert.Equal(NorreTraResult.Ok, manager.DeleteRTSPServer("S16Lobby"));
                Assert.Equal(NorreTraResult.Ok, manager.DeleteRecording("R16Lobby"));
                Assert.Equal(NorreTraResult.Ok, manager.RenameEncoder("E16", "E16Lobby"));
                Assert.Equal(NorreTraResult.Ok, manager.DeleteEncoder("E16Lobby"));
            }
            finally
            {
                // Runs in finally so the clean-up call and the channel removal happen even after a
                // failed assertion.
                manager.ClearDatabase_Encoders();
                ChannelServices.UnregisterChannel(channel);
            }
        }

        /// <summary>
        /// A server's own folder name is no clash: a change that repeats it is applied, while
        /// another server asking for that name is refused.
        /// </summary>
        [Fact]
        public void RtspServerChangeThatRepeatsItsOwnFolderIsApplied()
        {
            // Same channel name as the other proxy test, which works only because each test
            // unregisters its channel in finally.
            IpcClientChannel channel = new IpcClientChannel(new System.Collections.Hashtable { ["name"] = "SourceEncoderCommandsTests" }, null);
            ChannelServices.RegisterChannel(channel, false);
            INorreTraRemote manager = (INorreTraRemote)Activator.GetObject(typeof(INorreTraRemote), "ipc://MyIpcChannel/RemoteAccess.rem");
            try
            {
                Assert.Equal(NorreTraResult.Ok, manager.CreateEncoder("E17", "Input 2", null));
                // S17 owns the folder "hall"; S17b is created without a suffix.
                Assert.Equal(NorreTraResult.Ok, manager.CreateRTSPServer(new RTSPServerInfo { RTSPServerName = "S17", EncoderName = "E17", Suffix = "hall" }));
                Assert.Equal(NorreTraResult.Ok, manager.CreateRTSPServer(new RTSPServerInfo { RTSPServerName = "S17b", EncoderName = "E17" }));

                // Repeating S17's own suffix "hall" is not a clash, and the port change to 8555 is
                // applied.
                Assert.Equal(NorreTraResult.Ok, manager.SetRTSPServer(new RTSPServerInfo { RTSPServerName = "S17", RTSPPort = 8555, Suffix = "hall" }));
                RTSPServerInfo server;
                Assert.Equal(NorreTraResult.Ok, manager.RTSPServer("S17", out server));
                Assert.Equal(8555u, server.RTSPPort);
                // S17b asking for S17's folder is refused.
                Assert.Equal(NorreTraResult.RTSPServerFolderAlreadyInUse, manager.SetRTSPServer(new RTSPServerInfo { RTSPServerName = "S17b", Suffix = "hall" }));
            }
            finally
            {
                // Runs in finally so the clean-up call and the channel removal happen whether or
                // not an assertion failed.
                manager.ClearDatabase_Encoders();
                ChannelServices.UnregisterChannel(channel);
            }
        }

        [Fact]
        public void IpDevicesShowTheBoardsAndTakeNewAddresses()
        {
            TelnetSession session = Session;
            {
                // Without arguments the command lists the device serials, here one.
                Assert.Equal("VW00000001", session.Send("IPXDevice"));
                string device = session.Send("IPXDevice VW00000001");
                Assert.Contains("ProductName:         MURA-IPX", device);
                Assert.Contains("Firmware:            1.0.0 (stand-in)", device);
                Assert.Equal("NotFound", session.Send("IPXDevice VW99"));

                // Setting a fixed address turns DHCP off, as the next reply shows.
                Assert.Equal("Ok", session.Send("SetIPDevice VW00000001 /IPv4:10.1.2.3 /IPv4Mask:255.255.255.0 /IPv4Gateway:10.1.2.1"));
                string changed = session.Send("IPXDevice /ALL");
                Assert.Contains("DHCP:                OFF", changed);
                Assert.Contains("IPv4:                10.1.2.3", changed);
                Assert.Contains("IPv4Gateway:         10.1.2.1", changed);
                // 300 is outside 0 to 255, so the address is refused.
                Assert.Equal("InvalidIP", session.Send("SetIPDevice VW00000001 /IPv4:10.1.2.300 /IPv4Mask:255.255.255.0 /IPv4Gateway:10.1.2.1"));
                Assert.Equal("NotFound", session.Send("SetIPDevice VW99 /DHCP"));
                // Switching back to DHCP also returns the shared device to its earlier setting for
                // later tests.
                Assert.Equal("Ok", session.Send("SetIPDevice VW00000001 /DHCP"));
                Assert.Contains("DHCP:                ON", session.Send("IPXDevice VW00000001"));
            }
        }

        internal static void Write(NetworkStream stream, string line)
        {
            // Each line ends with a carriage return only and is sent as ASCII.
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\r");
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads until the accumulated text contains end; checking the whole text, not each read,
        /// means a marker split across two reads is still found. Read blocks until data arrives or
        /// the receive timeout throws; a count of 0 means the connection closed, and the text read
        /// so far is returned so the caller's assertion fails.
        /// </summary>
        internal static string ReadUntil(NetworkStream stream, string end)
        {
            StringBuilder text = new StringBuilder();
            byte[] buffer = new byte[1024];
            while (!text.ToString().Contains(end))
            {
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                    break;
                // Bytes of 128 or more are dropped, which removes the telnet IAC byte (255) and
                // any non-ASCII bytes before decoding.
                text.Append(Encoding.UTF8.GetString(buffer.Take(count).Where(b => b < 128).ToArray()));
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// The audio commands on a stand-in OPX (on an IPX off Windows they answer NotSupported), and
    /// SetIPDevice's OPX path, which answers before the address changes.
    /// </summary>
    [Collection("OpxTelnetDaemon")]
    public class AudioAndOpxDeviceCommandsTests : ManagerSessionTests
    {
        public AudioAndOpxDeviceCommandsTests(OpxTelnetDaemonFixture daemon)
            : base(daemon)
        {
        }

        [Fact]
        public void AudioTracksTakeASourceVolumeAndMuteAndOnePlaysBehindTheLayouts()
        {
            // The reply is split on CRLF so AudioTrackDefault must match a whole line, not part of
            // another name.
            Assert.Contains("AudioTrackDefault", Session.Send("AudioTrack").Split(new[] { "\r\n" }, StringSplitOptions.None));
            // Setting a track name that is not listed yet creates it; the next command shows its
            // source and volume.
            Assert.Equal("Ok", Session.Send("SetAudioTrack A16Lobby /S:\"Input 1\" /V:40"));
            string track = Session.Send("AudioTrack A16Lobby");
            Assert.Contains("Source:              Input 1", track);
            Assert.Contains("Volume:              40", track);
            Assert.Contains("Mute:                NotMute", track);
            Assert.Equal("Ok", Session.Send("SetAudioTrack A16Lobby /V:60 /Mute:Mute"));
            track = Session.Send("AudioTrack A16Lobby");
            Assert.Contains("Volume:              60", track);
            Assert.Contains("Mute:                Mute", track);
            // A volume of 300 is refused while 40 and 60 are accepted.
            Assert.Equal("InvalidParameters", Session.Send("SetAudioTrack A16Lobby /V:300"));
            // The missing source is refused, and the next line shows the track was not created.
            Assert.Equal("SourceNotFound", Session.Send("SetAudioTrack A16Other /S:S16Nothing"));
            Assert.Equal("NotFound", Session.Send("AudioTrack A16Other"));

            // The background track then shows as Active and appears in Status.
            Assert.Equal("Ok", Session.Send("SetBackgroundAudio /A:A16Lobby"));
            Assert.Contains("Status:              Active", Session.Send("AudioTrack A16Lobby"));
            Assert.Contains("AudioTrack:          A16Lobby", Session.Send("Status"));
            // A track that does not exist answers NotFound.
            Assert.Equal("NotFound", Session.Send("SetBackgroundAudio /A:A16Other"));
        }

        [Fact]
        public void SetIpDeviceAnswersBeforeTheOpxAddressChanges()
        {
            Assert.Contains("ProductName:         MURA-IPX-O", Session.Send("IPXDevice /ALL"));
            // On the OPX the reply comes before the change, so it is IPPossiblyChanged, not Ok;
            // the one-second wait lets the new address show.
            Assert.Equal("IPPossiblyChanged", Session.Send("SetIPDevice VW00000001 /IPv4:10.1.2.4 /IPv4Mask:255.255.255.0 /IPv4Gateway:10.1.2.1"));
            Thread.Sleep(1000);
            Assert.Contains("IPv4:                10.1.2.4", Session.Send("IPXDevice /ALL"));
            // An address with three octets is refused.
            Assert.Equal("InvalidIP", Session.Send("SetIPDevice VW00000001 /IPv4:10.1.2"));
        }
    }
}

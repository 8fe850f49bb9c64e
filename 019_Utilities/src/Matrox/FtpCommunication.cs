/*
 * Moves files over FTP with FtpWebRequest: it checks that a server answers, deletes a remote file
 * if it is listed, uploads with resume and downloads. Every request is built fresh, logs in
 * anonymously and uses no proxy, so no connection state is shared between methods. SendFile opens
 * one upload and streams the local file in 8 MiB chunks. On a failed write it asks the server how
 * many bytes it holds and continues with an append request from that point. Failures are logged
 * and reported as false, except in DeleteFile, which swallows them and returns nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using log4net;

namespace Matrox
{
    public class FtpCommunication
    {
        //Variables
        string userName;
        SecureString password;
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private LogDelegate logDelegate = null;

        // Methods
        public FtpCommunication(string userName, SecureString password, LogDelegate logDelegate)
        {
            Initialize(userName, password, logDelegate);
        }

        public FtpCommunication(string userName, SecureString password)
        {
            // The two-argument constructor leaves the log delegate null.
            Initialize(userName, password);
        }

        private FtpCommunication()
        {
        }

        public bool CheckFtpConnection(string remoteDestination)
        {
            bool returnValue = false;

            try
            {
                // Success means only that a directory-listing response arrived; the listing itself
                // isn't read. Any exception, including a bad URI or a refused login, gives false.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(remoteDestination);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential("anonymous", string.Empty);
                request.Proxy = null;
                using (FtpWebResponse result = (FtpWebResponse)request.GetResponse()) //This could block the worker thread if the firewall is set to drop instead of REJECT.
                {
                    returnValue = true;
                }
            }
            catch (Exception)
            {
            }

            return returnValue;
        }

        public void DeleteFile(string remoteDestinationFilePath)
        {
            Log.Debug("FtpCommunication.DeleteFile started with remoteDestinationFile=" + remoteDestinationFilePath);

            NetworkCredential credentials = new NetworkCredential("anonymous", string.Empty);

            try
            {
                int index = remoteDestinationFilePath.LastIndexOf('/');
                string directory = remoteDestinationFilePath.Substring(0, index);
                string file = remoteDestinationFilePath.Substring(index + 1);

                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(directory);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = credentials;
                request.Proxy = null;

                bool fileFound = false;

                //Look for the file.
                using (System.Net.FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    StreamReader streamReader = new StreamReader(response.GetResponseStream());

                    string lineFileName = streamReader.ReadLine();
                    // Names are matched exactly, case included. Reading stops at the first empty
                    // line or at the end of the stream.
                    while (!string.IsNullOrEmpty(lineFileName))
                    {
                        if (lineFileName == file)
                        {
                            fileFound = true;
                            break;
                        }

                        lineFileName = streamReader.ReadLine();
                    }
                    streamReader.Close();

                    //Cleanup
                    response.Close();
                }

                // The delete is sent only after the name was listed, so a missing file produces no
                // delete request. A failure in either request gives the caller no signal.
                if (fileFound)
                {
                    //File name was found in the directory.
                    request = (FtpWebRequest)WebRequest.Create(remoteDestinationFilePath);
                    request.Method = WebRequestMethods.Ftp.DeleteFile;
                    request.Credentials = credentials;
                    request.Proxy = null;

                    using (System.Net.FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    {
                        //Cleanup
                        response.Close();
                    }
                }
            }
            catch (Exception)
            {
                //Catch the FtpWebResponse exception that is returned when the file does not exist.
            }
        }

        /// <summary>
        /// Uploads a local file to the remote destination, resuming with an append request when a write fails.
        /// </summary>
        /// <param name="localSourceFile"></param>
        /// Input file for reading.
        /// <param name="remoteDestinationFile"></param>
        /// Destination to upload.
        /// <returns></returns>
        public bool SendFile(string localSourceFile, string remoteDestinationFile)
        {
            Log.Debug("FtpCommunication.SendFile started with localSourceFile=" + localSourceFile + " and remoteDestinationFile=" + remoteDestinationFile);

            bool fileSent = false;
            NetworkCredential credentials = new NetworkCredential("anonymous", string.Empty);
            System.Net.FtpWebRequest request = null;
            // The local file is opened before any network work and outside any try, so a missing
            // source throws from SendFile instead of returning false.
            System.IO.FileStream sourceStream = new System.IO.FileStream(localSourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            long fileSize = 0;
            Stream requestStream = null;

            bool resumeDownloadAfterAccessError = false;
            //Array allocated in 8mb chunks, the file is transferred one chunk at a time.
            byte[] byteBuffer = new byte[8 * 1024 * 1024];

            // The body runs once. Opening the stream either succeeds and sets
            // resumeDownloadAfterAccessError or returns false, and every later path either breaks
            // or sets fileSent.
            while (!fileSent)
            {
                try
                {
                    fileSize = sourceStream.Length;
                    request = (System.Net.FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.Credentials = credentials;
                    request.ContentLength = fileSize;
                    request.Proxy = null;
                    // A failure to open the first upload returns false.
                    requestStream = request.GetRequestStream();
                    resumeDownloadAfterAccessError = true;
                }
                catch (Exception e)
                {
                    Log.Error("FtpCommunication.SendFile request.GetRequestStream() threw exception", e);
                    return false;
                }

                if (resumeDownloadAfterAccessError == true)
                {
                    int byteBufferOffset = 0;
                    int byteBufferLength = 0;
                    long bytesRead = 0;
                    while (bytesRead < fileSize)
                    {
                        // The last chunk is cut to what is left. Example: a 20 MiB file is sent as
                        // chunks of 8, 8 and 4 MiB.
                        if ((bytesRead + 8 * 1024 * 1024) > fileSize)
                            byteBufferLength = (int)fileSize - (int)bytesRead;
                        else
                            byteBufferLength = 8 * 1024 * 1024;
                        sourceStream.Read(byteBuffer, 0, byteBufferLength);


                        // ifAbortRemainingTransferLength starts at the full chunk and shrinks only
                        // after a resume. byteBufferOffset returns to 0 once a write succeeds, so
                        // the next chunk starts at its beginning.
                        bool endOfTransfer = false; int ifAbortRemainingTransferLength = byteBufferLength;
                        while (endOfTransfer == false)
                        {
                            try
                            {
                                requestStream.Write(byteBuffer, byteBufferOffset, ifAbortRemainingTransferLength);
                                endOfTransfer = true;
                                byteBufferOffset = 0;
                            }
                            catch (Exception exc)
                            {
                                Log.Error("FtpCommunication.SendFile requestStream.Write() threw exception", exc);
                                resumeDownloadAfterAccessError = false;
                            }
                            // After a failed write, retries once a second, up to 60 times, until an
                            // append request opens, asking the server how many bytes it already
                            // holds; then the upload fails.
                            int resumeAttempts = 0;
                            while (resumeDownloadAfterAccessError == false)
                            {
                                try
                                {
                                    // The failed stream is closed and its request aborted before a
                                    // new request is made. If closing throws, the attempt counts
                                    // as failed and is retried.
                                    requestStream.Close();
                                    request.Abort();
                                    FtpWebRequest requestFileSize = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                                    requestFileSize.Credentials = credentials;
                                    requestFileSize.Proxy = null;
                                    requestFileSize.Method = WebRequestMethods.Ftp.GetFileSize;
                                    FtpWebResponse fileSizeResponse = (FtpWebResponse)requestFileSize.GetResponse();
                                    long bytesSentSize = fileSizeResponse.ContentLength;
                                    fileSizeResponse.Close();
                                    // Taking the server's size modulo 8 MiB maps it onto the
                                    // current chunk, which holds only when the server has every
                                    // earlier chunk plus part of this one. Example: a 20 MiB file
                                    // fails in the second chunk while the server holds 10 MiB. The
                                    // offset is 2 MiB, 6 MiB of this chunk remain to write, and
                                    // the append declares 10 MiB.
                                    byteBufferOffset = (int)(bytesSentSize % (8 * 1024 * 1024));
                                    ifAbortRemainingTransferLength = ((int)(bytesRead + (8 * 1024 * 1024) > fileSize ? fileSize - bytesRead : 8 * 1024 * 1024) - byteBufferOffset);
                                    request = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                                    request.Method = WebRequestMethods.Ftp.AppendFile;
                                    request.Credentials = credentials;
                                    request.Proxy = null;
                                    // ContentLength covers everything still missing on the server,
                                    // not only the rest of this chunk, because the same append
                                    // stream carries all remaining chunks.
                                    request.ContentLength = fileSize - bytesSentSize;
                                    requestStream = request.GetRequestStream();
                                    resumeDownloadAfterAccessError = true;
                                }
                                catch (Exception exc)
                                {
                                    Log.Error("FtpCommunication.SendFile access retry threw exception", exc);
                                    // Sixty failed attempts end the upload with false; with the
                                    // one-second sleeps, that is about a minute.
                                    if (++resumeAttempts == 60)
                                        return false;
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                        }

                        // bytesRead counts bytes taken from the local file, not bytes confirmed by
                        // the server, so a resumed chunk still adds its full length.
                        bytesRead += byteBufferLength;
                    }

                    bool sentAllBytes = false;
                    // On a failed final response, waits a second and counts the upload done if
                    // the remote size then equals the local size.
                    while (sentAllBytes == false)
                    {
                        try
                        {
                            // Closing the request stream finishes the upload, and GetResponse
                            // returns the server's final reply. An empty file skips the chunk loop
                            // and comes straight here.
                            requestStream.Close();
                            ((FtpWebResponse)request.GetResponse()).Close();
                            sentAllBytes = true;
                        }
                        catch (Exception exc)
                        {
                            Log.Error("FtpCommunication.SendFile GetResponse threw exception", exc);
                            System.Threading.Thread.Sleep(1000);
                            FtpWebRequest requestFileSize = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                            requestFileSize.Credentials = credentials;
                            requestFileSize.Proxy = null;
                            requestFileSize.Method = WebRequestMethods.Ftp.GetFileSize;
                            try
                            {
                                // Only an exact size match counts as done. A mismatch or a failed
                                // size query leaves sentAllBytes false, and every branch leaves
                                // this loop after one check.
                                if (((FtpWebResponse)requestFileSize.GetResponse()).ContentLength == fileSize)
                                {
                                    sentAllBytes = true;
                                    break;
                                }
                            }
                            catch (Exception exc_)
                            {
                                Log.Error("FtpCommunication.SendFile GetResponse threw exception", exc_);
                                break;
                            }
                            break;
                        }
                    }
                    try
                    {
                        sourceStream.Close();
                    }
                    catch (Exception exc)
                    {
                        Log.Error("FtpCommunication.SendFile sourceStream.Close threw exception", exc);
                        break;
                    }

                    if (sentAllBytes == false)
                        break;
                    fileSent = true;
                }
            }
            Log.Debug("FtpCommunication.SendFile completed.");
            // Returns true only when the upload was confirmed and the local file was closed.
            return fileSent;
        }

        /// <summary>
        /// Only stores the values; no connection is opened here.
        /// </summary>
        private void Initialize(string userName, SecureString password, LogDelegate logDelegate = null)
        {
            this.userName = userName;
            this.password = password;
            this.logDelegate = logDelegate;
            return;
        }

        public bool ReceiveFile(string remoteSourceFile, string localDestinationFile)
        {
            Log.Debug("FtpCommunication.ReceiveFile started with remoteSourceFile=" + remoteSourceFile + " and localDestinationFile=" + localDestinationFile);

            bool fileReceived = false;

            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(remoteSourceFile);
                ftp.Method = WebRequestMethods.Ftp.DownloadFile;
                ftp.Proxy = null;
                //Use anonymous login 
                ftp.Credentials = new NetworkCredential("anonymous", "janeDoe@contoso.com");
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                //Get the file

                int ByteRead = 0;
                byte[] buffer = new byte[2048];

                // Reads from the response obtained above.
                Stream stream = response.GetResponseStream();

                // FileMode.Create overwrites an existing local file. The file is created only
                // after the server has answered the download request.
                FileStream file = new FileStream(localDestinationFile, System.IO.FileMode.Create);

                // Copies 2048 bytes at a time until Read returns 0, which marks the end of the
                // response stream.
                while (true)
                {
                    ByteRead = stream.Read(buffer, 0, buffer.Length);

                    if (ByteRead == 0)
                    {
                        break;
                    }
                    file.Write(buffer, 0, ByteRead);
                }

                file.Close();
                stream.Close();
                response.Close();

                fileReceived = true;
            }
            catch (Exception ex)
            {
                // Any failure while connecting, reading or writing is logged and gives false.
                Log.Error("FtpCommunication.ReceiveFile threw exception", ex);
            }

            Log.Debug("FtpCommunication.ReceiveFile completed.");
            return fileReceived;
        }
    }
}

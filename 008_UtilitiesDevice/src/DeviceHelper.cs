using System;
using log4net;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Utilities.Device
{
  /// <summary>
  /// This class contains many useful functions.
  /// </summary>
  public static class DeviceHelper
  {
    #region Constants

    public const string AuthorizedAccountFile = "/rw/config/AD.Privileges.dat";

    public const string ApacheCredentialsFilePath = "/rw/web/.htpasswd";

    private const string ProcessSearcherPath = "/bin/ps";

    private const string ProcessSearcherArguments = "-A -o pid,ppid,cmd";

    #endregion

    #region Private static objects

    private static readonly Log4netExt Log = new Log4netExt(LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

    private static object protectedFileSyncLock = new object();

    #endregion

    #region Private static methods

    private static int? GetPidFromGrepResult(string line)
    {
      int currentIndex = 0;

      string[] splittedLine = line.Split(new[] { ' ', '\t' });

      int pid;

      if (int.TryParse(splittedLine[currentIndex], out pid))
      {
        return pid;
      }

      Log.Error("Unable to parse Grep result! Read " + splittedLine[currentIndex] + " as PID!");

      return null;
    }

    #endregion

    #region Public Static Methods

    /// <summary>
    /// This method saves the privilege of an account to a protected file.
    /// </summary>
    /// <param name="privilegesByAuthorizedAccount">Dictionary of privileges.</param>
    /// <returns>True if saved successfully, false otherwise.</returns>
    public static bool SavePrivilegesByAuthorizedAccount(Dictionary<string, ADUserPrivileges> privilegesByAuthorizedAccount)
    {
      Log.Debug("Saving authorized accounts on device.");

      lock (protectedFileSyncLock)
      {
        try
        {
          if (!ProtectedFile.Save(AuthorizedAccountFile, privilegesByAuthorizedAccount))
          {
            Log.Warn("Error saving the authorized accounts database file " + AuthorizedAccountFile + ".");

            return false;
          }

          return true;
        }
        catch (Exception exception) when (exception is IOException || exception is SecurityException || exception is SerializationException)
        {
          Log.Warn(string.Format("Error saving the authorized accounts database file {0}: {1}", AuthorizedAccountFile, exception));
        }
      }

      return false;
    }

    /// <summary>
    /// This method fetches the privileges saved on device for each account name.
    /// </summary>
    /// <returns>Privileges of each authorized accounts.</returns>
    public static Dictionary<string, ADUserPrivileges> GetPrivilegesByAuthorizedAccount()
    {
      // Create empty dictionary to be returned if no dictionary can be loaded from file.

      Dictionary<string, ADUserPrivileges> emptyDictionary = new Dictionary<string, ADUserPrivileges>();

      lock (protectedFileSyncLock)
      {
        try
        {
          // If file does not exist, no privileges have been saved on device. So return empty dictionary and exit.

          if (!File.Exists(AuthorizedAccountFile))
          {
            Log.Warn("Authorized accounts database file '" + AuthorizedAccountFile + "' not found.");

            return emptyDictionary;
          }

          // Restore privileges saved in file in loadedDictionary

          if (!ProtectedFile.Restore(AuthorizedAccountFile, out emptyDictionary))
          {
            Log.Warn("Error restoring the authorized accounts database file " + AuthorizedAccountFile + ".");

            return emptyDictionary;
          }
        }
        catch (Exception exception) when (exception is IOException || exception is SecurityException || exception is SerializationException)
        {
          Log.Warn(string.Format("Error accessing the authorized accounts database file {0}: {1}", AuthorizedAccountFile, exception));
        }
      }

      return emptyDictionary;
    }

    /// <summary>
    /// Start a process on its own.
    /// </summary>
    /// <param name="processPath">The path to the program</param>
    /// <param name="args">The arguments</param>
    /// <returns>The status code</returns>
    public static int ExecuteProcess(string processPath, string args, ProcessStartType startType = ProcessStartType.Launch)
    {
      string standardOutput;
      string standardError;
      return ExecuteProcess(processPath, args, startType, out standardOutput, false, out standardError);
    }

    /// <summary>
    /// Start a process on its own and wait for its end.
    /// </summary>
    /// <param name="processPath">The path to the program</param>
    /// <param name="args">The arguments</param>
    /// <param name="redirectError">Whether you want the error result of the process to be put in standardError</param>
    /// <param name="standardOutput">value read from the process output stream</param>
    /// <param name="standardError">value read from the process error error stream</param>
    /// <returns>Process exit code</returns>
    public static int ExecuteProcess(string processPath, string args, ProcessStartType startType,
                                     out string standardOutput, bool redirectError, out string standardError)
    {
      int exitCode;
      ExecuteProcess(processPath, args, startType, out standardOutput, redirectError, out standardError, string.Empty, TimeSpan.Zero, out exitCode);
      return exitCode;
    }

    /// <summary>
    /// Start a process on its own and wait for its end.
    /// </summary>
    /// <param name="processPath">The path to the program</param>
    /// <param name="args">The arguments</param>
    /// <param name="redirectError">Whether you want the error result of the process to be put in standardError</param>
    /// <param name="standardOutput">value read from the process output stream</param>
    /// <param name="standardError">value read from the process error error stream</param>
    /// <returns>Process exit code</returns>
    public static int ExecuteProcess(string processPath, string args, ProcessStartType startType,
                                     out string standardOutput, bool redirectError, out string standardError, string standardInput)
    {
      int exitCode;
      ExecuteProcess(processPath, args, startType, out standardOutput, redirectError, out standardError, standardInput, TimeSpan.Zero, out exitCode);
      return exitCode;
    }

    /// <summary>
    /// Start a process on its own and wait for its end.
    /// Give 0 to timeout for manual input (no timeout).
    /// </summary>
    /// <param name="processPath">The path to the program</param>
    /// <param name="args">The arguments</param>
    /// <param name="redirectError">Whether you want the error result of the process to be put in standardError</param>
    /// <param name="standardOutput">value read from the process output stream</param>
    /// <param name="standardError">value read from the process error error stream</param>
    /// <param name="timeout">time out of the process execution</param>
    /// <param name="exitCode">Process exit code</param>
    /// <returns>Whether the process was executed or not (inbstead of timed out)</returns>
    public static bool ExecuteProcess(string processPath, string args, ProcessStartType startType,
                                     out string standardOutput, bool redirectError, out string standardError, TimeSpan timeout, out int exitCode)
    {
      return ExecuteProcess(processPath, args, startType, out standardOutput, redirectError, out standardError, string.Empty, timeout, out exitCode);
    }

    /// <summary>
    /// Start a process on its own and wait for its end.
    /// Give 0 to timeout for manual input (no timeout).
    /// </summary>
    /// <param name="processPath">The path to the program</param>
    /// <param name="args">The arguments</param>
    /// <param name="redirectError">Whether you want the error result of the process to be put in standardError</param>
    /// <param name="standardOutput">value read from the process output stream</param>
    /// <param name="standardError">value read from the process error error stream</param>
    /// <param name="timeout">time out of the process execution</param>
    /// <param name="exitCode">Process exit code</param>
    /// <returns>Whether the process was executed or not (inbstead of timed out)</returns>
    public static bool ExecuteProcess(string processPath, string args, ProcessStartType startType,
                                      out string standardOutput, bool redirectError, out string standardError, string standardInput, TimeSpan timeout, out int exitCode)
    {
      Log.Debug("[DeviceHelper/ExecuteProcess] Executing process \"" + processPath + " " + args + "\" "
                 + string.Format("in mode={0}", startType) + string.Format(", redirect error={0} ", redirectError) +
                 (string.IsNullOrWhiteSpace(standardInput) ? string.Empty : ", standard input provided") +
                 (timeout.TotalMilliseconds <= 0 ? string.Empty : string.Format(", timeout={0}ms", timeout.TotalMilliseconds)));

      exitCode = 1;
      bool executed = true;

      StringBuilder outputBuilder = new StringBuilder();
      StringBuilder errorBuilder = new StringBuilder();
      standardOutput = string.Empty;
      standardError = string.Empty;

      using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
      using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
      using (Process pr = new Process())
      {
        try
        {
          pr.StartInfo.FileName = processPath;
          pr.StartInfo.Arguments = args;
          pr.StartInfo.RedirectStandardOutput = startType == ProcessStartType.Wait;
          pr.StartInfo.RedirectStandardError = redirectError && startType == ProcessStartType.Wait;
          pr.StartInfo.RedirectStandardInput = !string.IsNullOrWhiteSpace(standardInput);
          pr.StartInfo.UseShellExecute = false;

          if (startType == ProcessStartType.Wait)
          {
            pr.OutputDataReceived += ((sender, e) =>
            {
              if (string.IsNullOrEmpty(e.Data))
              {
                try
                {
                  outputWaitHandle.Set();
                }
                catch (ObjectDisposedException ex)
                {
                  Log.Debug("[DeviceHelper/ExecuteProcess] \"outputWaitHandle\" is already disposed.", ex);
                }
              }
              else
              {
                try
                {
                  outputBuilder.AppendLine(e.Data);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                  Log.Debug("[DeviceHelper/ExecuteProcess] \"outputBuilder.AppendLine()\" " +
                  "passed argument is out of range.", ex);
                }
              }
            });

            if (redirectError == true)
            {
              pr.ErrorDataReceived += ((sender, e) =>
              {
                if (string.IsNullOrEmpty(e.Data))
                {
                  try
                  {
                    errorWaitHandle.Set();
                  }
                  catch (ObjectDisposedException ex)
                  {
                    Log.Debug("[DeviceHelper/ExecuteProcess] \"errorWaitHandle\" is already disposed.", ex);
                  }
                }
                else
                {
                  try
                  {
                    errorBuilder.AppendLine(e.Data);
                  }
                  catch (ArgumentOutOfRangeException ex)
                  {
                    Log.Debug("[DeviceHelper/ExecuteProcess] \"errorBuilder.AppendLine()\" " +
                    "passed argument is out of range.", ex);
                  }
                }
              });
            }
            else
            {
              try
              {
                errorWaitHandle.Set();
              }
              catch (ObjectDisposedException ex)
              {
                Log.Debug("[DeviceHelper/ExecuteProcess] \"errorWaitHandle\" is already disposed.", ex);
              }
            }
          }

          Log.Debug("[DeviceHelper/ExecuteProcess] Starting process \"" + processPath + " " + args + "\"");

          pr.Start();

          if (!string.IsNullOrWhiteSpace(standardInput))
          {
            pr.StandardInput.WriteLine(standardInput);
            pr.StandardInput.Close();
          }

          if (startType == ProcessStartType.Wait)
          {
            pr.BeginOutputReadLine();

            if (redirectError)
            {
              pr.BeginErrorReadLine();
            }

            Log.Debug("[DeviceHelper/ExecuteProcess] Awaiting end of process \"" + processPath + " " + args + "\"");

            if (timeout.TotalMilliseconds <= 0)
            {
              pr.WaitForExit();
              exitCode = pr.ExitCode;
              Log.Debug(string.Format("[{0}/{1}] End of process \"{2} {3}\" Result = {4}.",
                                      "DeviceHelper", "ExecuteProcess", processPath, args, exitCode));
            }
            else if (pr.WaitForExit((int)timeout.TotalMilliseconds))
            {
              // The timed wait does not wait for the redirected streams: this one does, so a failed
              // process's error text is read before it is classified.
              pr.WaitForExit();
              exitCode = pr.ExitCode;
              Log.Debug(string.Format("[{0}/{1}] End of process \"{2} {3}\" Result = {4}.",
                                      "DeviceHelper", "ExecuteProcess", processPath, args, exitCode));

            }
            else
            {
              Log.Debug("[DeviceHelper/ExecuteProcess] Process \"" + processPath + " " + args + "\" timed out. Killing process...");

              if (pr.StartInfo.RedirectStandardOutput)
              {
                pr.CancelOutputRead();
              }

              if (pr.StartInfo.RedirectStandardError)
              {
                pr.CancelErrorRead();
              }

              outputWaitHandle.Set();
              errorWaitHandle.Set();

              pr.Kill();

              pr.WaitForExit();

              pr.Dispose();

              executed = false;

              Log.Debug("[DeviceHelper/ExecuteProcess] Process \"" + processPath + " " + args + "\" killed.");
            }
          }
          else
          {
            outputWaitHandle.Set();
            errorWaitHandle.Set();
            exitCode = 0;
          }
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception
          || ex is ObjectDisposedException || ex is FileNotFoundException || ex is InvalidOperationException)
        {
          Log.Error("[DeviceHelper/ExecuteProcess] Process \"" + processPath + " " + args + "\" failed with following exception:", ex);

        }
        finally
        {
          if (exitCode == 0)
          {
            outputWaitHandle.WaitOne();
            errorWaitHandle.WaitOne();
          }
        }
      }

      if ((startType == ProcessStartType.Wait) && executed)
      {
        try
        {
          standardOutput = outputBuilder.ToString();
        }
        catch (ArgumentOutOfRangeException ex)
        {
          Log.Debug("[DeviceHelper/ExecuteProcess] \"outputBuilder.ToString()\" " +
          "passed arguments were out of range.", ex);
        }

        try
        {
          if (redirectError)
          {
            standardError = errorBuilder.ToString();
          }
        }
        catch (ArgumentOutOfRangeException ex)
        {
          Log.Debug("[DeviceHelper/ExecuteProcess] \"errorBuilder.ToString()\" " +
          "passed arguments were out of range.", ex);
        }

        if (!string.IsNullOrWhiteSpace(standardError))
        {
          Log.Debug("[DeviceHelper/ExecuteProcess] Process \"" + processPath + " " + args + "\" Error output = " + Environment.NewLine + standardError);
        }
      }
      else if (!executed)
      {
        Log.Debug("[DeviceHelper/ExecuteProcess] Process \"" + processPath + " " + args + "\" Ended in timeout");
      }

      return executed;
    }

    /// <summary>
    /// Gets the existing apache user name
    /// </summary>
    /// <returns>
    /// UserName for Apache
    /// </returns>
    public static string GetExistingApacheUserName()
    {
      if (File.Exists(ApacheCredentialsFilePath))
      {
        using (StreamReader reader = new StreamReader(ApacheCredentialsFilePath))
        {
          string credentialLine = reader.ReadLine();
          if (credentialLine != null)
          {
            string[] credentials = credentialLine.Split(':');
            if (credentials.Length > 0)
            {
              string currentUserName = credentials[0];
              if (currentUserName != null && currentUserName.Length > 0)
              {
                // Return existing name
                return currentUserName;
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Get the process id from its name
    /// </summary>
    /// <param name="processName">The name of the process</param>
    /// <returns>The ID of the process</returns>
    public static int? GetProcessIdFromName(string processName)
    {
      int? pid = null;

      string line = string.Empty;

      List<string> processList = new List<string>();

      using (Process pr = new Process())
      {
        pr.StartInfo.FileName = ProcessSearcherPath;
        pr.StartInfo.Arguments = ProcessSearcherArguments;
        pr.StartInfo.RedirectStandardOutput = true;
        pr.StartInfo.UseShellExecute = false;

        StreamReader output = null;

        try
        {
          pr.Start();
          output = pr.StandardOutput;
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
          Log.Error("Failed to execute ProcessSearcher script", ex);
          return pid;
        }
        catch (ObjectDisposedException ex)
        {
          Log.Error("Failed to execute ProcessSearcher script", ex);
          return pid;
        }

        while ((line = output.ReadLine()) != null)
        {
          if (line.Contains(processName))
          {
            line = Regex.Replace(line, @"\s+", " ").Trim();
            processList.Add(line);
          }
        }
      }

      if (processList.Count == 1)
      {
        pid = GetPidFromGrepResult(processList[0]);
      }
      else if (processList.Count > 1)
      {
        Log.Debug("[DeviceHelper/GetProcessIdFromName] Found more than one process with the name \""
               + processName + "\". List of process info found :" + Environment.NewLine +
               string.Join(Environment.NewLine, processList.ToArray()));
        Log.Debug("[DeviceHelper/GetProcessIdFromName] Removing child processes...");

        // Try to remove process with parential link
        // We just have to compare the PPIDs and remove the one with the bigger PPID
        List<string> processToRemove = new List<string>();
        var ppidIndex = 0;
        var pidIndex = 1;
        for (var i = 0; i < processList.Count; i++)
        {
          for (var j = 0; j < processList.Count; j++)
          {
            if (i != j)
            {
              var processFields = processList[i].Split(new[] { ' ' }, 3);
              var otherProcessFields = processList[j].Split(new[] { ' ' }, 3);

              if (processList[i] == processList[j])
              {
                if (!processToRemove.Contains(processList[j]))
                {
                  processToRemove.Add(processList[j]);
                }
              }
              else if (processFields.Length == 3 && otherProcessFields.Length == 3)
              {
                if (processFields[ppidIndex] == otherProcessFields[pidIndex])
                {
                  if (!processToRemove.Contains(processList[j]))
                  {
                    processToRemove.Add(processList[j]);
                  }
                }
                else if (processFields[pidIndex] == otherProcessFields[ppidIndex])
                {
                  if (!processToRemove.Contains(processList[i]))
                  {
                    processToRemove.Add(processList[i]);
                  }
                }
              }
            }
          }
        }

        foreach (string processTrimmed in processToRemove)
        {
          processList.Remove(processTrimmed);
        }

        // Try again to find the PID of the process
        if (processList.Count == 1)
        {
          pid = GetPidFromGrepResult(processList[0]);
        }
        else
        {
          Log.Debug("[DeviceHelper/GetProcessIdFromName](FAIL) Still found more than one process with the name \"" + processName + "\". List of process info found :" + Environment.NewLine +
                  string.Join(Environment.NewLine, processList.ToArray()));

          Log.Error("Found more than one process with the name \"" + processName + "\".");
        }
      }

      return pid;
    }

    /// <summary>
    /// Check if the process is running.
    /// </summary>
    /// <param name="processNameToVerify">Process to check</param>
    /// <returns>Boolean of its presence</returns>
    public static bool IsProcessRunning(string processNameToVerify)
    {
      bool isProcessRunning = false;

      Process[] processArray = Process.GetProcesses();

      if (processArray.Length > 0)
      {
        foreach (Process process in processArray)
        {
          try
          {
            if (string.Equals(process.ProcessName, processNameToVerify))
            {
              isProcessRunning = true;
            }
          }
          catch (InvalidOperationException)
          {
            // The process exited...
          }
          finally
          {
            process.Dispose();
          }
        }
      }

      return isProcessRunning;
    }

    /// <summary>
    /// Check if the process is running with a pid.
    /// </summary>
    /// <param name="pid">The pid of the process</param>
    /// <returns>Boolean of its presence</returns>
    public static bool IsProcessRunning(int pid)
    {
      bool isProcessRunning = false;
      try
      {
        Process.GetProcessById(pid).Dispose();
        isProcessRunning = true;
      }
      catch (ArgumentException)
      {
        // Not running
      }
      catch (InvalidOperationException)
      {
        // The process exited...
      }

      return isProcessRunning;
    }

    /// <summary>
    /// Get the process id of a process
    /// </summary>
    /// <param name="processNameToVerify">Name of the process</param>
    /// <returns>Its pid, 0 if not currently running</returns>
    public static int GetProcessId(string processNameToVerify)
    {
      int pid = 0;

      Process[] processArray = Process.GetProcesses();

      if (processArray.Length > 0)
      {
        foreach (Process process in processArray)
        {
          try
          {
            if (string.Equals(process.ProcessName, processNameToVerify))
            {
              pid = process.Id;
            }
          }
          catch (InvalidOperationException)
          {
            // The process exited...
          }
          finally
          {
            process.Dispose();
          }
        }
      }

      return pid;
    }

    /// <summary>
    /// Kill by PID
    /// </summary>
    /// <param name="processId">PID to kill</param>
    public static void KillProcessById(int processId)
    {
      Process[] processArray = Process.GetProcesses();

      if (processArray.Length > 0)
      {
        foreach (Process process in processArray)
        {
          try
          {
            if (process.Id == processId)
            {
              process.Kill();

              process.WaitForExit(2000);
            }
          }
          catch (InvalidOperationException)
          {
            // The process exited...
          }
          finally
          {
            process.Dispose();
          }
        }
      }
    }

    /// <summary>
    /// Kill by name
    /// </summary>
    /// <param name="processName">Name to kill</param>
    public static void KillProcessByName(string processName)
    {
      Process[] processArray = Process.GetProcesses();

      if (processArray.Length > 0)
      {
        foreach (Process process in processArray)
        {
          try
          {
            if (string.Equals(process.ProcessName, processName))
            {
              process.Kill();

              process.WaitForExit(2000);
            }
          }
          catch (InvalidOperationException)
          {
            // The process exited...
          }
          finally
          {
            process.Dispose();
          }
        }
      }
    }

    #endregion
  }

  /// <summary>
  /// Option enumeration for starting a process
  /// </summary>
  public enum ProcessStartType
  {
    /// <summary>
    /// makes sure the process ends before continuing.
    /// </summary>
    Wait,

    /// <summary>
    /// Simply launches the process without waiting nor fetching its results.
    /// </summary>
    Launch,
  }
}

/*
 * Writes timestamped, typed text entries to log files in a Log folder beside the executing
 * assembly, with one subfolder per day. One shared Logger, reached through Instance, holds the
 * open file, its writer and a running size. WriteLog opens a file named by the current time when
 * none is open and appends under a static lock. Once the counted size passes 4 MiB it closes the
 * writer, so the next entry starts a new file. WriteException formats an exception into a
 * multi-line Error entry through WriteLog, and Close releases the writer so that a later write
 * reopens.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace COMM
{
   /// <summary>
   /// Each entry shows the member name through ToString; the numeric values are not used here.
   /// </summary>
   public enum LogType
   {
      All = 0,
      Information = 1,
      Debug = 2,
      Success = 3,
      Failure = 4,
      Warning = 5,
      Error = 6,
   }

   public class Logger
   {
      #region [FIELD]
      /// <summary>
      /// This one lock guards both the lazy creation of the instance and all writer state in
      /// WriteLog.
      /// </summary>
      private static object logLock = new object();
      private static Logger _instance;
      /// <summary>
      /// Holds the name of the file opened most recently.
      /// </summary>
      private static string logFileName;
      #endregion

      #region [CONTRUCTOR]
      /// <summary>
      /// Private, so the only instance comes from Instance.
      /// </summary>
      Logger()
      {
      }
      #endregion

      #region [PROPERTY]
      /// <summary>
      /// Khởi tạo mới 1 đối tượng Logger hoặc trả về instance hiện có.
      /// </summary>
      public static Logger Instance
      {
         get
         {
            lock (logLock)
            {
               if (_instance == null)
               {
                  _instance = new Logger();
               }
            }
            return _instance;
         }
      }
      #endregion

      #region [METHODS]
      private FileInfo logFile = null;
      private StreamWriter logSw = null;
      /// <summary>
      /// Counts the characters written to the current file and drives rollover.
      /// </summary>
      private long logFileSize = 0;

      /// <summary>
      /// Write một log info ra file.
      /// </summary>
      /// <param name="logContent">Nội dung log.</param>
      /// <param name="logType">Loại log.</param>
      /// <param name="fileName">Tên file sẽ ghi log.</param>
      public void WriteLog(string logContent, LogType logType = LogType.Information, string fileName = null)
      {
         // Any failure in creating folders or files, or in writing, is swallowed, so logging never
         // throws to the caller.
         try
         {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!Directory.Exists(path + "\\Log"))
            {
               Directory.CreateDirectory(path + "\\Log");
            }

            //Create new day folder
            string dayName = DateTime.Now.ToString("yyyy-MM-dd");

            if (!Directory.Exists(path + "\\Log\\" + dayName))
            {
               Directory.CreateDirectory(path + "\\Log\\" + dayName);
            }
            if (!String.IsNullOrEmpty(fileName))
            {
               fileName = fileName + "_" + logFileName;
            }
            // For example, "14:05:09: Warning: disk low".
            string return_string = DateTime.Now.ToString("HH:mm:ss") + ": " + logType.ToString() + ": " + logContent;
            lock (logLock)
            {
               if (logFile == null)
               {
                  // The name uses the date and time to the second, with dashes in place of the
                  // colons.
                  fileName = logFileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log";
                  logFile = new FileInfo(path + "\\Log\\" + dayName + "\\" + fileName);
               }

               if (logSw == null)
               {
                  logSw = logFile.CreateText();
                  // AutoFlush sends each line to disk as soon as it is written.
                  logSw.AutoFlush = true;
               }
               if (logSw != null)
               {
                  logSw.WriteLine(return_string);
                  // Only the entry's characters are counted, not the line terminator or the
                  // encoded bytes.
                  logFileSize += return_string.Length;
                  // The limit is 4,194,304; the first entry that pushes the count past it is
                  // written and then the file is closed.
                  if (logFileSize > 1024 * 1024 * 4)
                  {
                     logSw.Close();
                     logSw.Dispose();
                     logSw = null;
                     logFile = null;
                     logFileSize = 0;
                  }
               }
            }
         }
         catch (Exception ex)
         {
         }
      }

      /// <summary>
      /// Ghi log của exception.
      /// </summary>
      /// <param name="exception">Exception xảy ra.</param>
      /// <param name="specialText">Nội dung thêm lấy hoài cần ghi vào log.</param>
      public void WriteException(Exception exception, string specialText = null)
      {
         //if exception not null
         if (exception != null)
         {
            //Get name of exception
            Type type = exception.GetType();

            //Create return string
            string return_string = String.Empty;
            if (!String.IsNullOrEmpty(specialText))
            {
               return_string += specialText + Environment.NewLine;
            }

            return_string += "Exception: " + type.Name + Environment.NewLine;
            return_string += "               Message: " + exception.Message + Environment.NewLine;
            return_string += "               Source: " + exception.Source + Environment.NewLine;
            return_string += "               StackTrace: " + exception.StackTrace + Environment.NewLine;

            // Passes no file name, so the entry goes to the current log file.
            WriteLog(return_string, LogType.Error);
         }
      }

      /// <summary>
      /// Does nothing when no writer is open.
      /// </summary>
      public void Close()
      {
         if (logSw != null)
         {
            logSw.Close();
            // As at rollover, the next entry starts a fresh file.
            logSw = null;
            logFile = null;
            logFileSize = 0;
         }
      }
      #endregion
   }
}

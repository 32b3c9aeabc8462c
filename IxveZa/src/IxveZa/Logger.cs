/*
 * Writes log lines to the Android log at verbose level under one fixed tag. A line is built from
 * an optional UTC time, an optional managed thread id, a head and the message. The head is the
 * caller's file name and line number when file info is on and debug symbols provide it; otherwise
 * it is the upper-cased category. Default turns on time and thread id but not file info.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Android.Util;
using System.Diagnostics;
using System.Threading;

namespace IxveZa
{
    public class Logger
    {
        private bool mShowThreadId;
        private bool mShowTime;
        private bool mShowFileInfo;

        /// <summary>
        /// Captures the last path segment without its extension: "src/App/Bar.cs" gives "Bar".
        /// </summary>
        private readonly Regex sPathRegex = new Regex (@"([^/.]+)(?:\.\w*)?$");
        
        private Logger(bool showThreadId, bool showTime, bool showFileInfo)
        {
            mShowThreadId = showThreadId;
            mShowTime = showTime;
            mShowFileInfo = showFileInfo;
        }

        public static Logger Default = new Logger(true, true, false);
        
        private void WriteLine(string category, string message, params object[] args)  {
            var builder = new StringBuilder();
            
            if (mShowTime) {
                builder.Append(DateTime.UtcNow.ToString("HH':'mm':'ss.fff "));
            }
            
            if (mShowThreadId) {
                builder.AppendFormat("[{0}] ", Thread.CurrentThread.ManagedThreadId.ToString());
            }
            
            string head = null;
            
            if (mShowFileInfo)
            {
                // Frame 0 is WriteLine and frame 1 is Error, so frame 2 is the code that called
                // Error.
                var frame = new StackFrame(2, true);
                var path = frame.GetFileName();
                
                if (path != null) {
                    var match = sPathRegex.Match(path);
                    if (match.Success) {
                        path = match.Groups[1].ToString();
                    }
                
                    head = string.Format("{0}:{1}", path, frame.GetFileLineNumber());
                }
            }
            
            builder.AppendFormat("{0}: ", head ?? category.ToUpper());
            
            // Formatting happens only when arguments are given, so a message containing braces but
            // no arguments is appended as it is.
            if (args != null && args.Length > 0) {
                builder.AppendFormat(message, args);
            }
            else {
                builder.Append(message);
            }
            
            Log.Verbose ("QUAVOTIX", builder.ToString ());
        }
        
        /// <summary>
        /// Calls are removed at compile time unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void Debug(LogCategory category, string message, params object[] args){
        }
        
        public void Error(LogCategory category, string message, params object[] args){
            WriteLine(category.ToString(), message, args);
        }
    }
}

/*
 * A logger that writes to the Unity console, prefixing each message as level|type name|format. A
 * message is written only when its level is at or above the shared logLevel, Error unless changed.
 * It must also pass typeFilter, which is either empty or contained in the logger's full type name.
 * Trace, Debug and Info go to the normal log, Warn to the warning log, and Error and Fatal to the
 * error log. The exception overloads use LogException without the prefix.
 */
using System;
using UnityEngine;
using ILogger = Gravity.ILogger;

namespace Gravity {
	public class UnityLogger : ILogger {
		public enum LogLevel {
			Trace,
			Debug,
			Info,
			Warn,
			Error,
			Fatal
		}

		/// <summary>
		/// Static, so the threshold and filter apply to every UnityLogger at once; at Error, Trace
		/// through Warn calls return early.
		/// </summary>
		private static LogLevel logLevel = LogLevel.Error;
		private static string typeFilter = string.Empty;
		private string typeName;

		public UnityLogger(Type type) {
			typeName = type.FullName;
		}

		private bool CheckFilter() {
			if (string.IsNullOrEmpty(typeFilter)) {
				return true;
			}

			// This is a substring match, so a filter of Gravity passes
			// Gravity.DataBinding.Binding.
			if (typeName.Contains(typeFilter)) {
				return true;
			}

			return false;
		}

		private string UpdateFormatString(LogLevel level, string format) {
			// The caller's format stays in the third slot, so its own placeholders such as {0} are
			// still filled from args when logged.
			return format = string.Format("{0}|{1}|{2}", level, typeName, format);
		}

		#region ILogger implementation

		public void Trace(string format, params object[] args) {
			if (logLevel > LogLevel.Trace) {
				return;
			}

			if (!CheckFilter()) {
				return;
			}

			format = UpdateFormatString(LogLevel.Trace, format);
			UnityEngine.Debug.LogFormat(format, args);
		}

		public void Debug(string format, params object[] args) {
			if (logLevel > LogLevel.Debug) {
				return;
			}

			if (!CheckFilter()) {
				return;
			}

			format = UpdateFormatString(LogLevel.Debug, format);
			UnityEngine.Debug.LogFormat(format, args);
		}

		public void Info(string format, params object[] args) {
			if (logLevel > LogLevel.Info) {
				return;
			}

			if (!CheckFilter()) {
				return;
			}

			format = UpdateFormatString(LogLevel.Info, format);
			UnityEngine.Debug.LogFormat(format, args);
		}

		public void Warn(string format, params object[] args) {
			if (logLevel > LogLevel.Warn) {
				return;
			}

			if (!CheckFilter()) {
				return;
			}

			format = UpdateFormatString(LogLevel.Warn, format);
			UnityEngine.Debug.LogWarningFormat(format, args);
		}

		public void Error(string format, params object[] args) {
			if (logLevel > LogLevel.Error) {
				return;
			}

			if (!CheckFilter()) {
				return;
			}

			format = UpdateFormatString(LogLevel.Error, format);
			UnityEngine.Debug.LogErrorFormat(format, args);
		}

		public void Error(Exception ex) {
			if (logLevel > LogLevel.Error) {
				return;
			}

			if (!CheckFilter()) {
				return;
			}

			UnityEngine.Debug.LogException(ex);
		}

		public void Fatal(string format, params object[] args) {
			// Fatal is the highest level, so this check never returns early.
			if (logLevel > LogLevel.Fatal) {
				return;
			}

			if (!CheckFilter()) {
				return;
			}

			format = UpdateFormatString(LogLevel.Fatal, format);
			UnityEngine.Debug.LogErrorFormat(format, args);
		}

		public void Fatal(Exception ex) {
			if (logLevel > LogLevel.Fatal) {
				return;
			}

			if (!CheckFilter()) {
				return;
			}

			UnityEngine.Debug.LogException(ex);
		}

		#endregion
	}
}

/*
 * Logs info, warning and error records from app code, stamping each with the caller's member, file
 * and line, serializing any attached data to JSON, and queuing the record on an unbounded channel.
 * A background task started in the constructor drains the channel into the log store, so
 * publishing never waits on storage. Exception tracking also records the exception in Crashlytics
 * with an optional custom message key, asks Crashlytics to send unsent reports, and shows the
 * exception's full message as a long toast. Failures in persistence, Crashlytics or toasts are
 * logged or swallowed, not thrown back to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading.Channels;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Firebase.Analytics;
using Firebase.Crashlytics;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Core.Implementations
{
	[SupportedOSPlatform("android28.0")]
	[AutoInjectable<IAnalytics>(Lifetime = ServiceLifetime.Singleton)]
	public class Analytics : IAnalytics
	{
		private readonly Context _context;
		private readonly FirebaseAnalytics _firebaseAnalytics;
		private readonly ILogsStore _logStore;
		/// <summary>
		/// SingleReader matches the one worker loop, and disabling synchronous continuations keeps
		/// a TryWrite caller from running the worker's store write on its own thread.
		/// </summary>
		private readonly Channel<LogEntry> _logChannel = Channel.CreateUnbounded<LogEntry>(
			new UnboundedChannelOptions
			{
				SingleReader = true,
				AllowSynchronousContinuations = false
			});

		public Analytics(Context context, ILogsStore logStore)
		{
			_context = context;
			_firebaseAnalytics = FirebaseAnalytics.GetInstance(_context);
			_logStore = logStore;

			// The shown code never completes the writer, so the worker loop keeps running for the
			// object's whole lifetime, which for this singleton is the app's.
			StartLogWorker();
		}

		private void StartLogWorker()
		{
			_ = Task.Run(async () =>
			{
				await foreach (var entry in _logChannel.Reader.ReadAllAsync())
				{
					try
					{
						await _logStore.AddAsync(entry);
					}
					catch (Exception ex)
					{
						// A failing entry is only logged to logcat and the loop goes on with the
						// next one, so one bad write does not stop persistence.
						Android.Util.Log.Error("Analytics", $"Failed to persist log entry: {ex}");
					}
				}
			});
		}

		public void PublishInfo(string message, object? data = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string filePath = "",
			[CallerLineNumber] int lineNumber = 0)
		{
			CreateLog("INFO", message, data, memberName, filePath, lineNumber);
		}

		public void PublishWarning(string message, object? data = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string filePath = "",
			[CallerLineNumber] int lineNumber = 0)
		{
			CreateLog("WARN", message, data, memberName, filePath, lineNumber);
		}

		public void PublishError(Exception ex = null, string message = null, object data = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string filePath = "",
			[CallerLineNumber] int lineNumber = 0)
		{
			// With all three null there is nothing to record, so no entry is queued.
			if (ex == null && message == null && data == null) return;

			// Passing both ex and data gives {"ExceptionFullMessage": ..., "data": ...}; passing
			// only a message leaves the dictionary empty, which serializes to "{}".
			var logData = new Dictionary<string, object>();
			if (ex != null)
				logData["ExceptionFullMessage"] = ex.GetFullMessage();
			if (data != null)
				logData["data"] = data;

			CreateLog("ERROR", message, logData, memberName, filePath, lineNumber);
		}

		public void TrackException(Exception ex, string message = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string filePath = "",
			[CallerLineNumber] int lineNumber = 0)
		{
			try
			{
				PublishError(ex, message, null, memberName, filePath, lineNumber);

				var crashlytics = FirebaseCrashlytics.Instance;
				if (crashlytics == null || ex == null)
					return;

				var hasCustomData = false;
				var customKeysBuilder = new CustomKeysAndValues.Builder();

				if (!string.IsNullOrEmpty(message))
				{
					hasCustomData = true;
					customKeysBuilder.PutString("customMessage", message);
				}

				if (hasCustomData)
				{
					var keyValues = customKeysBuilder.Build();
					crashlytics.RecordException(Java.Lang.Throwable.FromException(ex), keyValues);
				}
				else
				{
					crashlytics.RecordException(Java.Lang.Throwable.FromException(ex));
				}

				crashlytics.SendUnsentReports();
			}
			catch (Exception firebaseEx)
			{
				// Only PublishError is called here, not TrackException, so a Crashlytics failure
				// cannot loop back into Crashlytics.
				PublishError(firebaseEx, "Firebase track exception failed.");
			}

			// The toast is shown after the Crashlytics step whether or not that step failed.
			var toastMessage = ExceptionExtensions.GetFullMessage(ex);

			if ((int)Build.VERSION.SdkInt >= 28)
			{
				// Posting to the main looper lets the toast be shown from whatever thread called
				// TrackException.
				var handler = new Handler(Looper.MainLooper);

				handler.Post(() =>
				{
					try
					{
						DialogHelper.ShowToastMessage(_context, toastMessage, ToastLength.Long);
					}
					catch { }
				});
			}
			else
			{
				try
				{
					DialogHelper.ShowToastMessage(_context, toastMessage, ToastLength.Long);
				}
				catch { }
			}
		}

		public void TrackEvent(string eventName, string category, string data = null, LogPriority priority = LogPriority.Info)
		{
			// Priority and category are joined with no separator, so Info, "Nav" and "Open" give
			// "Event name: InfoNav.Open".
			PublishInfo($"Event name: {priority}{category}.{eventName}", data);
		}

		public void PublishUnexpectedNull<T>(Expression<Func<T>> expr,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string filePath = "",
			[CallerLineNumber] int lineNumber = 0)
		{
			// For () => user.Name the body is a member expression and yields "Name"; any other
			// expression shape falls back to the placeholder.
			var attributeName = (expr.Body as MemberExpression)?.Member.Name ?? "[unknown attr name]";
			var type = typeof(T).Name;

			PublishError(null, $"Unexpected null detected. Attribute: {attributeName}, Type: {type}", null, memberName, filePath, lineNumber);
		}

		private void CreateLog(string level, string? message, object? data, string memberName, string filePath, int lineNumber)
		{
			string? tempData = null;

			if (data != null)
			{
				try
				{
					tempData = JsonSerializer.Serialize(data);
				}
				catch (Exception ex)
				{
					// If serialization throws, for example on a reference cycle, the entry still
					// carries the serializer's message and the object's ToString text.
					tempData = JsonSerializer.Serialize(new { JsonMessage = ex.Message, ObjectMessage = data.ToString() });
				}
			}

			var logEntry = new LogEntry
			{
				Level = level,
				Message = message,
				Data = tempData,
				Member = memberName,
				File = FileNameHelper.Extract(Path.GetFileName(filePath)),
				Line = lineNumber,
				CreatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss zzz")
			};

			// On an unbounded channel TryWrite fails only once the writer has been completed, in
			// which case the entry is dropped and only logcat records it.
			if (!_logChannel.Writer.TryWrite(logEntry))
			{
				Log.Error("Analytics", "Failed to enqueue log entry.");
			}
		}
	}
}

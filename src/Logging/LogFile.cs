/*
 * Writes text to dated log files in a folder named after a stub, starting a new file when the
 * rotation period changes. Every public member takes one lock and checks for disposal. Before each
 * write, Output_Check compares the stored period stamp with the current one, closing the old file
 * and opening the file for the new period when they differ. Output_Open writes an opening banner
 * and Output_Close writes a closing one. RemoveOldLogFiles reads dates back out of the file names
 * in that folder and deletes files older than a window of periods.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using GalroRo.Interior.Logging.Formater;

namespace GalroRo.Interior.Logging
{
	public class LogFile : IDisposable
	{
		#region Enumerations

		/// <summary>
		/// Picks both the file-name pattern and the stamp granularity; the default branches handle
		/// Year, so any value not listed here behaves as Year.
		/// </summary>
		public enum RotationPeriod
		{
			Hour,
			Day,
			Month,
			Year,
		}

		#endregion
		#region Constructors

		public LogFile(string strDirectory, string strStub)
		{
			_strDirectory = strDirectory;
			_strStub = strStub;
		}

		/// <summary>
		/// Takes the stub from the entry assembly's file name without its extension, so Tool.exe
		/// writes files named Tool-….log.
		/// </summary>
		public LogFile(string strDirectory)
		{
			Assembly asmEntry = Assembly.GetEntryAssembly();

			_strDirectory = strDirectory;
			_strStub = Path.GetFileNameWithoutExtension(asmEntry.Location);
		}
		/// <summary>
		/// Also puts the log folder beside the entry assembly.
		/// </summary>
		public LogFile()
		{
			Assembly asmEntry = Assembly.GetEntryAssembly();

			_strDirectory = Path.GetDirectoryName(asmEntry.Location);
			_strStub = Path.GetFileNameWithoutExtension(asmEntry.Location);
		}
		/// <summary>
		/// On the finalizer path the object is only marked disposed; the stream objects are left
		/// alone because they may already have been finalized.
		/// </summary>
		~LogFile()
		{
			Dispose(false);
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Output_Close runs under the lock so it cannot interleave with a write. Disposing twice
		/// does no harm because Output_Close skips members that are already null.
		/// </summary>
		protected void Dispose(bool bUserCalled)
		{
			if (bUserCalled)
			{
				lock (_objLock)
				{
					Output_Close();
				}
			}
			_bDisposed = true;
		}

		public void Close()
		{
			Dispose();
		}

		#endregion
		#region Public Properties

		/// <summary>
		/// Reading this opens or rotates the file as a side effect, and it returns an empty string
		/// when opening failed.
		/// </summary>
		public string FilePath
		{
			get
			{
				lock (_objLock)
				{
					_DisposedCheck();

					Output_Check();
					if (_fsLog != null)
					{
						return _fsLog.Name;
					}
					else
					{
						return string.Empty;
					}
				}
			}
		}

		#endregion
		#region Public Methods

		/// <summary>
		/// Unlike the other writes this does not flush, so the text may stay buffered until a later
		/// flush or close.
		/// </summary>
		public void Write(string message)
		{
			lock (_objLock)
			{
				_DisposedCheck();

				Output_Check();

				if (_swOutput != null)
				{
					_swOutput.Write(message);
				}
			}
		}

		public void WriteLine(string message)
		{
			lock (_objLock)
			{
				_DisposedCheck();

				Output_Check();

				if (_swOutput != null)
				{
					_swOutput.WriteLine(message);
					_swOutput.Flush();
				}
			}
		}

		/// <summary>
		/// The buffer writes itself into the writer; a line break and a flush then end the entry.
		/// </summary>
		public void Write(IMessageBuffer ofmSource)
		{
			lock (_objLock)
			{
				_DisposedCheck();

				Output_Check();

				if (_swOutput != null)
				{
					ofmSource.OutputBuffer(_swOutput);
					_swOutput.WriteLine();
					_swOutput.Flush();
				}
			}
		}

		/// <summary>
		/// intPeriodCount counts rotation periods, so with Day rotation a count of 7 deletes files
		/// dated more than 7 days before now. Names that do not match or do not parse are kept. A
		/// failed delete is skipped and not counted.
		/// </summary>
		public int RemoveOldLogFiles(int intPeriodCount)
		{
			int intDeletedCount = 0;
			string[] astrFiles = null;
			int intFile = 0;
			string strFile = null;
			TimeSpan tsWindow;
			DateTime dtCurrent;
			DateTime dtFile;

			lock (_objLock)
			{
				astrFiles = null;
				intFile = 0;
				strFile = null;

				tsWindow = Rotation_GetWindow(intPeriodCount);
				dtCurrent = DateTime.Now;
				dtFile = new DateTime();

				// On a first run no log has made the folder yet, so there is nothing to remove.
				if (!Directory.Exists(Output_MakeDirectory())) return 0;
				astrFiles = Directory.GetFiles(Output_MakeDirectory());

				while (intFile < astrFiles.Length)
				{
					strFile = astrFiles[intFile];

					dtFile = Rotation_ParseFileNameDate(Path.GetFileName(strFile));
					// MinValue marks a name that could not be read as a date.
					if (dtFile > DateTime.MinValue)
					{
						if (dtCurrent - dtFile > tsWindow)
						{
							try
							{
								File.Delete(strFile);
								intDeletedCount++;
							}
							catch
							{
							}
						}
					}

					intFile++;
				}
			}

			return intDeletedCount;
		}

		#endregion
		#region Protected Methods

		protected void _DisposedCheck()
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(
					GetType().Name, "The object has been disposed.");
			}
		}

		#endregion
		#region Private Methods

		/// <summary>
		/// Runs before every write. A closed file, or one that failed to open, is retried on each
		/// call.
		/// </summary>
		private void Output_Check()
		{
			if (_fsLog != null)
			{
				if (_lngRotationStamp != Rotation_GetStamp())
				{
					Output_Close();
				}
			}

			Output_Open();
		}

		private bool Output_Open()
		{
			string strFileName;
			string strDirectoryPath;
			string strFilePath;

			if (_fsLog == null)
			{
				strFileName = null;
				strDirectoryPath = null;
				strFilePath = null;

				try
				{
					strFileName = Rotation_MakeFileName();
					strDirectoryPath = Output_MakeDirectory();

					Directory.CreateDirectory(strDirectoryPath);

					strFilePath = Path.Combine(strDirectoryPath, strFileName);

					_lngRotationStamp = Rotation_GetStamp();
					// Append mode keeps earlier entries when a file for the same period is opened
					// again, and FileShare.Read lets others read it while it is being written.
					_fsLog = new FileStream(strFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
					_swOutput = new StreamWriter(_fsLog);

					Output_WriteMessage(bOpening: true);

					return true;
				}
				catch
				{
					// After a failure the writer stays null, so writes are dropped until a later
					// call manages to open the file. The failed writer is dropped first, so no
					// closing banner is tried, and a failing close does not escape either.
					_swOutput = null;
					try { Output_Close(); } catch { }
				}
			}

			return false;
		}

		private void Output_Close()
		{
			// The closing banner is written only while both the writer and the stream are live.
			if (_swOutput != null && _fsLog != null)
			{
				Output_WriteMessage(bOpening: false);
			}

			if (_swOutput != null)
			{
				_swOutput.Dispose();
				_swOutput = null;
			}

			if (_fsLog != null)
			{
				_fsLog.Close();
				_fsLog = null;
			}

			// -1 never equals a stamp, because a stamp is a tick count and is never negative, so
			// the next check always reopens.
			_lngRotationStamp = -1;
		}

		private void Output_WriteMessage(bool bOpening)
		{
			_swOutput.WriteLine(new string('#', 80));
			_swOutput.Write(@"# ");
			_swOutput.Write(DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss"));
			if (bOpening)
			{
				_swOutput.WriteLine(@" - Log file opened.");
			}
			else
			{
				_swOutput.WriteLine(@" - Log file closed.");
			}
			_swOutput.WriteLine(new string('#', 80));
			_swOutput.Flush();
		}

		/// <summary>
		/// A directory "logs" and a stub "Tool" give logs plus the separator plus "Tool.Logs".
		/// </summary>
		private string Output_MakeDirectory()
		{
			return (_strDirectory + Path.DirectorySeparatorChar + _strStub + ".Logs");
		}

		private string Rotation_MakeFileName()
		{
			switch (_rpRotation)
			{
				case RotationPeriod.Hour:
					return string.Format("{0}-{1:yyyy-MM-dd-HH}.log", _strStub, DateTime.Now);
				case RotationPeriod.Day:
					return string.Format("{0}-{1:yyyy-MM-dd}.log", _strStub, DateTime.Now);
				case RotationPeriod.Month:
					return string.Format("{0}-{1:yyyy-MM}.log", _strStub, DateTime.Now);
				default:
					return string.Format("{0}-{1:yyyy}.log", _strStub, DateTime.Now);
			}
		}

		/// <summary>
		/// With Day rotation, a time of 14:35 gives the ticks of midnight that day, so the stamp
		/// changes only when the date changes.
		/// </summary>
		private long Rotation_GetStamp()
		{
			DateTime dtNow = DateTime.Now;
			int intYear = 0;
			int intMonth = 0;
			int intDay = 0;
			int intHour = 0;

			intYear = dtNow.Year;

			switch (_rpRotation)
			{
				case RotationPeriod.Hour:
					intMonth = dtNow.Month;
					intDay = dtNow.Day;
					intHour = dtNow.Hour;
					break;
				case RotationPeriod.Day:
					intMonth = dtNow.Month;
					intDay = dtNow.Day;
					break;
				case RotationPeriod.Month:
					intMonth = dtNow.Month;
					break;
				default:
					break;
			}

			DateTime dtStamp = new DateTime(intYear, intMonth, intDay, intHour, 0, 0);
			return dtStamp.Ticks;
		}

		/// <summary>
		/// Month and Year use average lengths; for example, a count of 3 with Month rotation gives
		/// 91.3125 days.
		/// </summary>
		private TimeSpan Rotation_GetWindow(int intCount)
		{
			TimeSpan tsWindow = new TimeSpan();

			switch (_rpRotation)
			{
				case RotationPeriod.Hour:
					tsWindow = TimeSpan.FromHours(intCount);
					break;
				case RotationPeriod.Day:
					tsWindow = TimeSpan.FromDays(intCount);
					break;
				case RotationPeriod.Month:
					tsWindow = TimeSpan.FromDays(intCount * 30.4375);
					break;
				default:
					tsWindow = TimeSpan.FromDays(intCount * 365.25);
					break;
			}

			return tsWindow;
		}

		/// <summary>
		/// The pattern is rebuilt on each call from the escaped stub and has no anchors. Groups
		/// that are absent parse to 0, and any combination that DateTime rejects is caught and
		/// returned as MinValue.
		/// </summary>
		private DateTime Rotation_ParseFileNameDate(string strFileName)
		{
			Regex rgNamePattern = new Regex(
				Regex.Escape(_strStub) +
					@"-(?<year>\d{2,4})(-(?<month>\d{1,2}))?(-(?<day>\d{1,2}))?(-(?<hour>\d{1,2}))?" +
					Regex.Escape(@".log"),
				RegexOptions.IgnoreCase | RegexOptions.Compiled);
			int intYear = 0;
			int intMonth = 0;
			int intDay = 0;
			int intHour = 0;
			Match mtcName = null;
			DateTime dtFile = DateTime.MinValue;

			mtcName = rgNamePattern.Match(strFileName);
			if (mtcName.Success)
			{
				intYear = GetGroupValue(mtcName, "year");
				intMonth = GetGroupValue(mtcName, "month");
				intDay = GetGroupValue(mtcName, "day");
				intHour = GetGroupValue(mtcName, "hour");

				try
				{
					dtFile = new DateTime(intYear, intMonth, intDay, intHour, 0, 0);
				}
				catch
				{
					dtFile = DateTime.MinValue;
				}
			}

			return dtFile;
		}

		/// <summary>
		/// Returns 0 for a group that took no part in the match or whose digits fail to parse.
		/// </summary>
		private int GetGroupValue(Match mtcName, string strName)
		{
			Group grpValue = mtcName.Groups[strName];

			if (grpValue.Length > 0)
			{
				try
				{
					return int.Parse(grpValue.Value);
				}
				catch {}
			}

			return 0;
		}

		#endregion
		#region Private Data

		private readonly string _strDirectory;
		private readonly string _strStub;

		private bool _bDisposed = false;
		/// <summary>
		/// Guards the stream, the writer and the stamp, which all public members share.
		/// </summary>
		private readonly object _objLock = new object();

		RotationPeriod _rpRotation = RotationPeriod.Day;
		/// <summary>
		/// Ticks of the start of the period that the open file belongs to.
		/// </summary>
		private long _lngRotationStamp = -1;
		private FileStream _fsLog = null;
		private StreamWriter _swOutput = null;

		#endregion
	}
}

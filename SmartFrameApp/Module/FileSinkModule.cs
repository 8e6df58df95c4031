/*
 * Drives recording to a file as a state machine run on a background worker. PreRecord,
 * PreBufferStart, StartRecord and StopRecord only set RecordState, which raises
 * RecordStateChanged, and start the worker through RunBGW. The worker loop reads the state, calls
 * overridable hooks and moves to the next state. The open FileStream is a local of the worker,
 * passed by ref so any hook can open, close or replace it. Continuous recording starts a new file
 * every ContinuousRecordLength minutes, measured on the host clock.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;

namespace SmartFrame.App.Module
{
	public abstract class FileSinkModule : FileSinkModuleBase, IFileSink2, IFileSink
	{
		private string _module;

		/// <summary>
		/// Number of switch times computed since the last restart; it sets the offset of the next
		/// one.
		/// </summary>
		private int continuousRecCount;

		/// <summary>
		/// Host clock timestamp at which continuous timing was last restarted.
		/// </summary>
		private long continuousRecStartTS;

		/// <summary>
		/// Host timestamp of the next file switch; 0 means no switching is scheduled.
		/// </summary>
		private long continuousRecSwitchTS;

		private string module => _module;

		public event RecordStateChangedEventHandler RecordStateChanged;

		public FileSinkModule()
		{
		}

		public override RecordStates RecordState
		{
			get
			{
				return base.RecordState;
			}
			set
			{
				// The event fires only on a real change, so setting the same state twice notifies
				// no one.
				if (base.RecordState != value)
				{
					base.RecordState = value;
					this.RecordStateChanged?.Invoke(this, new RecordStateChangedEventArgs(base.RecordState));
				}
			}
		}

		/// <summary>
		/// Decides whether the current name may be written. With OverwriteExisting the file, and
		/// for ".vid" its ".avi" sibling, is deleted. Otherwise an existing file needs the user's
		/// consent, and a refusal leads to ChooseFileToSave. The result picks PreRecordBegin or
		/// PreRecordFailed, and the worker is started either way.
		/// </summary>
		public bool PreRecord()
		{
			bool result = true;
			try
			{
				if (base.OverwriteExisting)
				{
					FileUtil.SaveDelete(base.FileName);
					if (base.FileName.EndsWith(".vid"))
					{
						FileUtil.SaveDelete(base.FileName.Replace(".vid", ".avi"));
					}
				}
				else if (!Controller.Instance.Settings.OneFileNameForAll && !DirUtil.CheckIfDirectoryExists(base.FileName))
				{
					result = ChooseFileToSave();
				}
				else if (File.Exists(base.FileName))
				{
					if (base.FileName.EndsWith(".vid"))
					{
						string fileName = base.FileName.Replace(".vid", ".avi");
						if (ShowFileAlreadyExistsDialog(base.FileName, fileName))
						{
							// The user accepted overwriting, so the size read from the old file is
							// dropped.
							base.FileSize = 0L;
						}
						else
						{
							result = ChooseFileToSave();
						}
					}
					else if (!ShowFileAlreadyExistsDialog(base.FileName))
					{
						result = ChooseFileToSave();
					}
				}
			}
			catch (Exception exception)
			{
				// Any exception turns into the PreRecordFailed state rather than reaching the
				// caller.
				ErrorManager.Instance.HandleException(exception, SwitchLevel.Warning);
				result = false;
			}
			return HandleRes(result, RecordStates.PreRecordBegin, RecordStates.PreRecordFailed);
		}

		public bool PreBufferStart()
		{
			try
			{
				// Pre-buffering is refused once the worker has finished and left the module
				// Closed.
				if (RecordState != RecordStates.Closed)
				{
					return HandleResOk(RecordStates.PreBufferingBegin);
				}
			}
			catch (Exception exception)
			{
				ErrorManager.Instance.HandleException(exception, SwitchLevel.Warning);
				Thread.Sleep(1000);
			}
			return false;
		}

		public bool StartRecord()
		{
			try
			{
				return HandleResOk(RecordStates.RecordBegin);
			}
			catch (Exception exception)
			{
				ErrorManager.Instance.HandleException(exception, SwitchLevel.Warning);
				Thread.Sleep(1000);
				return false;
			}
		}

		public void StopRecord()
		{
			try
			{
				// A Closed module has no worker running, so there is nothing to stop.
				if (RecordState != RecordStates.Closed)
				{
					HandleResOk(RecordStates.RecordStop);
				}
			}
			catch (Exception exception)
			{
				ErrorManager.Instance.HandleException(exception, SwitchLevel.Warning);
				Thread.Sleep(1000);
			}
		}

		private bool HandleResOk(RecordStates onOk)
		{
			// The state is set before the worker starts, so its first pass already sees the new
			// state.
			RecordState = onOk;
			RunBGW();
			return true;
		}

		private bool HandleRes(bool res, RecordStates onOk, RecordStates onFailure)
		{
			if (res)
			{
				return HandleResOk(onOk);
			}
			RecordState = onFailure;
			RunBGW();
			return res;
		}

		/// <summary>
		/// The loop runs until the worker is cancelled, the recorder is deactivated, or a state
		/// clears running. That happens in Stopped, or in any state without a case while the
		/// controller is not recording. Each pass handles one state, and the finally block always
		/// leaves the module Closed.
		/// </summary>
		protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				FileStream fs = null;
				int errorCount = 0;
				bool running = true;
				while (!IsBGWCancelled && base.FSSettings.RecorderActivated && running)
				{
					try
					{
						// In RecordLoop and PreBuffering a pass waits 5 ms and retries until new
						// data arrives.
						if (WorkerWait4Data())
						{
							Thread.Sleep(5);
							continue;
						}
						RecordStates currentState = RecordState;
						RecordStates nextState = currentState;
						switch (currentState)
						{
						case RecordStates.PreRecordBegin:
						{
							// Because of ||, timetable naming runs only when continuous recording
							// is off. Continuous preparation switches to a fresh continuous file
							// name at once, since the first switch time equals the start time.
							// OnPreRecordBegin then opens the file under the current name.
							bool prepared = PrepareContinuousRecording(ref fs) || PrepareTimetableRecording(ref fs);
							nextState = (OnPreRecordBegin(ref fs) ? RecordStates.PreRecordLoop : RecordStates.PreRecordFailed);
							break;
						}
						case RecordStates.PreRecordLoop:
							if (OnPreRecordLoop(ref fs))
							{
								nextState = RecordStates.PreRecordDone;
							}
							break;
						case RecordStates.PreRecordDone:
							if (!OnPreRecordDone())
							{
								nextState = RecordStates.PreRecordFailed;
							}
							// PreRecordDone stays put, polling every 10 ms, until another caller
							// such as StartRecord changes the state.
							Thread.Sleep(10);
							break;
						case RecordStates.PreBufferingBegin:
							InitializePreBuffer();
							nextState = RecordStates.PreBuffering;
							break;
						case RecordStates.PreBuffering:
							if (!HandlePrebuffer())
							{
								Thread.Sleep(10);
							}
							break;
						case RecordStates.RecordBegin:
							// This restarts the switch schedule at now. The first
							// HandleContinuousRecord call in RecordLoop therefore finds the switch
							// time reached and moves to a new continuous file.
							UpdateContinuousRecordingStart();
							LogFileManager.Instance.WriteToLogFile(base.FSSettings.Name + ": Start saving data to " + base.FileName, SwitchLevel.Warning);
							if (!OnRecordBegin(ref fs))
							{
								nextState = RecordStates.RecordFailed;
							}
							else
							{
								nextState = RecordStates.RecordLoop;
							}
							break;
						case RecordStates.RecordLoop:
							if (!OnRecordLoop(ref fs))
							{
								nextState = RecordStates.RecordFailed;
							}
							else
							{
								HandleContinuousRecord(ref fs);
							}
							break;
						case RecordStates.RecordStop:
							// StoppedCustom gets the stream while it is still open; CloseFile
							// comes after it.
							StoppedCustom(fs);
							CloseFile(ref fs);
							LogFileManager.Instance.WriteToLogFile(base.FSSettings.Name + ": Saving data to " + base.FileName + " stopped.", SwitchLevel.Warning);
							fileCreate = false;
							nextState = RecordStates.Stopped;
							break;
						case RecordStates.Stopped:
							ResetPrebuffer();
							running = false;
							break;
						case RecordStates.MonitoringBegin:
							nextState = RecordStates.Monitoring;
							break;
						case RecordStates.Monitoring:
							Thread.Sleep(100);
							if (!Controller.Instance.Monitoring || !Controller.Instance.Recording)
							{
								nextState = RecordStates.Closed;
							}
							break;
						default:
							if (!Controller.Instance.Recording)
							{
								running = false;
							}
							break;
						}
						// The planned state is applied only if no other thread changed RecordState
						// during this pass. A StopRecord arriving mid-pass is therefore kept.
						if (RecordState == currentState && nextState != currentState)
						{
							RecordState = nextState;
						}
					}
					catch (Exception exception)
					{
						// Errors are counted across the whole run, not just in a row. The 11th one
						// reports an error, resets the count and forces Stopped, which ends the
						// loop on the next pass.
						ErrorManager.Instance.HandleException(exception, SwitchLevel.Warning, true);
						Thread.Sleep(1000);
						errorCount++;
						if (errorCount > 10)
						{
							ErrorManager.Instance.HandleError(string.Format(global::SmartFrame.App.Properties.Resources.error_ErrorCounterToHigh, base.FSSettings.Name), SwitchLevel.Warning);
							errorCount = 0;
							RecordState = RecordStates.Stopped;
						}
					}
				}
				// Closes any stream still open when the loop ends through cancellation or
				// deactivation.
				CloseFile(ref fs);
			}
			finally
			{
				RecordState = RecordStates.Closed;
			}
		}

		/// <summary>
		/// True means wait because there is no new data. States other than RecordLoop and
		/// PreBuffering never wait.
		/// </summary>
		private bool WorkerWait4Data()
		{
			if (RecordState != RecordStates.RecordLoop && RecordState != RecordStates.PreBuffering)
			{
				return false;
			}
			return !GetNewData();
		}

		private bool PrepareContinuousRecording(ref FileStream fs)
		{
			// Does nothing when continuous recording is off, which lets the caller fall through to
			// timetable preparation.
			if (!UpdateContinuousRecordingStart())
			{
				return false;
			}
			HandleContinuousRecord(ref fs);
			return true;
		}

		private bool UpdateContinuousRecordingStart()
		{
			if (!base.FSSettings.ContinuousRecordEnabled)
			{
				return false;
			}
			continuousRecCount = 0;
			timingHelper.GetCurrentHostTimeStamp(ref continuousRecStartTS);
			continuousRecSwitchTS = NextContinuousRecSwitchTS();
			return true;
		}

		private void HandleContinuousRecord(ref FileStream fs)
		{
			// Also skipped when no switch time is scheduled.
			if (!base.FSSettings.ContinuousRecordEnabled || continuousRecSwitchTS == 0L)
			{
				return;
			}
			long timeStamp = 0L;
			timingHelper.GetCurrentHostTimeStamp(ref timeStamp);
			if (timeStamp >= continuousRecSwitchTS)
			{
				// The controller's recording start moves to wall-clock now for each new file.
				ControllerCore.Instance.RecordingStartAt = DateTime.Now;
				continuousRecSwitchTS = NextContinuousRecSwitchTS();
				OnContinuousRecordNextFile(ref fs);
			}
		}

		private long NextContinuousRecSwitchTS()
		{
			if (!base.FSSettings.ContinuousRecordEnabled)
			{
				return 0L;
			}
			// Offset in seconds is count times minutes times 60. Example with
			// ContinuousRecordLength 10: the calls give start, start + 600·f and start + 1200·f,
			// where f is the host clock frequency in ticks per second.
			long timeStampOffset = (long)continuousRecCount * base.FSSettings.ContinuousRecordLength * 60L;
			continuousRecCount++;
			return continuousRecStartTS + timeStampOffset * timingHelper.HostTiming.ClockFrequency;
		}

		private bool PrepareTimetableRecording(ref FileStream fs)
		{
			// Only the Timetable trigger takes a generated file name before opening.
			if (base.FSSettings.RecordingTrigger != FileSinkSettings.StartRecordTrigger.Timetable)
			{
				return false;
			}
			base.FileName = CreateContinuousFileName();
			return true;
		}

		/// <summary>
		/// The default hooks do nothing and return false. A false HandlePrebuffer makes
		/// PreBuffering sleep 10 ms per pass.
		/// </summary>
		protected virtual bool InitializePreBuffer()
		{
			return false;
		}

		protected virtual bool ResetPrebuffer()
		{
			return false;
		}

		protected virtual bool HandlePrebuffer()
		{
			return false;
		}

		/// <summary>
		/// A failed open sends the state to PreRecordFailed.
		/// </summary>
		protected virtual bool OnPreRecordBegin(ref FileStream fs)
		{
			return OpenFile(ref fs, base.FileName);
		}

		protected virtual bool OnPreRecordLoop(ref FileStream fs)
		{
			return true;
		}

		protected virtual bool OnPreRecordDone()
		{
			return true;
		}

		protected virtual bool OnRecordBegin(ref FileStream fs)
		{
			return OpenFile(ref fs, base.FileName);
		}

		/// <summary>
		/// Called once per pass that has new data. False ends in RecordFailed, and true is followed
		/// by a check for a due file switch.
		/// </summary>
		protected abstract bool OnRecordLoop(ref FileStream fs);

		protected virtual bool OnRecordDone()
		{
			return true;
		}

		protected virtual bool OnContinuousRecordNextFile(ref FileStream fs)
		{
			// With no file open only the name changes, and the next OnPreRecordBegin or
			// OnRecordBegin opens it. An open file is closed and the new name is opened in its
			// place.
			bool wasOpen = fs != null;
			if (wasOpen)
			{
				CloseFile(ref fs);
			}
			base.FileName = CreateContinuousFileName();
			if (!wasOpen)
			{
				return true;
			}
			return OpenFile(ref fs, base.FileName);
		}
	}
}

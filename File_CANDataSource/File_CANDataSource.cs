/*
 * Replays recorded CAN traffic from DR2 or DRX files into the data pipeline. GetFileInfo parses
 * the header to set the timestamp frequency and start stamp and measures the recording length. The
 * base file-source module then drives the replay hooks (init, forward, backward, paused, jump,
 * reset), and each hook reads messages through ReadMessage. DR2 files hold a 16-byte header
 * followed by fixed-size frames; DRX files hold a file descriptor followed by variable-size chunks
 * dispatched by chunk type. Each item is remapped to a destination bus, inserted or published on
 * the CAN output, and paired with a play-to-timestamp command. Routing state is shared between
 * settings.RouteDefinitions and RouteDestinations.
 */
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IO = SmartFrame.App.Module.IO;
using SFFile_CANDataSourceSettings = SmartFrame.App.Settings.Module.File.CANDataSourceSettings;

namespace SmartFrame.Modules.File.CANDataSource
{
  /// <summary>
  /// Implements RoutingTbl and AutoRouting for channel routing, ReceiveCommand for file batches,
  /// and GetParam/SetParam for parameter queries, on top of the replay hooks of the file-source
  /// base.
  /// </summary>
  public class File_CANDataSource : FileSourceModule, ICANChannelRouting, IReceiveCommand, IGetSetParam
  {
    /// <summary>
    /// Set after a step-mode step and read by both replay directions. PlayBackwardCustom needs it,
    /// together with stepsBackwardsCount, to trigger the bookmark replay. PausedCustom only loops
    /// while it is false and clears it afterwards.
    /// </summary>
    private bool stepped = false;
    private SFFile_CANDataSourceSettings settings;

    // Arguments for reading the chunk descriptor for DRX files
    private ChunkDescriptor chunkDescriptor = new ChunkDescriptor();
    /// <summary>
    /// Staging bytes and unmanaged memory reused for every chunk-descriptor read. Both are
    /// allocated once in the constructor and freed in the finalizer, so reads never allocate.
    /// </summary>
    private byte[] chunkDescriptorBuffer;
    private IntPtr chunkDescriptorPtr;
    // Aruments for reading messages from DR2 file
    private IO.CDRNGMessageFrame messageFrame = new IO.CDRNGMessageFrame();
    /// <summary>
    /// Length equals the marshalled CDRNGMessageFrame size. It is therefore also the DR2 record
    /// stride used by backward stepping.
    /// </summary>
    private byte[] Buffer;
    private IntPtr PtrBuffer;
    private FileDescriptor fileDescriptor = new FileDescriptor();
    /// <summary>
    /// Chosen in GetFileInfo from the file name. It selects the read path, the first-message
    /// offset, the seek method, the message count and the last-message lookup.
    /// </summary>
    private bool extendedFileFormat = false;
    /// <summary>
    /// Rebuilt only when null or not holding exactly two parameters. Otherwise PlayForwardCustom
    /// just overwrites the timestamp at index 1, so the same event args can be raised again.
    /// </summary>
    private SFCommand playToSFCommand; // object is allocated once after file has been selected
    /// <summary>
    /// Counts backward steps that completed a frame while stepped is true. At 2, the next backward
    /// call replays forward to the bookmark and resets it to 0.
    /// </summary>
    private int stepsBackwardsCount;
    /// <summary>
    /// Keys are destination CAN bus numbers reported by the device request; true means a route
    /// already targets that bus. It stays null until FirstTimeValidateRouteDestination creates it.
    /// </summary>
    private Dictionary<int, bool> RouteDestinations;
    /// <summary>
    /// Placeholders are the chunk type name, the version found and the highest supported version.
    /// </summary>
    private const string WrongChunkVersion = "Skip {0} message in a newer version {1}. Supported versions up to {2}";

    public override object Settings
    {
      get { return settings; }
      set
      {
        // Detaches the handler from the previous settings object so a replaced object no longer
        // changes buffer size or routing here.
        if (settings != null)
          settings.PropertyChanged -= settings_PropertyChanged;
        settings = (SFFile_CANDataSourceSettings)value;
        base.Settings = settings; // to fill file type properties by FileTypes settings property of SourceModuleSettings
        settings.PropertyChanged += settings_PropertyChanged;
        // In re-record mode InsertData buffers up to 10000 items and its return value marks frame
        // completion. With size 0, forward replay publishes each item as an event instead.
        canDataOutput.MaxBufferSize = settings.ForReRecord ? 10000 : 0;
      }
    }

    private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Reacts to only three properties. ForReRecord resizes the buffer. Switching AutoRouter to
      // On drops learned routes. Changing RouteDefinitions in Manual mode recomputes which
      // destinations are taken.
      if (e.PropertyName == "ForReRecord")
        canDataOutput.MaxBufferSize = settings.ForReRecord ? 10000 : 0;
      else if (e.PropertyName == "AutoRouter" && settings.AutoRouter == AutoRouteMode.On)
        ResetAutoRouting();
      else if (e.PropertyName == "RouteDefinitions" && settings.AutoRouter == AutoRouteMode.Manual)
        ResyncRouteDestinations();
    }

    private TDataSource<SFDataItem> canDataOutput = new TDataSource<SFDataItem>();
    private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();
    /// <summary>
    /// Shared by the reset, end-of-file and error hooks; its parameters are cleared before each use
    /// so earlier values never leak into the next send.
    /// </summary>
    private SFCommand command = new SFCommand(SFCommandSwitch.SendDAQData);
    /// <summary>
    /// Reused for every forward data item. Its SyncAwnser is read back after raising, so receivers
    /// answer through this same object.
    /// </summary>
    private DataEventArgs dataEventArgsData = new DataEventArgs(null, SyncType.NewData);
    /// <summary>
    /// Reused to publish fileCurrentTime multiplied by 1000 after each forward message.
    /// </summary>
    private DataEventArgs dataEventArgsFileTime = new DataEventArgs(null, SyncType.Data);
    /// <summary>
    /// Carries playToSFCommand once it has been built.
    /// </summary>
    private DataEventArgs dataEventArgsPlayToSFCommand = new DataEventArgs(null, SyncType.NewData);

    public override string[] FileExtensions { get; } = new[] { SMSFiles.ENDING_DRX, SMSFiles.ENDING_DR2 };

    /// <summary>
    /// Sizes the DRX buffer from ChunkDescriptor.SizeOf and the DR2 buffer from the marshalled
    /// frame size. Each read then only copies bytes in and marshals a structure out.
    /// </summary>
    public File_CANDataSource()
    {
      // Allocate memory for the chunk descriptor and convert it to an IntPtr
      chunkDescriptor = new ChunkDescriptor();
      chunkDescriptorBuffer = new byte[ChunkDescriptor.SizeOf];
      chunkDescriptorPtr = Marshal.AllocHGlobal(chunkDescriptorBuffer.Length);

      messageFrame = new IO.CDRNGMessageFrame();
      Buffer = new Byte[Marshal.SizeOf(messageFrame)];
      PtrBuffer = Marshal.AllocHGlobal(Buffer.Length);

      // Marks this file source as the timing source that other real-time IO synchronizes against.
      timingHelper.IsSynchronizer = SmartFrame.App.IO.RealTimeIO.IsSynchronizerState.Source;
    }

    /// <summary>
    /// before the instance is removed from memory, the resources are released
    /// </summary>
    ~File_CANDataSource()
    {
      // Releases the two blocks from the constructor; each is freed once, here only.
      Marshal.FreeHGlobal(chunkDescriptorPtr);
      Marshal.FreeHGlobal(PtrBuffer);
    }

    public override void CreateDataInterfaces()
    {
      dataInterfaces.Add(canDataOutput);
      dataInterfaces.Add(commandOutput);
    }

    /// <summary>
    /// create ToolStripMenu-Items for File_CANDataSource
    /// </summary>
    protected override void CreateMenuItemList()
    {
      // Recent-file entries come from the DRX history list and reopen through OnOpenRecentFile.
      base.FileHistoryMenu = new RecentFilesContextMenu(ModuleManager.Instance.FileHistory.RecentDRXFiles, OnOpenRecentFile, ".DR2/.DRX", null);

      if (FileHistoryMenu?.HistoryManager != null)
      {
        FileHistoryMenu.HistoryManager.ClearListMenuItemText = SmartFrame.App.Properties.Resources.str_ClearFileList;
      }

      // Technician level is excluded. The same attribute's Browsable value later decides whether
      // the history submenu is visible.
      var sfPropertyAccessControlAttribute = new SFPropertyAccessControlAttribute { NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.SFUserLevelTechnician } };
      tsmiList = new List<ToolStripMenuItem>
      {
        new ToolStripMenuItem { Name = "CANSep", Text = "-", Tag = new MenuItemHandling(MenuSwitch.Unused, MenuSwitch.NoSubMenu, 0, sfPropertyAccessControlAttribute) }
      };
      if (FileHistoryMenu?.MenuItem != null)
      {
        FileHistoryMenu.MenuItem.Visible = sfPropertyAccessControlAttribute.Browsable;
        tsmiList.Add(FileHistoryMenu.MenuItem);
      }

      var tsmiOpenFile = new ToolStripMenuItem
      {
        Name = "OpenFile",
        Text = Properties.Resources.OpenFile,
        Tag = new MenuItemHandling(MenuSwitch.Unused, MenuSwitch.NoSubMenu, 0, sfPropertyAccessControlAttribute),
      };
      tsmiOpenFile.Click += tsmiOpenFile_Click;
      tsmiList.Add(tsmiOpenFile);

      // A disabled "DRX" label is appended last, after the open-file item.
      var tsmiDRX = new ToolStripMenuItem
      {
        Text = "DRX",
        Size = new System.Drawing.Size(40, 25),
        Tag = new MenuItemHandling(MenuSwitch.Disabled, MenuSwitch.Unused, 0),
      };
      tsmiList.Add(tsmiDRX);
    }

    /// <summary>
    /// releases all resources used by this component.
    /// </summary>
    public override void Dispose()
    {
      // Runs over every item in the list. Removing a handler that was never attached has no effect
      // in .NET, so this is harmless for items without it.
      foreach (var tsmi in tsmiList)
        tsmi.Click -= tsmiOpenFile_Click;
      base.Dispose();
    }

    #region IGetSetParam Members
    /// <summary>
    /// No key is accepted, so every set request reports false.
    /// </summary>
    public bool SetParam(string key, object value) => false;

    /// <summary>
    /// Only one key returns the current file name. Any other key leaves value untouched and returns
    /// false.
    /// </summary>
    public bool GetParam(string key, ref object value)
    {
      if (key == "FileCANDataSouece.Filename")
      {
        value = FileName;
        return true;
      }

      return false;
    }
    #endregion

    /// <summary>
    /// Eventhandler: tsmiOpenFile is clicked
    /// selection of a message filename for postprocessing
    /// </summary>
    public void tsmiOpenFile_Click(object sender, EventArgs e)
    {
      ChooseFileToReplay();
    }

    public void ReadFile()
    {
    }

    /// <summary>
    /// Allows multi-selection unless one file name is used for all. Learned auto routes are cleared
    /// before the dialog so a new file starts routing fresh. On success the header is parsed and
    /// the host start time is reset to now.
    /// </summary>
    public override bool ChooseFileToReplay()
    {
      bool multiSelect = true;
      if (oneFileNameForAll)
        multiSelect = false;
      ResetAutoRouting();
      bool result = base.ChooseFileToReplay(SMSFiles.FILTER_DR2_DRX, multiSelect);
      if (result)
      {
        GetFileInfo(fileName);
        timingHelper.SetHostStartToNow();
      }
      return result;
    }

    /// <summary>
    /// Positions the stream at the first message and seeds NextStepEndTimeStamp with the begin
    /// stamp. It then announces the file and sends the DR2 file-name command, and refreshes route
    /// destinations. Returns the message count, which is 0 for DRX.
    /// </summary>
    protected override int InitReplayCustom(FileStream fs)
    {
      fs.Position = GetFirstMessagePosition();

      int msgCount = GetMessageCount(fs);

      timingHelper.NextStepEndTimeStamp = sourceTimingBeginStampValue;

      commandOutput.RaiseNewDataEvent(new DataEventArgs(fileName, SyncType.NewFile));
      var dr2FileName = new SFCommand(SFCommandSwitch.SetDR2FileName);
      dr2FileName.Parameters.Add(fileName);
      commandOutput.RaiseNewDataEvent(new DataEventArgs(dr2FileName));

      UpdateRouteDestinations();

      return msgCount;
    }

    /// <summary>
    /// Reads one message and returns false when none can be read, which covers end of file and
    /// skipped chunks. The item is then routed and published, step-end bookkeeping is updated, the
    /// file time is sent, and a play-to-timestamp command follows.
    /// </summary>
    protected override bool PlayForwardCustom(FileStream fs)
    {
      SFDataItem dataItem = null;
      if (!ReadMessage(fs, ref dataItem))
        return false;

      long beginHostTimeStamp = dataItem.HostTime;

      // synchronize to timestamp
      if (tempRealTimeReplay && !stepMode)
        timingHelper.SyncHostWithSource(beginHostTimeStamp, Controller.Instance.ReplaySpeedRate);
      if (timingHelper == null)
        return false;

      // Converts the source stamp to milliseconds since the begin stamp. For example, at frequency
      // 1,000,000 with begin 5,000,000 and stamp 7,500,000, this gives 2,500,000 * 1000 /
      // 1,000,000 = 2500 ms.
      fileCurrentTime = Convert.ToInt32((beginHostTimeStamp - sourceTimingBeginStampValue) * 1000 / timingHelper.SourceTimingClockFrequency);
      timingHelper.LastTimeStamp = beginHostTimeStamp;

      // auto router
      SetCANDataRouting(ref dataItem);

      // send command to TraceViewer
      dataEventArgsData.NewData = dataItem;
      // In re-record mode, completion means InsertData returned 1. Otherwise the item is raised as
      // an event, and a receiver answering NewFrame marks completion.
      bool syncCompleted = settings.ForReRecord && 1 == canDataOutput.InsertData(dataItem);
      if (!settings.ForReRecord)
      {
        canDataOutput.RaiseNewDataEvent(dataEventArgsData);
        syncCompleted = dataEventArgsData.SyncAwnser == SyncAwnserType.NewFrame;
      }

      // Steps form a two-stage pipeline: the pending next end becomes the current step end, and
      // this message becomes the pending next end.
      if (syncCompleted)
      {
        stepComplete = true;
        timingHelper.StepEndTimeStamp = timingHelper.NextStepEndTimeStamp;
        timingHelper.StepEndTime = timingHelper.NextStepEndTime;
        timingHelper.NextStepEndTimeStamp = beginHostTimeStamp;
        timingHelper.NextStepEndTime = fileCurrentTime;
        // The event args object is reused, so the answer has to be reset or the next message would
        // read a stale NewFrame.
        dataEventArgsData.SyncAwnser = SyncAwnserType.NoAwnser;
      }

      // Sent for every message, whether or not a frame completed.
      dataEventArgsFileTime.NewData = fileCurrentTime * 1000;
      canDataOutput.RaiseNewDataEvent(dataEventArgsFileTime);

      // play the message to the current time stamp
      if (playToSFCommand == null || playToSFCommand.Parameters.Count != 2)
      {
        // Capacity 2 matches the mode and timestamp parameters. Later calls only replace index 1.
        playToSFCommand = new SFCommand(SFCommandSwitch.SendDAQData, 2);
        playToSFCommand.Parameters.Add(SyncCommand.PlayMessageToTimeStamp);
        playToSFCommand.Parameters.Add(beginHostTimeStamp);

        dataEventArgsPlayToSFCommand.NewData = playToSFCommand;
      }
      else
      {
        playToSFCommand.Parameters[1] = beginHostTimeStamp;
      }

      commandOutput.RaiseNewDataEvent(dataEventArgsPlayToSFCommand);

      // Records this message as the step end regardless of completion, overriding the shift done
      // above.
      timingHelper.StepEndTimeStamp = beginHostTimeStamp;
      timingHelper.StepEndTime = fileCurrentTime;

      // to support F4 jump
      if (stepMode && firstTime)
      {
        // Only on the first step-mode call is the jump target taken from SyncAfterStep. stepped
        // becomes true unless a jump is running, and forJump ends once a frame completes.
        jumpToTimeStamp = timingHelper.SyncAfterStep();
        jumpToTime = timingHelper.StepEndTime;
        stepped = !forJump;

        if (stepComplete)
          forJump = false;
      }

      return true;
    }

    protected override bool PlayBackwardCustom(FileStream fs)
    {
      // After two completed backward steps, reads forward from the current position until
      // InsertData completes a frame. Each item is published along with its play command, which
      // returns the replay to the bookmark.
      if (stepsBackwardsCount == 2 && stepped)
      {
        // Output data between the last and the current position (Bookmark behaviour)
        stepComplete = false;
        while (!stepComplete)
        {
          SFDataItem dataItem = null;
          if (!ReadMessage(fs, ref dataItem))
            break;

          long beginHostTimeStamp = dataItem.HostTime;

          // Auto router
          SetCANDataRouting(ref dataItem);

          if (1 == canDataOutput.InsertData(dataItem))
          {
            stepComplete = true;
            timingHelper.StepEndTimeStamp = timingHelper.NextStepEndTimeStamp;
            timingHelper.StepEndTime = timingHelper.NextStepEndTime;
            timingHelper.NextStepEndTimeStamp = beginHostTimeStamp;
            timingHelper.NextStepEndTime = fileCurrentTime;
          }

          canDataOutput.RaiseNewDataEvent(new DataEventArgs(fileCurrentTime * 1000, SyncType.Data));

          var playCommand = new SFCommand(SFCommandSwitch.SendDAQData);
          playCommand.Parameters.Clear();
          playCommand.Parameters.Add(SyncCommand.PlayMessageToTimeStamp);
          playCommand.Parameters.Add(beginHostTimeStamp);

          commandOutput.RaiseNewDataEvent(new DataEventArgs(playCommand));
        }
        stepsBackwardsCount = 0;
        return true;
      }
      else
      {
        // Moves back two records: one to undo the read just made and one to reach the previous
        // message. For DR2 with 20-byte frames at position 56, 56 - 40 = 16, which is at the
        // 16-byte header boundary, so replay stops.
        bool endReached = extendedFileFormat ? !StrideMessageBackwardDRX(fs, 2) : fs.Position - 2 * Buffer.Length <= 16;
        if (endReached)
        {
          replayState = ReplayStates.Stopped;
          return false;
        }
        else if (!extendedFileFormat)
        {
          fs.Position -= 2 * Buffer.Length;
        }
      }

      // From here the previous message is read and published much like a forward step, but using
      // InsertData only.
      SFDataItem backwardDataItem = null;
      if (!ReadMessage(fs, ref backwardDataItem))
        return false;

      long hostTimeStamp = backwardDataItem.HostTime;

      // synchronize to timestamp
      if (tempRealTimeReplay && !stepMode)
        timingHelper.SyncHostWithSource(hostTimeStamp, Controller.Instance.ReplaySpeedRate);

      // Same millisecond conversion as forward replay, using the stamp of the message read
      // backwards.
      fileCurrentTime = Convert.ToInt32((hostTimeStamp - sourceTimingBeginStampValue) * 1000 / timingHelper.SourceTimingClockFrequency);
      timingHelper.LastTimeStamp = hostTimeStamp;

      // auto router 
      SetCANDataRouting(ref backwardDataItem);

      int inserted = canDataOutput.InsertData(backwardDataItem);
      // While stepped, a completed frame does not finish the step. It only records the pending
      // next end and counts toward the bookmark replay.
      if (1 == inserted && stepped)
      {
        stepComplete = false;
        timingHelper.NextStepEndTimeStamp = hostTimeStamp;
        timingHelper.NextStepEndTime = fileCurrentTime;
        stepsBackwardsCount++;
      }
      else if (1 == inserted)
      {
        stepComplete = true;
        timingHelper.StepEndTimeStamp = timingHelper.NextStepEndTimeStamp;
        timingHelper.NextStepEndTimeStamp = hostTimeStamp;
      }

      canDataOutput.RaiseNewDataEvent(new DataEventArgs(fileCurrentTime * 1000, SyncType.Data));

      // play the message to the current time stamp
      var playToMessage = new SFCommand(SFCommandSwitch.SendDAQData);
      playToMessage.Parameters.Clear();
      playToMessage.Parameters.Add(SyncCommand.PlayMessageToTimeStamp);
      playToMessage.Parameters.Add(hostTimeStamp);

      commandOutput.RaiseNewDataEvent(new DataEventArgs(playToMessage));

      timingHelper.StepEndTimeStamp = hostTimeStamp;
      timingHelper.StepEndTime = fileCurrentTime;

      //to support F4 jump
      if (stepMode && firstTime)
      {
        // firstTime is cleared once a frame completes, and stepped is set so later backward calls
        // take the bookmark path.
        jumpToTimeStamp = timingHelper.SyncAfterStep();
        jumpToTime = timingHelper.StepEndTime;

        if (stepComplete)
          firstTime = false;

        stepped = true;
      }

      return true;
    }

    /// <summary>
    /// Re-emits data from the current position until a frame completes. If more than 2% of the DR2
    /// messages pass without completion, it rewinds and re-sends only the message at the starting
    /// position. At end of file it does the same.
    /// </summary>
    protected override bool PausedCustom(FileStream fs)
    {
      long filePos = fs.Position;
      stepComplete = false;
      int stepCount = 0;

      bool jumpFirstMesg = false;
      // DRX returns 0, which disables the 2% limit so only completion or end of file stops the
      // loop.
      int totalMsg = GetMessageCount(fs);

      while (!stepComplete && !stepped)
      {
        SFDataItem dataItem = null;
        if (ReadMessage(fs, ref dataItem) && !jumpFirstMesg)
        {
          long beginHostTimeStamp = dataItem.HostTime;

          // Auto router 
          SetCANDataRouting(ref dataItem);

          if (1 == canDataOutput.InsertData(dataItem))
          {
            stepComplete = true;
            timingHelper.StepEndTimeStamp = timingHelper.NextStepEndTimeStamp;
            timingHelper.StepEndTime = timingHelper.NextStepEndTime;
            timingHelper.NextStepEndTimeStamp = beginHostTimeStamp;
            timingHelper.NextStepEndTime = fileCurrentTime;
            timingHelper.JumpEnd = false;
          }

          canDataOutput.RaiseNewDataEvent(new DataEventArgs(fileCurrentTime * 1000, SyncType.Data));

          // play the message to the current time stamp
          var playToMessage = new SFCommand(SFCommandSwitch.SendDAQData);
          playToMessage.Parameters.Clear();
          playToMessage.Parameters.Add(SyncCommand.PlayMessageToTimeStamp);
          playToMessage.Parameters.Add(beginHostTimeStamp);

          commandOutput.RaiseNewDataEvent(new DataEventArgs(playToMessage));

          // Runs for every message, so the pending step end always follows the last message read,
          // even after the completion shift above.
          timingHelper.StepEndTimeStamp = timingHelper.NextStepEndTimeStamp;
          timingHelper.StepEndTime = timingHelper.NextStepEndTime;
          timingHelper.NextStepEndTimeStamp = beginHostTimeStamp;
          timingHelper.NextStepEndTime = fileCurrentTime;

          stepCount++;
          // For 10,000 DR2 messages the limit is 200. After the 201st message without completion,
          // the next pass takes the rewind branch.
          if (totalMsg > 0 && stepCount > totalMsg / 50) // only 2% step back
          {
            jumpFirstMesg = true;
            stepCount = 0;
            fs.Position = filePos;
          }
        }
        else //end reached
        {
          // Rewinds to where pausing began so only that message is re-sent. With synchronization
          // on, JumpEnd is set.
          fs.Position = filePos;
          if (ReadMessage(fs, ref dataItem))
          {
            long hostTimeStamp = dataItem.HostTime;
            canDataOutput.RaiseNewDataEvent(new DataEventArgs(fileCurrentTime * 1000, SyncType.Data));

            var playCommand = new SFCommand(SFCommandSwitch.SendDAQData);
            playCommand.Parameters.Clear();
            playCommand.Parameters.Add(SyncCommand.PlayMessageToTimeStamp);
            playCommand.Parameters.Add(hostTimeStamp);

            commandOutput.RaiseNewDataEvent(new DataEventArgs(playCommand));

            timingHelper.StepEndTimeStamp = hostTimeStamp;
            timingHelper.StepEndTime = fileCurrentTime;

            if (timingHelper.Syncronize)
              timingHelper.JumpEnd = true;
          }

          stepComplete = true;
          break;
        }
      } // while step

      // to support F4 jump step back
      if (stepped)
        stepped = false;

      // Raised after every pause pass, whether the loop ended by completion, rewind or end of
      // file.
      canDataOutput.RaiseNewDataEvent(new DataEventArgs(null, SyncType.PlayBackTo));

      return true;
    }

    public AutoRouteMode AutoRouting
    {
      get => settings.AutoRouter;
      set => settings.AutoRouter = value;
    }

    /// <summary>
    /// Getter lists each route definition as (from, to), then adds (-1, bus) for each free
    /// destination. For example, definitions {1→2} with destinations {2:true, 3:false} give [(1,2),
    /// (-1,3)].
    /// </summary>
    public List<Tuple<int, int>> RoutingTbl
    {
      get
      {
        FirstTimeValidateRouteDestination();

        var tbl = new List<Tuple<int, int>>();
        foreach (var s in settings.RouteDefinitions)
        {
          tbl.Add(new Tuple<int, int>(s.RouteFromCANNr, s.RouteToCANNr));
        }
        foreach (var r in RouteDestinations.Keys)
        {
          if (!RouteDestinations[r])
            tbl.Add(new Tuple<int, int>(-1, r));
        }
        return tbl;
      }
      // Rebuilds destinations as all free and skips entries with a negative first item. Each first
      // item must be a known destination key used only once, otherwise an exception is thrown.
      // Afterwards routing switches to Manual and the source list is refreshed.
      set
      {
        var defs = new System.Collections.ObjectModel.ObservableCollection<CANRouteDefinition>();
        var reds = new Dictionary<int, bool>();
        foreach (var r in RouteDestinations.Keys)
        {
          reds.Add(r, false);
        }
        foreach (var c in value)
        {
          if (0 > c.Item1) continue;
          if (!reds.ContainsKey(c.Item1) || reds[c.Item1])
            throw new Exception($"Unexpected CAN routing entry({c.Item1} => {c.Item2})!");

          var r = new CANRouteDefinition(c.Item1, c.Item2);
          reds[c.Item1] = true;
          defs.Add(r);
        }
        RouteDestinations = reds;
        settings.RouteDefinitions = defs;
        settings.AutoRouter = AutoRouteMode.Manual;
        UpdateRouteFromCANConverter();
      }
    }

    /// <summary>
    /// The list starts with -1 and adds each distinct source once, then sorts. For example, sources
    /// 3, 1, 3 give [-1, 1, 3].
    /// </summary>
    private void UpdateRouteFromCANConverter()
    {
      RouteFromCANConverter.Channels.Clear();
      RouteFromCANConverter.Channels.Add(-1);
      foreach (var r in settings.RouteDefinitions)
      {
        if (-1 == RouteFromCANConverter.Channels.IndexOf(r.RouteFromCANNr))
          RouteFromCANConverter.Channels.Add(r.RouteFromCANNr);
      }
      RouteFromCANConverter.Channels.Sort();
    }

    /// <summary>
    /// Same shape as the source list, built from destination keys.
    /// </summary>
    private void UpdateRouteToCANConverter()
    {
      RouteToCANConverter.Channels.Clear();
      RouteToCANConverter.Channels.Add(-1);
      foreach (var r in RouteDestinations.Keys)
      {
        if (-1 == RouteToCANConverter.Channels.IndexOf(r))
          RouteToCANConverter.Channels.Add(r);
      }
      RouteToCANConverter.Channels.Sort();
    }

    /// <summary>
    /// Creates the dictionary before calling UpdateRouteDestinations. The nested ResetAutoRouting
    /// call then sees it as non-null, so the recursion stops after one level.
    /// </summary>
    private void FirstTimeValidateRouteDestination()
    {
      if (RouteDestinations == null)
      {
        RouteDestinations = new Dictionary<int, bool>();
        UpdateRouteDestinations();
      }
    }

    /// <summary>
    /// Off mode leaves destinations untouched. Otherwise routing is reset and a CAN device request
    /// is raised with results preset to false and empty. The results are read right after the
    /// raise, so a handler must fill them during it. Each reported bus is added as free, skipping
    /// duplicates.
    /// </summary>
    private void UpdateRouteDestinations()
    {
      if (settings.AutoRouter == AutoRouteMode.Off) return;

      ResetAutoRouting();

      var cmd = new SFCommand(SFCommandSwitch.RequestDevices);
      cmd.Parameters = new List<object> { RequestDevicesParameter.DeviceType, RequestDevicesParameter.CAN };
      cmd.Results = new List<object> { false, string.Empty };
      commandOutput.RaiseNewDataEvent(new DataEventArgs(cmd));

      if (cmd.Results.Count > 0 && cmd.Results[0] is bool && (bool)cmd.Results[0]
        && cmd.Results[1] is IList<IDevice> devices)
      {
        foreach (var d in devices)
        {
          if (!RouteDestinations.ContainsKey(((IBusDevice)d).BusNr))
            RouteDestinations.Add(((IBusDevice)d).BusNr, false);
        }
      }

      // when custom mode was set, now try to reparse it for all possible routes
      if (settings.AutoRouter == AutoRouteMode.Manual)
        ResyncRouteDestinations();

      // update the remaining possible routes
      UpdateRouteToCANConverter();
    }

    /// <summary>
    /// Marks every known destination free, then marks each destination named by a route definition
    /// as taken. Destinations not in the dictionary are ignored.
    /// </summary>
    private void ResyncRouteDestinations()
    {
      var newRouteDestinations = new Dictionary<int, bool>(RouteDestinations.Keys.Count);
      foreach (var rd in RouteDestinations.Keys)
        newRouteDestinations.Add(rd, false);
      foreach (var d in settings.RouteDefinitions)
      {
        if (newRouteDestinations.ContainsKey(d.RouteToCANNr))
          newRouteDestinations[d.RouteToCANNr] = true;
      }
      RouteDestinations = newRouteDestinations;
    }

    /// <summary>
    /// Off mode leaves the item as read. A known source is rewritten to its destination unless the
    /// definition reports Is1by1. An unknown source gets a new route, and the recursive call then
    /// finds it. For example, CAN 4 with destinations {1:false, 4:true} gets route 4→1.
    /// </summary>
    private void SetCANDataRouting(ref SFDataItem newData)
    {
      if (settings.AutoRouter == AutoRouteMode.Off)
        return;

      var rd = GetRouteDefinition(newData.CAN);
      if (rd != null)
      {
        if (!rd.Is1by1)
          newData.CAN = rd.RouteToCANNr;
        return;
      }

      rd = PrepareRouteDestination(newData.CAN);
      settings.RouteDefinitions.Add(rd);
      SetCANDataRouting(ref newData);
      UpdateRouteFromCANConverter();
    }

    /// <summary>
    /// Linear search that returns the first definition with a matching source, or null.
    /// </summary>
    private CANRouteDefinition GetRouteDefinition(int fromCAN)
    {
      foreach (var rd in settings.RouteDefinitions)
      {
        if (rd.RouteFromCANNr == fromCAN)
          return rd;
      }
      return null;
    }

    /// <summary>
    /// Prefers the same bus number if it is a free destination. Otherwise it takes the first free
    /// key in dictionary order. If none is free, it returns a self-mapping without marking
    /// anything.
    /// </summary>
    private CANRouteDefinition PrepareRouteDestination(int prefered)
    {
      var rd = new CANRouteDefinition(prefered, prefered);
      if (RouteDestinations.ContainsKey(prefered) && !RouteDestinations[prefered])
      {
        RouteDestinations[prefered] = true;
        return rd;
      }

      foreach (var k in RouteDestinations.Keys)
      {
        if (!RouteDestinations[k])
        {
          RouteDestinations[k] = true;
          rd.RouteToCANNr = k;
          return rd;
        }
      }

      return rd;
    }

    /// <summary>
    /// Always empties destinations. Only in On mode are the learned definitions and both channel
    /// lists cleared; in Manual mode the definitions remain.
    /// </summary>
    private void ResetAutoRouting()
    {
      FirstTimeValidateRouteDestination();
      RouteDestinations.Clear();
      if (settings.AutoRouter == AutoRouteMode.On)
      {
        settings.RouteDefinitions.Clear();
        RouteFromCANConverter.Channels.Clear();
        RouteToCANConverter.Channels.Clear();
      }
    }

    /// <summary>
    /// 0 rewinds to the first message. Values above 0 and up to 100 seek proportionally, while
    /// anything else, including negatives, returns false. The message found is read to set
    /// fileCurrentTime, which leaves the stream after that message.
    /// </summary>
    protected override bool JumpToTimeSyncronCustom(FileStream fs, float percentage, bool boStep) // Synchronized
    {
      if (percentage == 0)
      {
        fs.Position = GetFirstMessagePosition();
        return true;
      }

      if (percentage > 0 && percentage <= 100)
      {
        if (extendedFileFormat)
        {
          // Seeks proportionally within the data after the descriptor, clamped to the file. At 50%
          // the target is descriptor size + (length − descriptor size) / 2, and the scan then
          // backs up to a message start.
          long seekPosition = Math.Min(fs.Length, Math.Max(FileDescriptor.SizeOf, FileDescriptor.SizeOf + (long)((fs.Length - FileDescriptor.SizeOf) * percentage / 100f)));
          long position = ScanMessagePositionBackwardDRX(fs, seekPosition);
          if (position == -1)
          {
            ErrorManager.Warning("No message found starting from position " + seekPosition);
            return false;
          }
          fs.Position = position;
        }
        else
        {
          // Seeks to a whole frame. For 100 frames at 25%, frame 25 is chosen, so the position
          // becomes 16 + 25 * frame size.
          long length = (fs.Length - 16) / Marshal.SizeOf(typeof(IO.CDRNGMessageFrame));

          length = (long)(length * percentage / 100f);
          length = length * Marshal.SizeOf(typeof(IO.CDRNGMessageFrame));
          length += 16;

          fs.Position = length;
        }
        SFDataItem dataItem = null;
        if (ReadMessage(fs, ref dataItem))
        {
          long beginHostTimeStamp = dataItem.HostTime;

          fileCurrentTime = Convert.ToInt32(
              (beginHostTimeStamp - sourceTimingBeginStampValue) * 1000 / timingHelper.SourceTimingClockFrequency);

          // Time-cursor jumps only store the step end and jump target, and skip SyncAfterStep.
          if (!boStep && timingHelper.Syncronize) //for Time Cursor
          {
            timingHelper.StepEndTime = fileCurrentTime;
            timingHelper.StepEndTimeStamp = beginHostTimeStamp;
            jumpToTimeStamp = beginHostTimeStamp;
            return true;
          }

          jumpToTimeStamp = timingHelper.SyncAfterStep();
          timingHelper.LastTimeStamp = beginHostTimeStamp;
          fileCurrentTime = Convert.ToInt32(
              (beginHostTimeStamp - sourceTimingBeginStampValue) * 1000 / timingHelper.SourceTimingClockFrequency);
        }
        return true;
      }
      else
      {
        // no valid percentage
        return false;
      }
    }

    /// <summary>
    /// Clears the display, sends the sync file-reset command and rewinds. Returns the message
    /// count, which is 0 for DRX.
    /// </summary>
    protected override int ResetFileCustom(FileStream fs)
    {
      // reset current time
      fileCurrentTime = 0;

      canDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.Cleandisplay));

      command.Parameters.Clear();
      command.Parameters.Add(SyncCommand.DAQPlaySyncFileReset);
      commandOutput.RaiseNewDataEvent(new DataEventArgs(command));

      fs.Position = GetFirstMessagePosition();

      return GetMessageCount(fs);
    }

    /// <summary>
    /// Same reset as ResetFileCustom but without recounting messages.
    /// </summary>
    protected override bool PlayedToFileEndCustom(FileStream fs)
    {
      // reset current time
      canDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.Cleandisplay));
      command.Parameters.Clear();
      command.Parameters.Add(SyncCommand.DAQPlaySyncFileReset);
      commandOutput.RaiseNewDataEvent(new DataEventArgs(command));

      fs.Position = GetFirstMessagePosition();
      return true;
    }

    /// <summary>
    /// Sends the same reset signals, but leaves the stream position where the error occurred.
    /// </summary>
    protected override bool StoppedByErrorCustom(FileStream fs)
    {
      // reset current time
      canDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.Cleandisplay));

      command.Parameters.Clear();
      command.Parameters.Add(SyncCommand.DAQPlaySyncFileReset);
      commandOutput.RaiseNewDataEvent(new DataEventArgs(command));

      return true;
    }

    /// <summary>
    /// The base opens the stream. Each format's header sets the frequency and begin stamp, and a
    /// zero frequency is rejected. The begin stamp is then aligned to the first message, the file
    /// is announced, and the length is measured from the last message. Routes are refreshed only on
    /// success.
    /// </summary>
    public override bool GetFileInfo(string newFileName)
    {
      if (!base.GetFileInfo(newFileName, out FileStream fs))
        return false;

      // detect file format (drx vs dr2)
      extendedFileFormat = DriveRecFiles.IsFileDRX(newFileName);

      try
      {
        // reset current time
        fileCurrentTime = 0;

        fs.Position = 0;
        if (extendedFileFormat)
        {
          if (fileSize < FileDescriptor.SizeOf)
            throw new Exception("Invalid DRX-File descriptor");

          // The descriptor goes through a temporary unmanaged block that is freed right after
          // marshalling.
          byte[] descriptorBuffer = new byte[FileDescriptor.SizeOf];
          if(fs.Read(descriptorBuffer, 0, descriptorBuffer.Length) != descriptorBuffer.Length)
            throw new Exception("Failed to read DRX-File descriptor");
          IntPtr descriptorPtr = Marshal.AllocHGlobal(descriptorBuffer.Length);
          Marshal.Copy(descriptorBuffer, 0, descriptorPtr, descriptorBuffer.Length);
          fileDescriptor = (FileDescriptor)Marshal.PtrToStructure(descriptorPtr, typeof(FileDescriptor));
          Marshal.FreeHGlobal(descriptorPtr);

          if (fileDescriptor.FileType != 0x20585244u) // "DRX "
            throw new Exception("Not a DRX-File");

          // Accepts versions up to 1.0. For example, 0.9 and 1.0 pass, while 1.1 and 2.0 throw.
          if (fileDescriptor.MajorVersion > 1 || (fileDescriptor.MajorVersion  == 1 && fileDescriptor.MinorVersion  > 0))
            throw new Exception("Cannot read DRX-File in a newer version " + fileDescriptor.MajorVersion + "." + fileDescriptor.MinorVersion + ", as only versions up to 1.0 supported");

          timingHelper.SourceTimingClockFrequency = fileDescriptor.TimeStampFrequency;
          sourceTimingBeginStampValue = fileDescriptor.TimeStamp;
        }
        else
        {
          if (fileSize < Marshal.SizeOf(typeof(IO.CDRNGMessageFrame)) + 16)
          {
            throw new Exception("No data in DR2-File!");
          }

          long dataFromFile = 0;
          long tmpValue = 0;
          // read timing description and calibration records from file
          for (int i = 0; i < 8; i++)
          {
            // Assembles a little-endian 64-bit value. For example, bytes 40 42 0F 00 00 00 00 00
            // give 0x0F4240 = 1,000,000.
            dataFromFile = fs.ReadByte();
            tmpValue += (dataFromFile << (i * 8));
          }

          timingHelper.SourceTimingClockFrequency = tmpValue; // unsigned long in c = Int64 in C#

          tmpValue = 0;
          for (int i = 0; i < 8; i++)
          {
            dataFromFile = fs.ReadByte();
            tmpValue += (dataFromFile << (i * 8));
          }

          sourceTimingBeginStampValue = tmpValue;
        }

        // Every time conversion divides by this frequency, so zero must be rejected here.
        if (timingHelper.SourceTimingClockFrequency == 0)
        {
          throw new Exception("Invalid DR2/X-File format: Time stamp frequency should not be zero");
        }

        timingHelper.SourceTimingBeginStampValue = sourceTimingBeginStampValue;
        timingHelper.CalcFrequencyRelation();

        fs.Position = GetFirstMessagePosition();
        SFDataItem dataItem = null;
        if (ReadMessage(fs, ref dataItem))
        {
          // Raises the begin stamp to the first message's time when the header is earlier, so file
          // time 0 lines up with the first message. The stamp is never lowered.
          if (sourceTimingBeginStampValue < dataItem.HostTime)
          {
            sourceTimingBeginStampValue = dataItem.HostTime;
            timingHelper.SourceTimingBeginStampValue = sourceTimingBeginStampValue;
          }
        }
        else
        {
          ErrorManager.Error(Properties.Resources.error_FirstMessage, SwitchLevel.Error);
        }

        /* for compatibility */
        canDataOutput.RaiseNewDataEvent(new DataEventArgs(fileName, SyncType.NewFile));  
        canDataOutput.RaiseNewDataEvent(new DataEventArgs(timingHelper.SourceTimingBeginStampValue, SyncType.FileStartTimeStamp));

        var sfCommand = new SFCommand(SFCommandSwitch.SendDAQData);
        sfCommand.Parameters.Add(SyncCommand.FileInfos);
        sfCommand.Parameters.Add(fileName);
        sfCommand.Parameters.Add(timingHelper.SourceTimingClockFrequency);
        sfCommand.Parameters.Add(timingHelper.SourceTimingBeginStampValue);
        commandOutput.RaiseNewDataEvent(new DataEventArgs(sfCommand));

        // calculate length of the file
        fs.Position = GetLastMessagePosition(fs);
        // For example, a difference of 90,000,000 stamps at 1,000,000 per second gives 90,000 ms.
        if (ReadMessage(fs, ref dataItem))
        {
          long length = dataItem.HostTime - timingHelper.SourceTimingBeginStampValue;
          fileLengthTime = (int)(length * 1000 / timingHelper.SourceTimingClockFrequency);
          timingHelper.FileLengthTime = fileLengthTime;
        }
        else
        {
          ErrorManager.Error(Properties.Resources.error_LastMessage, SwitchLevel.Error);
        }

        fs.Close();
      }
      catch (Exception error)
      {
        // Any failure is logged and returns false before routes are refreshed.
        ErrorManager.Exception(error, SwitchLevel.Error);
        LogFileManager.Instance.WriteToLogFile(settings.Name + ": " +
          string.Format(Properties.Resources.error_CouldNotLoad, newFileName), SwitchLevel.Info);
        return false;
      }

      UpdateRouteDestinations();

      return true;
    }

    private bool ReadMessage(FileStream fs, ref SFDataItem dataItem)
    {
      if (!extendedFileFormat)
        return ReadMessageDR2(fs, ref dataItem);
      else
        return ReadMessageDRX(fs, ref dataItem);
    }

    /// <summary>
    /// Returns false at end of file. Otherwise it marshals the descriptor, moves forward by
    /// PayloadOffset to the payload, and dispatches by chunk type; unknown types warn and return
    /// false.
    /// </summary>
    private bool ReadMessageDRX(FileStream fs, ref SFDataItem dataItem)
    {
      if (fs.Position == fs.Length)
        return false;

      // Read the ChunkDescriptor structure from the file
      if (fs.Read(chunkDescriptorBuffer, 0, chunkDescriptorBuffer.Length) != chunkDescriptorBuffer.Length)
      {
        ErrorManager.Warning("Failed to read chunk descriptor");
        return false;
      }
      Marshal.Copy(chunkDescriptorBuffer, 0, chunkDescriptorPtr, chunkDescriptorBuffer.Length);
      chunkDescriptor = (ChunkDescriptor)Marshal.PtrToStructure(chunkDescriptorPtr, typeof(ChunkDescriptor));
      fs.Position += chunkDescriptor.PayloadOffset;

      // Take action depending on the chunk type
      switch (chunkDescriptor.ChunkType)
      {
        case 1:
          return ReadCANMessageDRX(fs, ref dataItem);
        case 2:
          return ReadCANFDMessageDRX(fs, ref dataItem);
        case 3:
          return ReadPortData(fs, ref dataItem);
        default:
          ErrorManager.Warning("Unknown message type " + chunkDescriptor.ChunkType);
          return false;
      }
    }

    /// <summary>
    /// Any positive byte count is treated as a frame. The frame is converted using the current
    /// frequency and file time.
    /// </summary>
    private bool ReadMessageDR2(FileStream fs, ref SFDataItem dataItem)
    {
      if (fs.Read(Buffer, 0, Buffer.Length) > 0)
      {
        Marshal.Copy(Buffer, 0, PtrBuffer, Buffer.Length);
        messageFrame = (IO.CDRNGMessageFrame)Marshal.PtrToStructure(PtrBuffer, typeof(IO.CDRNGMessageFrame));
        dataItem = new IO.CANData(messageFrame, timingHelper.SourceTimingClockFrequency, fileCurrentTime);
        return true;
      }
      return false;
    }

    private bool ReadCANMessageDRX(FileStream fs, ref SFDataItem dataItem)
    {
      // Newer chunk versions are skipped by payload size. The false result then makes forward
      // replay return false too.
      if (chunkDescriptor.Version > 1)
      {
        ErrorManager.Warning(string.Format(WrongChunkVersion, /*Type=*/"CAN", chunkDescriptor.Version, /*MaxVersion=*/1));
        SkipMessageDRX(fs);
        return false;
      }

      dataItem = new IO.CANData(0);
      BinaryReader br = new BinaryReader(fs);
      // The item reads its own payload from the stream, and the frequency and file time are
      // applied afterwards.
      dataItem.ReadArchive(br);
      dataItem.HostTimeFreq = timingHelper.SourceTimingClockFrequency;
      dataItem.FileTime = fileCurrentTime;

      return true;
    }

    private bool ReadCANFDMessageDRX(FileStream fs, ref SFDataItem dataItem)
    {
      // Same version rule as plain CAN chunks.
      if (chunkDescriptor.Version > 1)
      {
        ErrorManager.Warning(string.Format(WrongChunkVersion, /*Type="CAN FD"*/"CAN FD", chunkDescriptor.Version, /*MaxVersion=*/1));
        SkipMessageDRX(fs);
        return false;
      }

      dataItem = new IO.CANFDData(0);
      BinaryReader br = new BinaryReader(fs);
      dataItem.ReadArchive(br);
      dataItem.HostTimeFreq = timingHelper.SourceTimingClockFrequency;
      dataItem.FileTime = fileCurrentTime;

      return true;
    }

    private bool ReadPortData(FileStream fs, ref SFDataItem dataItem)
    {
      // Same version rule, applied to port-data chunks.
      if (chunkDescriptor.Version > 1)
      {
        ErrorManager.Warning(string.Format(WrongChunkVersion, /*Type=*/"PortData", chunkDescriptor.Version, /*MaxVersion=*/1));
        SkipMessageDRX(fs);
        return false;
      }

      dataItem = new PortDataItem();
      BinaryReader br = new BinaryReader(fs);
      dataItem.ReadArchive(br);
      dataItem.HostTimeFreq = timingHelper.SourceTimingClockFrequency;
      dataItem.FileTime = fileCurrentTime;

      return true;
    }

    private void SkipMessageDRX(FileStream fs)
    {
      // Counts from the payload start, because PayloadOffset was already applied.
      fs.Position += chunkDescriptor.PayloadSize;
    }

    /// <summary>
    /// Walks back byte by byte looking for value 126. Each hit is confirmed by a little-endian size
    /// in the four bytes before it that points back to another byte 126. The candidate start is
    /// four bytes before the hit. Returns -1 if nothing is confirmed, and always restores the
    /// original position.
    /// </summary>
    private long ScanMessagePositionBackwardDRX(FileStream fs, long startPosition)
    {
      long filePos = fs.Position;
      fs.Position = startPosition;
      long messagePosition = -1;

      while (fs.Position - 5 >= FileDescriptor.SizeOf)
      {
        fs.Position -= 1;
        bool bFound = fs.ReadByte() == 126;
        fs.Position -= 1;
        if (bFound)
        {
          long prevPos = fs.Position;
          fs.Position -= 4;
          // A hit right after the descriptor is accepted without the size check.
          if (fs.Position == FileDescriptor.SizeOf)
          {
            // First message reached
            messagePosition = fs.Position;
            break;
          }
          int sz = fs.ReadByte() + (fs.ReadByte() << 8) + (fs.ReadByte() << 16) + (fs.ReadByte() << 24);
          if (sz > 0 && (fs.Position - 4 - sz) >= FileDescriptor.SizeOf)
          {
            // We are possibly in the middle of a message, so check the message size to be sure
            fs.Position -= sz;
            if (fs.ReadByte() == 126)
            {
              // The confirmed message starts four bytes before the byte 126 found first.
              messagePosition = fs.Position - 5 + sz;
              break;
            }
          }
          fs.Position = prevPos;
        }
      }
      fs.Position = filePos;

      return messagePosition;
    }

    private long ScanLastMessagePositionDRX(FileStream fs)
    {
      // Scans from the end of the file, warning when no message start is confirmed.
      long position = ScanMessagePositionBackwardDRX(fs, fs.Length);
      if (position == -1)
      {
        ErrorManager.Warning("Last message not found");
      }
      return position;
    }

    /// <summary>
    /// Treats the four bytes at the current position as the length of the previous chunk and jumps
    /// back by it, once per step. A zero size or reaching the descriptor restores the position and
    /// returns false.
    /// </summary>
    private bool StrideMessageBackwardDRX(FileStream fs, int steps)
    {
      long currentPosition = fs.Position;
      for (int i = 0; i < steps; i++)
      {
        int size = fs.ReadByte() + (fs.ReadByte() << 8) + (fs.ReadByte() << 16) + (fs.ReadByte() << 24);
        fs.Position -= 4;
        if (size == 0 || fs.Position <= FileDescriptor.SizeOf)
        {
          fs.Position = currentPosition;
          return false;
        }

        fs.Position -= size;
      }
      return true;
    }

    private long GetFirstMessagePosition()
    {
      // DR2 messages start after the 16 header bytes holding frequency and begin stamp.
      return extendedFileFormat ? FileDescriptor.SizeOf : 16;
    }

    private long GetLastMessagePosition(FileStream fs)
    {
      // For DRX, uses the descriptor's stored last-chunk position when nonzero, otherwise a
      // backward scan, otherwise the current position. For DR2, the last whole frame.
      return extendedFileFormat 
        ?
          (fileDescriptor.FilePositionOfLastChunk == 0 
            ? (ScanLastMessagePositionDRX(fs) is long position && position != -1 
              ? position : fs.Position) 
            : fileDescriptor.FilePositionOfLastChunk)
        : fs.Length - Marshal.SizeOf(typeof(IO.CDRNGMessageFrame));
    }

    private int GetMessageCount(FileStream fs)
    {
      // For example, 16 + 1000 frames plus a few extra bytes gives 1000, because integer division
      // drops the partial tail.
      return extendedFileFormat ? 0 : (int)(fs.Length - 16) / Marshal.SizeOf(typeof(IO.CDRNGMessageFrame));
    }

    #region IReceiveCommand Members
    public bool ReceiveCommand(object command)
    {
      // Only PlayFilesCommand is handled; anything else returns false so other receivers can take
      // it.
      if (!(command is PlayFilesCommand playFilesCommand)) return false;

      fileNamesPlayBatch = playFilesCommand.Filenames;
      if (fileNamesPlayBatch != null && fileNamesPlayBatch.Length > 0 && !string.IsNullOrWhiteSpace(fileNamesPlayBatch[0]))
      {
        // Records only the first file of the batch in the recent-file history.
        FileHistoryMenu?.HistoryManager?.AddRecentFile(fileNamesPlayBatch[0]);
      }

      if (playFilesCommand.StartReplay) //after selecting from database
        StartReplay();

      return true;
    }
    #endregion

    public override string FileExtension => SMSFiles.ENDING_DRX;

    protected override bool ExitCustom() => true;

    protected override bool SendNewFileEventCustom(FileStream fs)
    {
      // Repeats the announcement from GetFileInfo so receivers get the file name and begin stamp
      // again.
      canDataOutput.RaiseNewDataEvent(new DataEventArgs(fileName, SyncType.NewFile));
      canDataOutput.RaiseNewDataEvent(new DataEventArgs(timingHelper.SourceTimingBeginStampValue, SyncType.FileStartTimeStamp));

      return true;
    }
  }
}

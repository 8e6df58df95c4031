/*
 * Copies part of an AVI file's video stream into a new AVI file by building a DirectShow graph
 * that links a source filter, an AVI mux and a file writer. createNewFile drives the whole run: it
 * builds the graph, reads the frame count and duration through the graph's IMediaSeeking, turns
 * the requested frame numbers into start and stop media times, runs the graph and polls its events
 * until the copy completes or aborts. The graph builder, the seeking interface, Duration and
 * NrFramesInAVI are static, so each call overwrites the values from the previous one. Errors are
 * logged and handed to ErrorManager rather than thrown to the caller.
 */
using System;
using DirectShowLib;
using SmartFrame.App.Manager;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.File.Video
{
  public class AviSplitter
  {
    /// <summary>
    /// Set by BuildGraph; holds the capture graph builder attached to the current filter graph.
    /// </summary>
    private static ICaptureGraphBuilder2 pGraphBuilder;
    /// <summary>
    /// Set by createNewFile to the running graph and read by GetNbOfFrames and getDuration, so it
    /// must be assigned before either is called.
    /// </summary>
    private static IMediaSeeking pmediaSeeking;

    /// <summary>
    /// A negative HRESULT means failure: the message is logged first, then DsError turns the code
    /// into an exception. Zero or positive codes return without doing anything.
    /// </summary>
    private static void checkHR(int hr, string msg)
    {
      if (hr >= 0)
        return;
      LogFileManager.Instance.WriteToLogFile(msg, SwitchLevel.Info);
      DsError.ThrowExceptionForHR(hr);
    }

    /// <summary>
    /// Length of the source in seconds, from getDuration; TimeOfFrame uses it to scale frame
    /// numbers.
    /// </summary>
    public static double Duration { get; private set; }

    /// <summary>
    /// Frame count from GetNbOfFrames; TimeOfFrame divides by it.
    /// </summary>
    public static long NrFramesInAVI { get; private set; }

    /// <summary>
    /// Adds the filters in order: source, then AVI mux, then file writer. The mux's output pin and
    /// the writer's input pin are joined last, after the writer has its file name.
    /// </summary>
    private static void BuildGraph(IGraphBuilder pGraph, string FileName, string NewFile)
    {
      Guid CLSID_AVISplitter = new Guid("CEA8DEFF-0AF7-4DB9-9A38-FB3C3AEFC0DE");
      AviSplitter.pGraphBuilder = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
      AviSplitter.checkHR(AviSplitter.pGraphBuilder.SetFiltergraph(pGraph), "Can't SetFilterGraph");
      IBaseFilter filter = (IBaseFilter) new AVIDec();
      AviSplitter.checkHR(pGraph.AddFilter(filter, "AVI File Source"), "Can't add AVI File Source to Graph");
      try
      {
        // If creating the filter from its CLSID throws FileNotFoundException, this is handled the
        // same way as a filter that returned null, which leads to the registration attempt below.
        filter = DXHelper.CreateFilter(CLSID_AVISplitter);
      }
      catch (FileNotFoundException)
      {
        filter = null;
      }
      if (filter == null)
        filter = AviSplitter.RegisterAviSplitter(CLSID_AVISplitter);
      if (filter != null)
      {
        DsError.ThrowExceptionForHR(pGraph.AddFilter(filter, "sourceFilter"));
        IFileSourceFilter fileSourceFilter = filter as IFileSourceFilter;
        // Without IFileSourceFilter the filter cannot load the file, so a negative HRESULT is
        // passed in here to make checkHR throw before Load is called.
        if (!(filter is IFileSourceFilter))
          AviSplitter.checkHR(-2147467262, "Cant't get IFileSourceFilter");
        AviSplitter.checkHR(fileSourceFilter.Load(FileName, null), "Can't load file");
      }
      IBaseFilter pFilter = (IBaseFilter) new AviDest();
      AviSplitter.checkHR(pGraph.AddFilter(pFilter, "AVI MUX"), "Can't add AVI Mux to graph");
      // Only the pin named "Video 0" is connected, so that is the only source stream that reaches
      // the mux.
      AviSplitter.checkHR(pGraph.ConnectDirect(AviSplitter.GetPin(filter, "Video 0"), AviSplitter.GetPin(pFilter, "Input 01"), null), "Cant connect AVI File Source to AVI Mux");
      IBaseFilter pFilter2 = (IBaseFilter) new DirectShowLib.FileWriter();
      AviSplitter.checkHR(pGraph.AddFilter(pFilter2, "File Writer"), "Can't add File writer to graph");
      IFileSinkFilter iFileSinkFilter = pFilter2 as IFileSinkFilter;
      if (!(pFilter2 is IFileSinkFilter))
        AviSplitter.checkHR(134234114, "Can't get IFileSinkFilter");
      // The output path must be set on the writer before the graph runs.
      AviSplitter.checkHR(iFileSinkFilter.SetFileName(NewFile, null), "Can't set filename");
      AviSplitter.checkHR(pGraph.ConnectDirect(AviSplitter.GetPin(pFilter, "AVI Out"), AviSplitter.GetPin(pFilter2, "in"), null), "Can't connect AVI Mux and File writer");
    }

    /// <summary>
    /// Runs a batch file that sits next to the executing assembly, with no window, and waits up to
    /// 10 s for it. After a further 2 s pause it tries to create the filter again.
    /// </summary>
    private static IBaseFilter RegisterAviSplitter(Guid guid)
    {
      string batchFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\registerOSAviSplitter.bat";
      System.Diagnostics.Process process = new System.Diagnostics.Process();
      process.StartInfo.FileName = batchFile;
      process.StartInfo.UseShellExecute = false;
      process.StartInfo.CreateNoWindow = true;
      process.StartInfo.RedirectStandardOutput = true;
      process.Start();
      process.WaitForExit(10000);
      process.Close();
      System.Threading.Thread.Sleep(2000);
      return DXHelper.CreateFilterSafe(guid);
    }

    /// <summary>
    /// Walks the filter's pins one at a time and returns the first one whose name matches exactly.
    /// Each PinInfo is freed before the comparison result is used, because the struct holds a
    /// filter reference.
    /// </summary>
    private static IPin GetPin(IBaseFilter filter, string pinname)
    {
      IEnumPins enumPins;
      AviSplitter.checkHR(filter.EnumPins(out enumPins), "Can't ennumerate pins");
      IntPtr fetched = Marshal.AllocCoTaskMem(4);
      IPin[] pins = new IPin[1];
      while (enumPins.Next(1, pins, fetched) == 0)
      {
        PinInfo pinInfo;
        pins[0].QueryPinInfo(out pinInfo);
        bool found = pinInfo.name == pinname;
        DsUtils.FreePinInfo(pinInfo);
        if (found)
          return pins[0];
      }
      // No pin has that name, so this throws; the null return after it is not reached through this
      // path.
      AviSplitter.checkHR(-1, "Pin not found");
      return null;
    }

    /// <summary>
    /// Frame numbers are mapped linearly onto the duration: with Duration 10 s and 250 frames,
    /// frame 50 gives 50 * 10 / 250 = 2.0 s.
    /// </summary>
    private static double TimeOfFrame(long frame) => frame * AviSplitter.Duration / AviSplitter.NrFramesInAVI;

    /// <summary>
    /// Media time counts in 100 ns units, so 20,000,000 becomes 2.0 s, and MediaTimeOfTime reverses
    /// the conversion.
    /// </summary>
    private static double TimeOfMediaTime(long mediaTime) => mediaTime / 10000000.0;

    private static long MediaTimeOfTime(double time) => (long) (time * 10000000.0);

    /// <summary>
    /// When no seeking interface has been set, 0.1 s is returned in place of a real duration.
    /// </summary>
    private static double getDuration()
    {
      if (AviSplitter.pmediaSeeking == null)
        return 0.1;
      long duration;
      AviSplitter.pmediaSeeking.GetDuration(out duration);
      return AviSplitter.TimeOfMediaTime(duration);
    }

    /// <summary>
    /// Returns the latest available position in frame units and uses it as the frame count. Without
    /// a seeking interface it returns 0.
    /// </summary>
    private static long GetNbOfFrames()
    {
      long nbOfFrames = 0;
      if (AviSplitter.pmediaSeeking != null)
      {
        try
        {
          // Frame count is read in frame units. The format is switched back afterwards because the
          // later SetPositions calls use media time. Any failure is passed on to the caller.
          AviSplitter.checkHR(AviSplitter.pmediaSeeking.SetTimeFormat(TimeFormat.Frame), "Can't set frame time format");
          long earliest;
          long latest;
          AviSplitter.checkHR(AviSplitter.pmediaSeeking.GetAvailable(out earliest, out latest), "Can't get number of frames");
          AviSplitter.pmediaSeeking.SetTimeFormat(TimeFormat.MediaTime);
          return latest;
        }
        catch
        {
          throw;
        }
      }
      return nbOfFrames;
    }

    /// <summary>
    /// startPos and endPos are frame numbers. Frame count and duration must be read after
    /// BuildGraph has loaded the file, because they are queried from the graph.
    /// </summary>
    public static void createNewFile(
      string fileName,
      string newFile,
      long startPos,
      long endPos)
    {
      try
      {
        FilterGraph pGraph = new FilterGraph();
        LogFileManager.Instance.WriteToLogFile("Building graph...", SwitchLevel.Info);
        AviSplitter.BuildGraph((IGraphBuilder) pGraph, fileName, newFile);
        LogFileManager.Instance.WriteToLogFile("Running...", SwitchLevel.Info);
        IMediaControl imediaControl = (IMediaControl) pGraph;
        IMediaEvent imediaEvent = (IMediaEvent) pGraph;
        AviSplitter.pmediaSeeking = (IMediaSeeking) pGraph;
        AviSplitter.NrFramesInAVI = AviSplitter.GetNbOfFrames();
        AviSplitter.Duration = AviSplitter.getDuration();
        AviSplitter.pmediaSeeking?.SetTimeFormat(TimeFormat.MediaTime);
        // Frame to seconds to 100 ns units. Frame 50 in the example above gives 20,000,000, and
        // the log prints 20,000,000 / 10,000,000 = 2 whole seconds.
        long startTime = AviSplitter.MediaTimeOfTime(AviSplitter.TimeOfFrame(startPos));
        LogFileManager.Instance.WriteToLogFile("Set Start at frame: " + startPos.ToString() + "[" + (startTime / 10000000L) + "])", SwitchLevel.Info);
        // Moves only the current position; NoPositioning leaves the stop position as it is.
        AviSplitter.pmediaSeeking.SetPositions(startTime, AMSeekingSeekingFlags.AbsolutePositioning, 0L, AMSeekingSeekingFlags.NoPositioning);
        long stopTime = AviSplitter.MediaTimeOfTime(AviSplitter.TimeOfFrame(endPos));
        LogFileManager.Instance.WriteToLogFile("Set End at frame: " + endPos.ToString() + "[" + (stopTime / 10000000L) + "])", SwitchLevel.Info);
        // Sets only the stop position, so the start set on the previous call stays in place.
        AviSplitter.pmediaSeeking.SetPositions(stopTime, AMSeekingSeekingFlags.NoPositioning, 0L, AMSeekingSeekingFlags.AbsolutePositioning);
        AviSplitter.checkHR(imediaControl.Run(), "Can't run the graph");
        bool done = false;
        while (!done)
        {
          System.Threading.Thread.Sleep(500);
          LogFileManager.Instance.WriteToLogFile(".", SwitchLevel.Info);
          // This loop blocks the calling thread, so pending window messages are pumped here
          // between polls.
          System.Windows.Forms.Application.DoEvents();
          EventCode lEventCode;
          IntPtr lParam1;
          IntPtr lParam2;
          // A timeout of 0 makes GetEvent return at once. The inner loop drains every queued event
          // and ends when none is left, and each event's parameters are freed after it is handled.
          while (imediaEvent.GetEvent(out lEventCode, out lParam1, out lParam2, 0) == 0)
          {
            if (lEventCode == EventCode.Complete || lEventCode == EventCode.UserAbort)
            {
              imediaControl.StopWhenReady();
              LogFileManager.Instance.WriteToLogFile("Done!", SwitchLevel.Info);
              done = true;
            }
            else if (lEventCode == EventCode.ErrorAbort)
            {
              // For ErrorAbort the first event parameter carries the failing HRESULT, which is
              // logged in hex.
              LogFileManager.Instance.WriteToLogFile(string.Format("An error occured: HRESULT={0:X}", (int) lParam1.ToInt64()), SwitchLevel.Info);
              imediaControl.Stop();
              done = true;
            }
            imediaEvent.FreeEventParams(lEventCode, lParam1, lParam2);
          }
        }
      }
      catch (COMException ex)
      {
        ErrorManager.Instance.HandleException(ex, SwitchLevel.Verbose);
        LogFileManager.Instance.WriteToLogFile("COM error: " + ex.ToString(), SwitchLevel.Info);
      }
      catch (Exception ex)
      {
        LogFileManager.Instance.WriteToLogFile("Error: " + ex.ToString(), SwitchLevel.Info);
        ErrorManager.Instance.HandleException(ex, SwitchLevel.Verbose);
      }
    }
  }
}

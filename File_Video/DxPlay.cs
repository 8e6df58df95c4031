/*
 * Plays an AVI file through a DirectShow filter graph, giving each video stream in the file its
 * own video mixing renderer overlay inside a host control. InitDxPlay builds the graph through
 * SetupGraph and starts a worker thread. After that, Play, Pause, Stop, PlayFrameRunning and
 * Rewind drive the graph through IMediaControl and IMediaSeeking, and m_State decides which
 * transitions are accepted. A nesting counter behind InsideSetup suspends overlay and resize
 * handling while the graph changes, and most transitions lock the instance, the same lock the
 * worker takes when it drains graph events. Close and Dispose wake the worker so it leaves its
 * loop, then release the COM objects and dispose the overlays.
 */
using DirectShowLib;
using SmartFrame.App.Manager;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TargetDraw;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SmartFrame.Modules.File.Video
{
    class DxPlay : IDisposable
    {
        // Private Variable 
        string _module = null;
        /// <summary>
        /// Reads the runtime type name once and caches it, so a derived type reports its own name.
        /// </summary>
        private string module
        { get { if (_module == null) _module = this.GetType().Name; return _module; } }

        /// <summary>
        /// Exiting is set by Close and makes the event thread leave its loop; Play, Pause and Stop
        /// all ignore the Exiting state.
        /// </summary>
        enum GraphState { Stopped, Paused, Running, FrameRunning, FrameStop, Exiting };

        private ICaptureGraphBuilder2    m_GraphBuilder;
        private IFilterGraph2            m_FilterGraph;
        private IMediaControl            m_mediaCtrl;
        private IMediaSeeking            m_mediaSeeking;
        private IMediaEvent              m_mediaEvent;
        /// <summary>
        /// Created by StartEvent and signalled only by Close to wake EventWait; the event thread
        /// sets it back to null when it exits.
        /// </summary>
        private ManualResetEvent         m_mre;
        private bool                     EventStarted = false;
        /// <summary>
        /// Marked volatile because the event thread reads it under the lock, while Play, Pause,
        /// Stop and PlayFrameRunning test it before taking any lock.
        /// </summary>
        private volatile GraphState      m_State = GraphState.Stopped;
        /// <summary>
        /// Keeps the graph registered in the running object table while it exists; CloseInterfaces
        /// disposes it.
        /// </summary>
        private DsROTEntry               m_DsRot = null;

        private double currentPosition = 0;
        private long   framePos = 0;
        /// <summary>
        /// Nesting depth behind InsideSetup; a value above zero means a setup or transition is in
        /// progress.
        /// </summary>
        private int    _InsideSetupCounter = 0;
        private Control hWin = null;
        /// <summary>
        /// Records the control that currently carries the Resize handler, so RemoveHandlers
        /// detaches from that exact control.
        /// </summary>
        private Control _handlerWindow = null; //Window use to add/remove handlers

        private bool _videoOverlayEnabled = true;
        private double speedRate = 1;
        /// <summary>
        /// Holds one overlay per video stream, with the list index matching the stream number;
        /// EnsureOverlays resizes it for each new graph.
        /// </summary>
        private List<DxVideoOverlay> videoOverlays = new List<DxVideoOverlay>();
        /// <summary>
        /// Holds the client size the renderers were last laid out for, so UpdateChannelsUI can skip
        /// a layout when the size has not changed.
        /// </summary>
        private System.Drawing.Rectangle clientRect = new System.Drawing.Rectangle(0, 0, 0, 0);

        //=========================
        // Public Propertis
        //=========================
        public bool VideoOverlayEnabled
        {
            set
            {
                // Overlays that EnsureOverlays creates later read this stored flag, so the setting
                // carries over when the graph is rebuilt.
                _videoOverlayEnabled = value;
                foreach (var videoOverlay in videoOverlays)
                {
                    videoOverlay.VideoOverlayEnabled = _videoOverlayEnabled;
                }
            }
        }
        public bool Playing { get; private set; } = false;
        public bool Paused { get; private set; } = false;
        public bool Stopped { get; private set; } = false;
        public string FileName { get; set; } = null;
        public bool PlayNTSCasPAL { get; set; } = false;
        /// <summary>
        /// Nonzero default, so FrameOfTime divides by a nonzero duration before a file is loaded.
        /// </summary>
        public double Duration { get; private set; } = 0.100 ;
        public long NrFramesInAVI { get; private set; } = 0;

        public double CurrentPosition
        {
            get
            {
                // Outside setup, reads the position in 100-nanosecond media time and converts it
                // to seconds, e.g. 25,000,000 becomes 2.5; otherwise returns the last cached or
                // assigned value.
                if (!InsideSetup && m_mediaSeeking != null)
                {
                    long iCurrentPosition = 0;
                    m_mediaSeeking.GetCurrentPosition(out iCurrentPosition);
                    currentPosition = TimeOfMediaTime(iCurrentPosition);
                }
                return currentPosition;
            }
            set
            {
                // Updates only the cached value and does not seek the graph; the next read outside
                // setup replaces it with the graph position.
                currentPosition = value;
            }
        }

        public double SpeedRate
        {
            get
            {
                if (!InsideSetup && m_mediaSeeking != null)
                {
                    // Refreshes the field from the graph, so a rate changed elsewhere is still
                    // reported.
                    m_mediaSeeking.GetRate(out speedRate);
                }
                return speedRate;
            }
            set
            {
                speedRate = value;
                // The field always keeps the rate, but the rate reaches the graph only when a
                // graph exists and no setup is in progress.
                if (!InsideSetup && m_mediaSeeking != null)
                {
                    m_mediaSeeking.SetRate(speedRate);
                }
            }
        }
        public long FramePos
        {
            get
            {
                // Derived on every read from the position, e.g. 2.5 s in a 10 s file of 250 frames
                // gives frame 62.
                framePos = FrameOfTime(this.CurrentPosition);
                return framePos;
            }
            private set
            {
                // Whatever is stored here is overwritten by the next read, which recomputes it
                // from CurrentPosition.
                framePos = value;
            }
        }

        /// <summary>
        /// set by InsideSetup(true) and release by InsideSetup(false)
        /// Quand cette variable est positionnée a true, les handlers ne sont plus pris en compte
        /// </summary>
        private bool InsideSetup
        {
            // Nested raises are counted. For example, Close raises the counter to 1, and its call
            // to Stop raises it to 2 and lowers it back to 1. Handlers therefore stay disabled
            // until Close lowers the counter to 0.
            get { return _InsideSetupCounter > 0;}
            set
            {
                if (value)
                {
                    ++_InsideSetupCounter;
                    // Only the first raise disables the overlay handlers, and only the release
                    // from 1 enables them again.
                    if (_InsideSetupCounter == 1)
                    {
                        InternalEnableOverlayHandler(false);
                    }
                }
                else
                {
                    if (_InsideSetupCounter==1)
                    {
                        InternalEnableOverlayHandler(true);
                    }
                    --_InsideSetupCounter;		
                }
            }
        }

        private void InternalEnableOverlayHandler(bool enable)
        {
            // Bounded by NbOfStreams rather than by the list size, so when no graph is built, no
            // overlay is touched.
            for (int i = 0; i < NbOfStreams; i++)
            {
                videoOverlays[i].EnableHandlers = enable;
            }
        }

        private void InternalReset()
        {
            // Clears the cached position and frame, reapplies the stored rate and seeks the graph
            // back to the start.
            CurrentPosition = 0;
            FramePos = 0;
            SpeedRate = speedRate;
            // Moves the start to zero; NoPositioning leaves the stop position unchanged.
            m_mediaSeeking?.SetPositions(new DsLong(0), AMSeekingSeekingFlags.AbsolutePositioning, new DsLong(0), AMSeekingSeekingFlags.NoPositioning);
        }

        public Control Owner
        {
            get
            {
                return hWin;
            }
            set
            {
                // Detaches the Resize handler from the previous control before switching.
                // AddHandlers then attaches to the new control and lays out the overlays at once.
                RemoveHandlers();
                hWin = value;
                AddHandlers(hWin);
            }
        }

        public delegate void DxPlayEvent(object sender);
        public event DxPlayEvent StopPlay;

        private int NbOfStreams { get; set; } = 0;

        public void Dispose()
        {
            // The raised guard keeps overlay and resize handlers inactive through both Close and
            // the COM teardown.
            InsideSetup = true;
            Close();
            CloseInterfaces();
            InsideSetup = false;
        }

        //=========================
        //	Public Methodes
        //=========================
        public DxPlay(bool enableVideoOverlay)
        {
            // A single overlay exists from construction, so the list is never empty before the
            // first graph is built.
            videoOverlays.Add(new DxVideoOverlay());
            VideoOverlayEnabled = enableVideoOverlay;
            EventStarted = false;
            Playing = false;
            Paused = false;
            Stopped = false;
            NbOfStreams = 0;
            Duration = 0.100;
            NrFramesInAVI = 0;
        }

        public bool InitDxPlay()
        {
            try
            {
                // The setup guard is released on success; on failure Dispose runs with the
                // counter still raised, and the guard is released afterwards.
                InsideSetup = true;
                lock (this)
                {
                    // Runs under the instance lock, so the event thread cannot read graph
                    // interfaces while the graph is being replaced.
                    SetupGraph(hWin, FileName);
                    if (!EventStarted)
                    {
                        // The worker thread and its event are created only once per instance, even
                        // if InitDxPlay is called again.
                        EventStarted = StartEvent();
                    }
                    AddHandlers(hWin);
                }
                InsideSetup = false;

                return true;
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleException(e, SwitchLevel.Error, false);
                this.Dispose();
                InsideSetup = false;
                return false;
            }
        }

        public void Play()
        {
            if (m_mediaCtrl == null)
                return;

            // Running, and any start from Exiting, is ignored; every other state moves to Running.
            if ((m_State == GraphState.Stopped) || (m_State == GraphState.Paused)
                || (m_State == GraphState.FrameRunning) || (m_State == GraphState.FrameStop))
            {
                InsideSetup = true;
                lock (this)
                {
                    // Checked again under the lock, because CloseInterfaces clears m_mediaCtrl
                    // while holding the same lock.
                    if (m_mediaCtrl != null)
                    {
                        DXHelper.GotoState(m_mediaCtrl, FilterState.Running, true);
                        Playing = true;
                        Paused = false;
                        Stopped = false;
                        m_State = GraphState.Running;
                    }
                }
                InsideSetup = false;
            }
        }

        public void PlayFrameRunning()
        {
            if (m_mediaCtrl == null)
                return;

            if ((m_State == GraphState.FrameStop) || (m_State == GraphState.Stopped) || (m_State == GraphState.Paused))
            {
                // Acts only when no setup is in progress and takes no lock. It runs the graph like
                // Play but records FrameRunning as the state.
                if (!InsideSetup)
                {
                    InsideSetup = true;
                    {
                        DXHelper.GotoState(m_mediaCtrl, FilterState.Running, true);
                        Playing = true;
                        Paused = false;
                        Stopped = false;
                        m_State = GraphState.FrameRunning;
                    }
                    InsideSetup = false;
                }
            }
        }


        public void Pause()
        {
            if (m_mediaCtrl == null)
                return;

            // From Paused or Exiting the call does nothing; the other states move to Paused.
            if ((m_State == GraphState.Stopped) || (m_State == GraphState.Running) || (m_State == GraphState.FrameRunning))
            {
                InsideSetup = true;
                lock (this)
                {
                    DXHelper.GotoState(m_mediaCtrl, FilterState.Paused, true);
                    Playing = false;
                    Paused = true;
                    Stopped = false;
                    m_State = GraphState.Paused;
                }
                InsideSetup = false;
            }
        }

        public void Stop()
        {
            if (m_mediaCtrl == null)
                return;

            // From Stopped or Exiting the call does nothing, so a second Stop does not reset the
            // position again.
            if ((m_State == GraphState.Running) || (m_State == GraphState.Paused) || (m_State == GraphState.FrameRunning) || (m_State == GraphState.FrameStop))
            {
                InsideSetup = true;
                lock (this)
                {
                    DXHelper.GotoState(m_mediaCtrl, FilterState.Stopped, true);
                    Playing = false;
                    Paused = false;
                    Stopped = true;
                    m_State = GraphState.Stopped;
                    // After stopping, the position is rewound to zero, so the next Play starts at
                    // the beginning.
                    InternalReset();
                }
                InsideSetup = false;
            }
        }

        /// <summary>
        /// Close the port
        /// </summary>
        public void Close()
        {
            InsideSetup = true;
            // Stop runs first, while the state may still allow it, because Exiting would make Stop
            // ignore the call.
            Stop();

            lock (this)
            {
                if (m_State != GraphState.Exiting)
                {
                    // Exiting is set under the lock before signalling, so the woken event thread
                    // sees it and breaks out of its loop.
                    m_State = GraphState.Exiting;
                    try
                    {
                        if (m_mre != null)
                            m_mre.Set();
                    }
                    catch { }
                }
            }
            InsideSetup = false;
        }

        public void Rewind(long frame)
        {
            InsideSetup = true;

            // The guard must be lowered on this early return as well, or handlers would stay
            // disabled.
            if (m_mediaSeeking == null)
            {
                InsideSetup = false;
                return;
            }

            // Frame to seconds to media time, e.g. frame 50 in a 10 s file of 250 frames gives 2.0
            // s, then 20,000,000.
            double time = TimeOfFrame(frame);

            long pos = MediaTimeOfTime(time);
            m_mediaSeeking.SetPositions(new DsLong(pos), AMSeekingSeekingFlags.AbsolutePositioning, new DsLong(0), AMSeekingSeekingFlags.NoPositioning);

            InsideSetup = false;
        }

        public void SeekCurrentPosition(double FileTime)
        {
            // Truncating to a frame snaps the time to a frame boundary, e.g. 2.05 s at 25 frames
            // per second becomes frame 51, and the seek goes to 2.04 s.
            Rewind(FrameOfTime(FileTime));
        }

        public long GetFrame()
        {
            return this.FramePos;
        }

        private void SetupGraph(Control hWin,  string FileName)
        {
            // The file name only has to contain ".avi" somewhere; without it, setup returns and
            // builds no graph.
            if( string.IsNullOrEmpty( FileName ) || FileName.IndexOf( ".avi", StringComparison.OrdinalIgnoreCase ) < 0 )
            {
                return;
            }

            try
            {
                // Tears down any previous graph and its overlays before building a new one.
                this.CloseInterfaces();

                this.m_FilterGraph   = new FilterGraph() as IFilterGraph2;
                this.m_GraphBuilder  = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;

                DsError.ThrowExceptionForHR(this.m_GraphBuilder.SetFiltergraph(this.m_FilterGraph));
                this.m_DsRot = new DsROTEntry(this.m_FilterGraph);

                IBaseFilter source = this.CreateFileSource(FileName);

                // A null source gives zero streams, so a source that could not be created ends in
                // the exception below.
                NbOfStreams = this.getNbOfVideoStreams(source);
                if (0>= NbOfStreams)
                {
                    throw new Exception("Cannot play input file: " + FileName);
                }

                // Overlays must exist for every stream before connectStream indexes videoOverlays
                // by stream number.
                EnsureOverlays(NbOfStreams);
                for (int i = 0; i < NbOfStreams; i++)
                {
                    if (!connectStream(m_GraphBuilder, source, NbOfStreams, i, hWin))
                    {
                        throw new Exception("Cannot connect video stream " + (i + 1) + " of input file: " + FileName);
                    }
                }

                // Forces a layout of all renderers once, even if the window size matches the
                // cached size.
                UpdateChannelsUI(true, hWin);

                lock (this)
                {
                    Playing = false; 
                    Paused = false; 
                    Stopped = true;
                    m_State = GraphState.Stopped;

                    // All three interfaces come from the same filter graph object by cast, so they
                    // share its lifetime.
                    m_mediaEvent = m_FilterGraph as IMediaEvent;
                    m_mediaCtrl = m_FilterGraph as IMediaControl;
                    m_mediaSeeking = m_FilterGraph as IMediaSeeking;

                    // Duration and frame count are computed only after m_mediaSeeking is assigned,
                    // because both read it.
                    Duration = this.getDuration();
                    NrFramesInAVI = GetNbOfFrames();

                    // Reasserts media time as the format, because GetNbOfFrames leaves the format
                    // as frames if it throws midway.
                    m_mediaSeeking?.SetTimeFormat(TimeFormat.MediaTime);
                }
            }
            catch
            {
                // Releases whatever was built so far; the exception is rethrown to InitDxPlay,
                // which reports it.
                this.Dispose();
                throw;
            }
        }

        private int getNbOfVideoStreams ( IBaseFilter source )
        {
            int nbOfStreams = 0;

            while ( source != null )
            {
                IPin pin;
                // Passing the running count as the index and true for unconnected finds the next
                // free video output pin; counting stops at the first index with no pin.
                this.m_GraphBuilder.FindPin( source, PinDirection.Output, null, MediaType.Video,
                                             true, nbOfStreams, out pin );

                if ( pin == null )
                {
                    break;
                }
                nbOfStreams += 1;
            }

            return nbOfStreams;
        }

        private long GetNbOfFrames()
        {
            long NbOfFrames = 0;

            if (m_mediaSeeking != null)
            {
                try
                {
                    // In frame format, GetAvailable reports the earliest and latest seekable
                    // frame; the latest is returned as the frame count.
                    m_mediaSeeking.SetTimeFormat(TimeFormat.Frame);
                    long stop = 0;
                    m_mediaSeeking.GetAvailable(out NbOfFrames, out stop);
                    m_mediaSeeking.SetTimeFormat(TimeFormat.MediaTime);
                    return stop;
                }
                catch
                {

                }
            }

            return NbOfFrames;
        }

        private double getDuration()
        {
            if (m_mediaSeeking == null)
                return 0.100;

            long Duration = 0;
            m_mediaSeeking.GetDuration(out Duration);
            if (PlayNTSCasPAL == true)
            {
                // Scales the duration by 2997/2500, e.g. 10,000,000 becomes 11,988,000, which is
                // 1.1988 s.
                Duration = (Duration * 2997) / 2500;
            }
            return TimeOfMediaTime(Duration);
        }

        private bool connectStream( ICaptureGraphBuilder2 graphBuilder, IBaseFilter src, int nbStreams, int streamNb, Control hWindow = null)
        {
            if (graphBuilder == null)
                return false;

            try
            {
                IGraphBuilder graph;
                graphBuilder.GetFiltergraph(out graph);

                IBaseFilter vmr;		
                var videoOverlay = videoOverlays[streamNb];
                    
                // The renderer is told whether it is the only stream, and it is added to the graph
                // under the names VMR1, VMR2 and so on.
                videoOverlay.CreateVideoMixingRenderer(out vmr, (1 == nbStreams), hWindow);
                DsError.ThrowExceptionForHR(this.m_FilterGraph.AddFilter(vmr, "VMR" + ( streamNb + 1).ToString( )));

                IPin previewPin;
                // Looks up the stream's output pin by index whether or not it is connected, unlike
                // the counting search.
                graphBuilder.FindPin(src, PinDirection.Output, null, MediaType.Video, false, streamNb, out previewPin);

                if (previewPin == null)
                    return false;

                IBaseFilter decoder;
                // On success previewPin may now be the decoder's output pin, which is the pin then
                // connected to the renderer.
                if ( !DxPlay.AddDecoder( graphBuilder, graph, streamNb, ref previewPin, out decoder ) )
                {
                    return false;
                }

                IPin vmrInPin;
                graphBuilder.FindPin( vmr, PinDirection.Input, null, null, false, 0, out vmrInPin );

                // A failed connection throws; the catch below turns it and any other failure into
                // a false result.
                DsError.ThrowExceptionForHR( graph.Connect( previewPin, vmrInPin ) );
                videoOverlay.AddHandlers(hWindow);

                return true;
            }
            catch
            { }
            return false;
        }

        public static bool AddDecoder( ICaptureGraphBuilder2 graphBuilder, IGraphBuilder graph, int streamNb, ref IPin previewPin, out IBaseFilter decoder )
        {
            AMMediaType mediaType;
            DXHelper.getConnectionMediaType( previewPin, out mediaType );
            // Only a compressed subtype starts the search through the named decoders; the media
            // type is freed right after its subtype is read.
            var decode = !DXHelper.isUncompressedType( mediaType.subType );
            DsUtils.FreeAMMediaType( mediaType );

            IPin oPin = null;
            decoder = null;
            if ( decode )
            {
                string[] names = DXHelper.DefaultDecoderNames;
                // Named decoders are tried in order; the first that connects is kept, and each
                // failed candidate is released.
                for ( int i = 0; i < names.Length; i++ )
                {
                    decoder = DXHelper.GetDecoderByName( names[i] );
                    if ( decoder == null )
                    {
                        continue;
                    }
                    else
                    {
                        if ( TryAddAndConnectFilter( graphBuilder, graph, streamNb, previewPin, out oPin, decoder ) )
                        {
                            break;
                        }
                        Marshal.ReleaseComObject( decoder );
                        decoder = null;
                    }
                }
            }

            if ( decoder == null )
            {
                // Reached when no named decoder connected, and also for an uncompressed stream,
                // since decoder is still null there.
                decoder = new AVIDec() as IBaseFilter;

                if ( !TryAddAndConnectFilter( graphBuilder, graph, streamNb, previewPin, out oPin, decoder ) )
                {
                    Marshal.ReleaseComObject( decoder );
                    decoder = null;
                }
            }

            if ( oPin != null )
                previewPin = oPin;
            // Succeeds for an uncompressed stream even if no decoder joined; a compressed stream
            // needs a connected decoder.
            return decode == false || decoder != null;
        }

        private static bool TryAddAndConnectFilter( ICaptureGraphBuilder2 graphBuilder, IGraphBuilder graph, int streamNb, IPin inPin, out IPin oPin, IBaseFilter decoder )
        {
            oPin = null;
            // Every filter tried for a stream gets the same name, built from the stream index.
            graph.AddFilter( decoder, "AVIDecompressor." + streamNb.ToString() );
            IPin decoPin;
            graphBuilder.FindPin( decoder, PinDirection.Input, null, null, false, 0, out decoPin );

            // A direct connection with no media type given; on any failure result the filter is
            // taken out of the graph.
            if ( graph.ConnectDirect( inPin, decoPin, null ) == 0 )
            {
                graphBuilder.FindPin( decoder, PinDirection.Output, null, null, false, 0, out oPin );
            }
            else
            {
                graph.RemoveFilter( decoder );
            }
            return oPin != null;
        }

        private void EnsureOverlays(int Nb)
        {
            // Every existing overlay is disposed, including the ones kept. For example, three
            // overlays with Nb equal to 2 are all disposed, and the third is removed; the two kept
            // are reused.
            for (int i = videoOverlays.Count - 1; i >= 0; i--)
            {
                videoOverlays[i].Dispose();
                if (i >= Nb)
                {
                    videoOverlays[i] = null;
                    videoOverlays.RemoveAt(i);
                }
            }          

            // New overlays fill the list up to Nb and take the current enable flag, e.g. one
            // overlay with Nb equal to 4 adds three.
            for (int i = videoOverlays.Count; i < Nb; i++)
            {
                DxVideoOverlay DxVo = new DxVideoOverlay();
                DxVo.VideoOverlayEnabled = _videoOverlayEnabled;
                videoOverlays.Add(DxVo);
            }
        }

        private void CloseInterfaces()
        {
            // Checked before the teardown, because the media control is cleared inside the lock.
            bool GraphRunning = (m_mediaCtrl != null);

            lock (this)
            {
                RemoveHandlers();

                if (m_mediaCtrl != null)
                {
                    // The graph is stopped before the references are dropped.
                    m_mediaCtrl.Stop();
                    m_mediaCtrl = null;
                }

                if (m_mediaSeeking != null)
                {
                    m_mediaSeeking = null;
                }

                if (m_mediaEvent != null)
                {
                    m_mediaEvent = null;
                }

                if (this.m_GraphBuilder != null)
                {
                    // Only the graph builder and filter graph are released explicitly; the
                    // control, seeking and event interfaces were cast from the filter graph and
                    // are just cleared.
                    Marshal.ReleaseComObject(this.m_GraphBuilder); m_GraphBuilder = null;
                }

                // NbOfStreams goes to zero before the overlays are removed, so
                // InternalEnableOverlayHandler indexes no missing entry.
                NbOfStreams = 0; // destroy the list of overlays
                EnsureOverlays(0);

                if (this.m_FilterGraph != null)
                {
                    Marshal.ReleaseComObject(this.m_FilterGraph); this.m_FilterGraph = null;
                }

                if (this.m_DsRot != null)
                {
                    this.m_DsRot.Dispose(); this.m_DsRot = null;
                }
            }

            GC.Collect();

            // The predicate never becomes true, so this call serves only as a bounded pause after
            // a graph was stopped.
            if (GraphRunning)   // wait to be sure that all graph are finished
            {
                HMIUtil.FriendlyWaitFor(() => false, 100);
            }
        }

        public long FrameOfTime(double time)
        {
            // Linear scaling, e.g. 4.0 s in a 10 s file of 250 frames gives 100; the cast
            // truncates toward zero.
            time /= Duration;
            time *= NrFramesInAVI;
            return (long)time;
        }

        public double TimeOfFrame(long frame)
        {
            return ((double)frame * Duration / (double)NrFramesInAVI);
        }
        private double TimeOfMediaTime(long mediaTime)
        {
            // Media time counts 100-nanosecond units, so 10,000,000 units make one second.
            return ((double)mediaTime / 10000000.0);
        }
        private long MediaTimeOfTime(double time)
        {
            return (long)(time * 10000000.0);
        }

        private void AddHandlers(Control window)
        {
            if (_handlerWindow != null)
            {//Handler are using the window to listen events
                // At most one control carries the Resize handler at a time.
                RemoveHandlers();
            }

            if (window == null)
                return;

            this._handlerWindow = window;
            _handlerWindow.Resize += new EventHandler(Handle_Resize_Event);
            // Lays out the renderers for the control's current size at once, without waiting for
            // the first resize.
            Handle_Resize(_handlerWindow);
        }

        private void RemoveHandlers()
        {
            if (_handlerWindow == null)
                return;

            // Removing a new delegate for the same instance method detaches the one added earlier.
            _handlerWindow.Resize -= new EventHandler(Handle_Resize_Event);
            _handlerWindow = null;
        }

        private void Handle_Resize_Event(object o, EventArgs args)
        {
            // Resizes are ignored while setup is in progress, because the graph and overlays may
            // be half built.
            if (InsideSetup)
                return;

            Control window = o is Control ? o as Control : null;

            Handle_Resize(window);
        }
        private void Handle_Resize(Control window)
        {
           if (window != null)
            {
                UpdateChannelsUI(false, window);
            }
        }

        internal void Update(VideoOverlayHelper videoOverlayHelper)
        {
            if (Owner == null)
            {
                return;
            }
            // Skipped during setup for the same reason as resize events.
            if (InsideSetup)
                return;

            UpdateChannelsUI(false, Owner);

            for (int i = 0; i < videoOverlays.Count; i++)
            {
                videoOverlays[i].Update(videoOverlayHelper);
            }
        }

        private void UpdateChannelsUI(bool forced, Control owner)
        {
            // Layout work runs only with more than one stream, where the renderers have to share
            // the owner's area.
            if (1 < NbOfStreams && owner != null)
            {
                if (forced ||
                     (owner.ClientRectangle.Width != clientRect.Width || owner.ClientRectangle.Height != clientRect.Height))
                {
                    try
                    {
                        IBaseFilter[] VMRs = new IBaseFilter[NbOfStreams];

                        for (int i = 0; i < NbOfStreams; i++)
                        {
                            VMRs[i] = videoOverlays[i].VMR;
                        }
                        // The size is cached before configuring, so if configuring fails, the same
                        // size is not retried until it changes.
                        clientRect = owner.ClientRectangle;
                        DXHelper.configureVMROutput(m_GraphBuilder, VMRs, owner);
                    }
                    catch { }
                }
            }
        }

        private IBaseFilter CreateFileSource( string fileName )
        {
            Guid OSFileSourceGuid = new Guid( "CEA8DEFF-0AF7-4DB9-9A38-FB3C3AEFC0DE" );
            IBaseFilter src = null;
            try
            {
                src = DXHelper.CreateFilter( OSFileSourceGuid );
            }
            catch ( COMException e )
            {
                // Only the class-not-registered COMException and FileNotFoundException fall
                // through to the runtime registration; every other exception propagates.
                if ( e.ErrorCode != unchecked((int)0x80040154) )
                    throw;
                // the filter is reported as unregistered when it is registered by not in the active graph registry
            }
            catch ( FileNotFoundException )
            { }
            catch
            {
                throw;
            }

            if ( src == null )
            {
                // Tried only when creation gave no filter; it may still return null.
                src = RegisterAviSplitter( OSFileSourceGuid ); // try to register the filter @ run time
            }

            if ( src != null )
            {
                // The source is added to the graph before the file is loaded into it.
                DsError.ThrowExceptionForHR( this.m_FilterGraph.AddFilter( src, "Source" ) );
                ( src as IFileSourceFilter ).Load( fileName, null );
            }
            return src;
        }

        private IBaseFilter RegisterAviSplitter( Guid guid )
        {
            string currentPath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
            // The script is expected next to the executing assembly.
            string path = currentPath + "\\registerOSAviSplitter.bat";
            Process RegisterPCom = new Process
            {
                StartInfo =
                         {
                             FileName = path,
                             UseShellExecute = false,
                             CreateNoWindow = true,
                             RedirectStandardOutput = true
                         }
            };

            RegisterPCom.Start();
            // Waits at most 10 seconds for the script, then a further 2 seconds before creating
            // the filter.
            RegisterPCom.WaitForExit( 10000 );
            RegisterPCom.Close();
            Thread.Sleep( 2000 ); /// let the system react after regsvr32 to see if the class is inserted in the rot tables
            return DXHelper.CreateFilterSafe( guid );
        }


        /// <summary>
        /// The event flag should only be created once, the first time so we can check for that and not create it 
        /// if this is not the first instance of the class and multiple overlays are being used
        /// </summary>
        /// <returns></returns>
        public bool StartEvent()
        {
            try
            {
                // The event starts unsignalled, so the new thread blocks in EventWait until Close
                // signals it.
                m_mre = new ManualResetEvent( false );
                t = new Thread( new ThreadStart( this.EventWait ) );
                t.Name = "Media Event Thread";
                t.Start();
                return true;
            }
            catch ( Exception e )
            {
                ErrorManager.Instance.HandleException( e, SwitchLevel.Error );
                this.Dispose();
                return false;
            }
        }

        private Thread t = null;
        private void EventWait()
        {
            for ( ; ; )
            {
                // Blocks with no timeout until the event is signalled.
                m_mre.WaitOne( -1, true );

                lock ( this )
                {
                    // Checked under the lock, so a Close that sets Exiting and signals makes the
                    // thread leave here.
                    if ( m_State == GraphState.Exiting )
                        break;

                    IntPtr lAddArg, lParam;
                    EventCode pLEvent;

                    // A timeout of zero drains the queued events without blocking; the loop ends
                    // at the first failure result.
                    int hr = m_mediaEvent.GetEvent( out pLEvent, out lAddArg, out lParam, 0 );
                    while ( hr >= 0 )
                    {
                        if ( pLEvent == EventCode.Complete )
                        {
                            // On playback completion the graph is stopped and rewound. Stop can
                            // take the lock again on this thread because Monitor locks are
                            // reentrant, and StopPlay handlers run while the lock is held.
                            this.Stop();
                            if(StopPlay != null)
                            {
                                StopPlay(this);
                            }
                        }
                        hr = m_mediaEvent.FreeEventParams( pLEvent, lAddArg, lParam );
                        DsError.ThrowExceptionForHR( hr );
                        hr = m_mediaEvent.GetEvent( out pLEvent, out lAddArg, out lParam, 0 );
                    }
                    // One specific failure code ends the thread quietly; any other failure result
                    // is thrown.
                    if ( hr == unchecked((int)0x80004004) )
                        break;
                    DsError.ThrowExceptionForHR( hr );
                }

            }
            // Cleared on exit.
            m_mre = null;
        }
    }
}

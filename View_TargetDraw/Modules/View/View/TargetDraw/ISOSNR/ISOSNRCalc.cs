/*
 * Builds 3D voxel grids of signal-to-noise ratio for each sensor beam type on a BackgroundWorker
 * and turns them into iso-surface drawing buffers. A public entry point packs the settings and
 * sensor types into a BGWArgument, and the worker then either reads antenna patterns and
 * recomputes everything, or only regenerates surfaces from grids it already holds. A full run
 * first fills an azimuth and an elevation plane (or loads a 3D elevation table) on helper threads.
 * It then derives the voxel grid from them on one, two or four threads and asks ISOSurface for a
 * surface per enabled drawing. Results are kept per sensor type in BeamList, progress and
 * completion are shown on the supplied progress bar, and helper threads report errors by adding
 * them to the shared intermediate results, which the coordinating method rethrows after joining.
 */
using SmartFrame.Modules.View.Beams3D;
using SmartFrame.App.Manager;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TargetDraw.BeamVis;
using SmartFrame.Modules.View.TargetDraw.ISOSNR;
using SmartFrame.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;

namespace SmartFrame.Modules.View.View.TargetDraw.ISOSNR
{
    /// <summary>
    /// Owns the background worker, the shared ISOSurface generator and the per-type result store;
    /// one calculation runs at a time, because both public entry points do nothing while the worker
    /// is busy.
    /// </summary>
    public class ISOSNRCalc
    {
        #region Member

        /// <summary>
        /// Bundle handed to RunWorkerAsync and unpacked by bgw_DoWork; CompleteCalculation selects
        /// the full read-and-compute path (true) or the surface-only path (false) for every type in
        /// SensorTypes.
        /// </summary>
        public class BGWArgument
        {
            public BGWArgument(ISOSNRSettings settings, bool completeCalculation, List<SensorBeamTypes> sensorTypes)
            {
                this.settings = settings;
                this.completeCalculation = completeCalculation;
                this.SensorTypes = sensorTypes;
            }

            private ISOSNRSettings settings = null;
            public ISOSNRSettings Settings
            {
                get { return settings; }
            }

            private bool completeCalculation = true;
            public bool CompleteCalculation
            {
                get { return completeCalculation; }
            }

            /// <summary>
            /// Iterated in order by bgw_DoWork; an empty list lets the worker finish at once
            /// without touching BeamList.
            /// </summary>
            public List<SensorBeamTypes> SensorTypes { get; set; }
        }

        /// <summary>
        /// Supplied by the caller; touched only from the progress and completion handlers, and set
        /// to null by Dispose.
        /// </summary>
        private App.Controls.SFProgressBar progressBar = null;

        /// <summary>
        /// Single worker for both kinds of calculation; its ReportProgress is also called from the
        /// helper threads and the worker is passed into GenerateSurface.
        /// </summary>
        private BackgroundWorker bgw = new BackgroundWorker();

        /// <summary>
        /// Maps each sensor type to one ISOSNRResultsForDrawing per entry of the settings' drawing
        /// list; only element 0's intermediate results (planes and voxels) are used, for every
        /// drawing of that type.
        /// </summary>
        private Dictionary<SensorBeamTypes, List<ISOSNRResultsForDrawing>> beamList = new Dictionary<SensorBeamTypes, List<ISOSNRResultsForDrawing>>();
        public Dictionary<SensorBeamTypes, List<ISOSNRResultsForDrawing>> BeamList { get { return beamList; } }

        /// <summary>
        /// One generator reused for every sensor type and drawing, called one drawing after another
        /// from the worker thread.
        /// </summary>
        private ISOSurface surfaceCalc = new ISOSurface();

        /// <summary>
        /// Source of built-in antenna patterns, used when neither a 3D elevation file nor PTU files
        /// are configured for a type.
        /// </summary>
        private AntennaDataPool antennaDataPool = new AntennaDataPool();

        /// <summary>
        /// Raised from bgw_RunWorkerCompleted with the worker as sender and its
        /// RunWorkerCompletedEventArgs, after the progress bar has been updated.
        /// </summary>
        public event EventHandler CalculationCompleted;        

        #endregion

        #region Methods

        /// <summary>
        /// Only wires up the worker; no calculation starts until one of the public Calculate
        /// methods is called.
        /// </summary>
        public ISOSNRCalc(App.Controls.SFProgressBar progressBar)
        {
            this.progressBar = progressBar;

            bgw.WorkerSupportsCancellation = true;
            bgw.WorkerReportsProgress = true;

            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            bgw.ProgressChanged += new ProgressChangedEventHandler(bgw_ProgressChanged);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
        }
        /// <summary>
        /// Asks the worker to cancel, waits a bounded time for it, then detaches the handlers,
        /// frees the surface and disposes every stored result.
        /// </summary>
        public virtual void Dispose()
        {
            if (bgw != null)
            {
                bgw.CancelAsync();
                // i is the remaining time budget in milliseconds: 1000, 970, ... 10, so at most 34
                // sleeps of 30 ms, about one second, before going on regardless of IsBusy.
                for (int i = 1000; i > 0 && bgw.IsBusy; i = i - 30)
                    System.Threading.Thread.Sleep(30);

                // Removing with fresh delegate instances works because delegates compare equal by
                // target and method.
                bgw.DoWork -= new DoWorkEventHandler(bgw_DoWork);
                bgw.ProgressChanged -= new ProgressChangedEventHandler(bgw_ProgressChanged);
                bgw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);

                bgw.Dispose();
                bgw = null;
            }
            if (surfaceCalc != null)
            {
                surfaceCalc.DeleteSurface();
                surfaceCalc = null;
            }
            // Disposes the results but leaves the BeamList entries in place.
            ReleaseObjects();
            this.antennaDataPool = null;
            this.progressBar = null;
        }

        #region Event-Handler

        /// <summary>
        /// Runs on the worker thread. Each per-type method catches its own exceptions and reports
        /// them through ErrorManager, so a failure for one sensor type does not stop the remaining
        /// ones.
        /// </summary>
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            BGWArgument argument = e.Argument as BGWArgument;

            // Anything other than a BGWArgument ends the run immediately, which still raises
            // RunWorkerCompleted.
            if (argument == null)
                return;

            foreach (var sensorType in argument.SensorTypes)
            {
                if (argument.CompleteCalculation)
                {
                    ReadFilesAndCalculateISOSNR(argument.Settings, sensorType);
                }
                else
                {
                    CalculateISOSNR(argument.Settings, sensorType);
                }
            }
        }
        /// <summary>
        /// Runs on the thread that started the worker. Negative values are phase codes rather than
        /// percentages: -1 and -2 are reported by this class before the plane and voxel passes, and
        /// -3 selects the triangle text; GenerateSurface receives the worker as well.
        /// </summary>
        private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar.ForeColor = System.Drawing.Color.YellowGreen;
            if (e.ProgressPercentage == -1)
            {
                this.progressBar.Text = "Create Planes";
            }
            else if (e.ProgressPercentage == -2)
            {
                this.progressBar.Text = "Create Voxels";
            }
            else if (e.ProgressPercentage == -3)
            {
                this.progressBar.Text = "Create Triangles";
            }
            else if (e.ProgressPercentage != this.progressBar.Value && e.ProgressPercentage % 5 == 0)
            {
                this.progressBar.Value = e.ProgressPercentage;
            }
        }
        /// <summary>
        /// Always forces the bar to 100 and replaces the phase label with the final state before
        /// notifying listeners.
        /// </summary>
        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.progressBar.Value = 100;

            if (e.Cancelled)
            {
                this.progressBar.Text = "Cancelled!";
                this.progressBar.ForeColor = System.Drawing.Color.PaleGoldenrod;
            }
            else
            {
                this.progressBar.ForeColor = System.Drawing.Color.YellowGreen;
                this.progressBar.Text = "Completed!";
            }

            this.progressBar.Invalidate();
			
			if (CalculationCompleted != null)
                CalculationCompleted(sender, e);
        }

        #endregion

        /// <summary>
        /// Creates a new surface and voxel array.
        /// </summary>
        /// <param name="settings">ISOSNRSettings</param>
        /// <param name="sensorTypes">Beamtypes</param>
        public void ReadFilesAndCalculateISOSNR(ISOSNRSettings settings, List<SensorBeamTypes> sensorTypes)
        {
            // A request made while the worker is still running is dropped without notice; a caller
            // that needs it has to wait for CalculationCompleted and ask again.
            if (!bgw.IsBusy)
            {
                bgw.RunWorkerAsync(new BGWArgument(settings, true, sensorTypes));
            }
        }
        /// <summary>
        /// Full pipeline for one sensor type on the worker thread: dispose old results, build new
        /// result objects, fill the angle planes, fill the voxel grid, generate a surface per
        /// enabled drawing, then store and log. Each phase joins all its threads before the next
        /// starts, because voxels read the planes and surfaces read the voxels.
        /// </summary>
        private void ReadFilesAndCalculateISOSNR(ISOSNRSettings settings, SensorBeamTypes sensorType)
        {
            List<ISOSNRResultsForDrawing> resultList = null;
            try
            {
                int nrOfDrawings = settings.DrawingSettingsList.Count;
                // Checked first because every later step indexes resultList[0].
                if (nrOfDrawings == 0)
                    throw new Exception("Drawing list is empty. Calculation canceled!");

                Stopwatch calculationTime = new Stopwatch();
                calculationTime.Start();

                // Old results for this type are disposed and removed before rebuilding, so a later
                // failure leaves no entry for the type in BeamList rather than a stale one.
                if (beamList.ContainsKey(sensorType))
                {
                    resultList = beamList[sensorType];
                    foreach (var res in resultList)
                        res.Dispose();
                    resultList.Clear();
                    beamList.Remove(sensorType);
                }

                resultList = new List<ISOSNRResultsForDrawing>();
                for (int i = 0; i < nrOfDrawings; i++)
                    resultList.Add(new ISOSNRResultsForDrawing(settings, sensorType, i));
                // Helper threads append to this list; clearing it first keeps errors from an
                // earlier run from being rethrown.
                resultList[0].IntermediateResults.LoggedExceptions.Clear();

                List<Thread> threadList = new List<Thread>();
                // Plane source priority: a 3D elevation file, then PTU files for both planes, then
                // an azimuth PTU file with a fixed three-point elevation pattern, then built-in
                // antenna data. Each option only queues threads; they run in the next step.
                if (resultList[0].IntermediateResults.Uses3DElevationFile)
                {
                    threadList.Add(new Thread(() => LoadElevation3DFile(sensorType, resultList[0].IntermediateResults)));
                }
                else if (settings.PTUFiles.ContainsKey(sensorType)
                    && settings.PTUFiles[sensorType].AzimuthFiles.Count > 0
                    && settings.PTUFiles[sensorType].ElevationFiles.Count > 0)
                {
                    // The two planes fill separate arrays and separate lateral bounds, so they are
                    // computed on two threads side by side.
                    threadList.Add(new Thread(() => CalculatePlaneValues(sensorType, resultList[0].IntermediateResults,false)));
                    threadList.Add(new Thread(() => CalculatePlaneValues(sensorType, resultList[0].IntermediateResults,true)));
                }
                else if (settings.PTUFiles.ContainsKey(sensorType)
                    && settings.PTUFiles[sensorType].AzimuthFiles.Count > 0
                    && settings.PTUFiles[sensorType].ElevationFiles.Count == 0)
                {
                    threadList.Add(new Thread(() => CalculatePlaneValues(sensorType, resultList[0].IntermediateResults, false)));
                    // Without elevation files the elevation pattern is three angles, -1, 0 and 1
                    // degrees, all with level 0.
                    threadList.Add(new Thread(() => CalculatePlaneValues(new float[]{-1,0,1},
                                                                         new float[]{0,0,0},
                                                                         resultList[0].IntermediateResults, true)));
                }
                else
                {
                    SensorBeamTypes tempSensorType = sensorType;
                    // A type whose name contains "plus" reuses the antenna data of the type named
                    // without it; Enum.Parse throws if no such member exists, which ends in the
                    // catch below.
                    if (sensorType.ToString().Contains("plus"))
                        tempSensorType = (SensorBeamTypes)Enum.Parse(typeof(SensorBeamTypes), sensorType.ToString().Replace("plus", ""));

                    // If GetAntennaData returns false no thread is queued, so the plane pass below
                    // runs with an empty list.
                    if (antennaDataPool.GetAntennaData(tempSensorType))
                    {
                        threadList.Add(new Thread(() => CalculatePlaneValues(antennaDataPool.DataPool[tempSensorType].AnglesAzimuth,
                                                                            antennaDataPool.DataPool[tempSensorType].LevelsAzimuth,
                                                                            resultList[0].IntermediateResults, false)));
                        threadList.Add(new Thread(() => CalculatePlaneValues(antennaDataPool.DataPool[tempSensorType].AnglesElevation,
                                                                            antennaDataPool.DataPool[tempSensorType].LevelsElevation,
                                                                            resultList[0].IntermediateResults, true)));
                    }
                }
                    

                // -1 makes the progress bar show the plane phase text.
                bgw.ReportProgress(-1);
                RunAndWaitForThreads(threadList);

                // Only the first logged exception is rethrown; any others are dropped with it.
                if (resultList[0].IntermediateResults.LoggedExceptions.Count > 0)
                    throw resultList[0].IntermediateResults.LoggedExceptions[0];

                // The voxel array is sized from the index bounds the plane pass has just found, so
                // it must come after the join.
                resultList[0].IntermediateResults.CreateVoxelArray();
                resultList[0].InitializeSlicePlaneDrawing();

                threadList.Clear();
                // Core count rule: 0 means Environment.ProcessorCount, 3 or anything above 4
                // becomes 4, and 1 and 2 stay. The value chosen for 0 is not clamped, but any
                // count other than 1 or 2 still yields four voxel threads below. Example: setting
                // 0 on an 8-core machine keeps 8 here, runs four voxel threads, and passes 8 to
                // GenerateSurface and the log.
                int noOfCalculatingCores = settings.NoOfCalculatingCores;
                if (settings.NoOfCalculatingCores == 0)
                    noOfCalculatingCores = Environment.ProcessorCount;
                else if (settings.NoOfCalculatingCores == 3 || noOfCalculatingCores > 4)
                    noOfCalculatingCores = 4;

                // Quadrant codes tell CalculateVoxelValues which part of the Y/Z cross-section to
                // fill: -1 is the whole grid, 12 and 34 split it into two halves along Z, and 1 to
                // 4 into four quarters, so the threads write disjoint voxel ranges.
                if (noOfCalculatingCores == 1)
                {
                    threadList.Add(new Thread(() => CalculateVoxelValues(resultList[0].IntermediateResults, -1)));
                }
                else if (noOfCalculatingCores == 2)
                {
                    threadList.Add(new Thread(() => CalculateVoxelValues(resultList[0].IntermediateResults, 12)));
                    threadList.Add(new Thread(() => CalculateVoxelValues(resultList[0].IntermediateResults, 34)));
                }
                else
                {
                    threadList.Add(new Thread(() => CalculateVoxelValues(resultList[0].IntermediateResults, 1)));
                    threadList.Add(new Thread(() => CalculateVoxelValues(resultList[0].IntermediateResults, 2)));
                    threadList.Add(new Thread(() => CalculateVoxelValues(resultList[0].IntermediateResults, 3)));
                    threadList.Add(new Thread(() => CalculateVoxelValues(resultList[0].IntermediateResults, 4)));
                }
                
                // -2 switches the bar text to the voxel phase.
                bgw.ReportProgress(-2);
                RunAndWaitForThreads(threadList);

                if (resultList[0].IntermediateResults.LoggedExceptions.Count > 0)
                    throw resultList[0].IntermediateResults.LoggedExceptions[0];

                // Every enabled drawing reuses the voxel grid of element 0 and differs only in the
                // SNR level at which its surface is cut; disabled drawings get no surface.
                for (int i = 0; i < nrOfDrawings; i++)
                {
                    if (resultList[i].DrawingSettings.DoDraw == true)
                    {
                        surfaceCalc.GenerateSurface(resultList[0].IntermediateResults, resultList[i].DrawingSettings.DrawSurfaceAtSNR,
                                                    bgw, noOfCalculatingCores);
                        surfaceCalc.GenerateDrawingBuffer(resultList[0].IntermediateResults, resultList[i]);
                    }
                }

                // Added only after all phases succeed; Add cannot collide because the key was
                // removed above.
                beamList.Add(sensorType, resultList);

                calculationTime.Stop();

                string message = string.Empty;
                // The wording depends on the application level; both variants report the cell
                // size, voxel count, elapsed seconds with two decimals and the core count.
                if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == App.Settings.Module.App.SFAppType.Config)
                {
                    message = string.Format("3D-Mesh calculation for {0} ({1}|{2}|{3}|{4}dB@{5}m), created {6} voxels and {7} triangles in {8} s using {9} cores", 
                        Brand.Translate(sensorType.ToString()), 
                        settings.CommonCellSize, settings.CommonCellSize, settings.CommonCellSize, 
                        resultList[0].CalculationSettings.SNRAtRange, resultList[0].CalculationSettings.RangeAtSNR,
                        resultList[0].IntermediateResults.Voxels.Length, resultList[0].NrTriangles, 
                        calculationTime.Elapsed.TotalSeconds.ToString("F2"), noOfCalculatingCores);
                }
                else
                {
                    message = string.Format("3D calculation for {0} (Cellsize: {1}m), created {2} voxels in {3} s using {4} cores", 
                        Brand.Translate(sensorType.ToString()), settings.CommonCellSize, resultList[0].IntermediateResults.Voxels.Length,
                        calculationTime.Elapsed.TotalSeconds.ToString("F2"), noOfCalculatingCores);
                }
                LogFileManager.Instance.WriteToLogFile(message, SwitchLevel.Warning);
                LogFileManager.Instance.WriteAcknowledgeLine(false);
            }
            catch (Exception ex)
            {
                // Results built in this run are disposed, and nothing for this type is added to
                // BeamList.
                if (resultList != null)
                {
                    foreach (var res in resultList)
                        res.Dispose();
                }

                // Out of memory drops every stored result of every sensor type and forces a full
                // collection of all generations before reporting, so a retry starts with that
                // memory released.
                if (ex is OutOfMemoryException)
                {
                    foreach (List<ISOSNRResultsForDrawing> resultLists in beamList.Values)
                        foreach (var res in resultLists)
                            res.Dispose();

                    beamList.Clear();
                    GC.Collect(2, GCCollectionMode.Forced);
                    ErrorManager.Instance.HandleException("The system memory got low during beam calculation. Please try again.", ex, SwitchLevel.Error, true);
                }
                else
                {
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                }
            }
        }
        /// <summary>
        /// Recalculates a given ISOSNR result with new draw settings.
        /// </summary>
        /// <param name="settings">ISOSNRSettings</param>
        public void CalculateISOSNR(ISOSNRSettings settings)
        {
            // Surface-only request for every sensor type already in BeamList; like the full
            // request it is dropped while the worker is busy, and with an empty BeamList the
            // worker completes at once.
            if (!bgw.IsBusy)
            {
                bgw.RunWorkerAsync(new BGWArgument(settings, false, this.beamList.Keys.ToList()));
            }
        }
        /// <summary>
        /// Regenerates surfaces from stored voxel grids when the stored result count matches the
        /// drawing list; otherwise falls back to the full pipeline, which disposes and rebuilds the
        /// type. Surfaces here use Environment.ProcessorCount rather than the configured core
        /// count, and the drawing settings come from the passed settings, not from the stored
        /// results.
        /// </summary>
        private void CalculateISOSNR(ISOSNRSettings settings, SensorBeamTypes sensorType)
        {
            try
            {
                if (!beamList.ContainsKey(sensorType)
                    || beamList[sensorType].Count == 0
                    || beamList[sensorType].Count != settings.DrawingSettingsList.Count)
                    ReadFilesAndCalculateISOSNR(settings, sensorType);
                else
                {
                    for (int i = 0; i < settings.DrawingSettingsList.Count; i++)
                    {
                        if (settings.DrawingSettingsList[i].DoDraw == true)
                        {
                            surfaceCalc.GenerateSurface(beamList[sensorType][0].IntermediateResults,
                                                        settings.DrawingSettingsList[i].DrawSurfaceAtSNR,
                                                        bgw, Environment.ProcessorCount);
                            surfaceCalc.GenerateDrawingBuffer(beamList[sensorType][0].IntermediateResults,
                                                              beamList[sensorType][i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }
        }

        /// <summary>
        /// All threads are started before any is joined so they run concurrently; the call blocks
        /// the worker thread until every one has finished, and an empty list returns immediately.
        /// </summary>
        private void RunAndWaitForThreads(List<Thread> threadList)
        {
            for (int i = 0; i < threadList.Count; i++)
                threadList[i].Start();

            for (int i = 0; i < threadList.Count; i++)
                threadList[i].Join();
        }

        /// <summary>
        /// Fills the voxels of one quadrant from the two plane arrays. Voxel indices i, j, k are
        /// offsets from the first X, Y and Z grid indices that passed the SNR test, while the plane
        /// arrays use absolute grid indices. Exceptions go into the intermediate results rather
        /// than being thrown, because this runs on a plain thread.
        /// </summary>
        private void CalculateVoxelValues(ISOSNRIntermediateResults intermedResults, int quadrant)
        {
            try
            {
                if (intermedResults.Uses3DElevationFile)
                {
                    CalculateVoxelValues3DElevation(intermedResults, quadrant);
                    return;
                }

                int iStart = 0, iMax = 0, jStart = 0, jEnd = 0, kStart = 0, kEnd = 0;
                iStart = 0;
                // Number of X cells between the first and last passing index, inclusive; e.g.
                // first 3 and last 10 give 8.
                iMax = intermedResults.LastXIndexOverMinSNR - intermedResults.FirstXIndexOverMinSNR + 1;
                // yZero and zZero are the grid indices of the y = 0 and z = 0 lines, by integer
                // division; e.g. 201 values give 100.
                int yZero = intermedResults.NrValuesY / 2;
                int zZero = intermedResults.NrValuesZ / 2;
                switch (quadrant)
                {
                    case -1:
                        jStart = 0;
                        jEnd = intermedResults.LastYIndexOverMinSNR - intermedResults.FirstYIndexOverMinSNR + 1;
                        kStart = 0;
                        kEnd = intermedResults.LastZIndexOverMinSNR - intermedResults.FirstZIndexOverMinSNR + 1;
                        break;
                    // Cases 1 and 4 cover local j from the local index of yZero to the end, cases
                    // 2 and 3 the j below it; cases 1 and 2 take z at or above zero, 3 and 4
                    // below. Example: first Y 8, last Y 14, yZero 10 give j 2..6 for case 1 and j
                    // 0..1 for case 2.
                    case 1:
                        jStart = yZero - intermedResults.FirstYIndexOverMinSNR;
                        jEnd = jStart + intermedResults.LastYIndexOverMinSNR - yZero + 1;
                        kStart = zZero - intermedResults.FirstZIndexOverMinSNR;
                        kEnd = kStart + intermedResults.LastZIndexOverMinSNR - zZero + 1;
                        break;
                    case 2:
                        jStart = 0;
                        jEnd = yZero - intermedResults.FirstYIndexOverMinSNR;
                        kStart = zZero - intermedResults.FirstZIndexOverMinSNR;
                        kEnd = kStart + intermedResults.LastZIndexOverMinSNR - zZero + 1;
                        break;
                    case 3:
                        jStart = 0;
                        jEnd = yZero - intermedResults.FirstYIndexOverMinSNR;
                        kStart = 0;
                        kEnd = zZero - intermedResults.FirstZIndexOverMinSNR;
                        break;
                    case 4:
                        jStart = yZero - intermedResults.FirstYIndexOverMinSNR;
                        jEnd = jStart + intermedResults.LastYIndexOverMinSNR - yZero + 1;
                        kStart = 0;
                        kEnd = zZero - intermedResults.FirstZIndexOverMinSNR;
                        break;
                    case 12:
                        jStart = 0;
                        jEnd = intermedResults.LastYIndexOverMinSNR - intermedResults.FirstYIndexOverMinSNR + 1;
                        kStart = zZero - intermedResults.FirstZIndexOverMinSNR;
                        kEnd = kStart + intermedResults.LastZIndexOverMinSNR - zZero + 1;
                        break;
                    case 34:
                        jStart = 0;
                        jEnd = intermedResults.LastYIndexOverMinSNR - intermedResults.FirstYIndexOverMinSNR + 1;
                        kStart = 0;
                        kEnd = zZero - intermedResults.FirstZIndexOverMinSNR;
                        break;
                    default:
                        return;
                }

                // When the passing range lies wholly on the positive side the start is negative,
                // and clamping to 0 keeps the loop inside the array. An empty range, e.g. no
                // passing cell below zero for case 3, returns without writing.
                if (jStart < 0) jStart = 0;
                if (kStart < 0) kStart = 0;
                if (iStart >= iMax || jStart >= jEnd || kStart >= kEnd)
                    return;
                float cellSizeX = intermedResults.Settings.CommonCellSize;
                float cellSizeY = intermedResults.Settings.CommonCellSize;
                float cellSizeZ = intermedResults.Settings.CommonCellSize;
                float yZeroOffset = yZero * cellSizeY;
                float zZeroOffset = zZero * cellSizeZ;
                // MaxRange^4 scales the 1/r^4 falloff so that a level product of 1 at MaxRange
                // gives 0 dB.
                float maxRangePowerFour = (float)Math.Pow(intermedResults.MaxRange, 4);

                for (int i = iStart; i < iMax; i++)
                {
                    // Percent of X rows done by this thread; several threads report at the same
                    // time.
                    bgw.ReportProgress(((i - iStart) * 100) / (iMax - iStart));
                    int index_x = i + intermedResults.FirstXIndexOverMinSNR;
                    float coord_x = index_x * cellSizeX;
                    for (int j = jStart; j < jEnd; j++)
                    {
                        int index_y = j + intermedResults.FirstYIndexOverMinSNR;
                        float coord_y = index_y * cellSizeY - yZeroOffset;
                        for (int k = kStart; k < kEnd; k++)
                        {
                            int index_z = k + intermedResults.FirstZIndexOverMinSNR;
                            float coord_z = index_z * cellSizeZ - zZeroOffset;

                            // The voxel level is the product of the azimuth level at (x, y) and
                            // the elevation level at (x, z), so the two planes are combined as
                            // independent factors.
                            double levelProduct = intermedResults.ValuesAzimuthPlane[index_x, index_y] *
                                                  intermedResults.ValuesElevationPlane[index_x, index_z];
                            
                            // A zero or negative product has no logarithm, so the voxel is set to
                            // 0.
                            if (levelProduct > 0)
                            {
                                double range = Math.Sqrt(coord_x * coord_x + coord_y * coord_y + coord_z * coord_z);
                                // SNR in dB = 10 log10(MaxRange^4 * product / r^4). Example:
                                // product 1 at half of MaxRange gives 10 log10(16) ≈ 12.04 dB; at
                                // the origin r is 0, the result is infinite and is stored as 0.
                                double tempVoxelValue = 10 * Math.Log10(maxRangePowerFour * levelProduct / Math.Pow(range, 4));
                                intermedResults.Voxels[i, j, k] 
                                    = (float)((double.IsInfinity(tempVoxelValue) || double.IsNaN(tempVoxelValue)) ? 0 : tempVoxelValue);
                            }
                            else
                                intermedResults.Voxels[i, j, k] = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                intermedResults.LoggedExceptions.Add(ex);
            }
        }
        /// <summary>
        /// Reads the 3D elevation table from the first azimuth PTU file name and, on success, sets
        /// the voxel bounds before publishing the reader to the intermediate results; a false
        /// return leaves both untouched. Errors are logged, not thrown.
        /// </summary>
        private void LoadElevation3DFile(SensorBeamTypes sensorType, ISOSNRIntermediateResults intermedResults)
        {
            try
            {
                Elevation3DFileReader elevation3DFileReader = new Elevation3DFileReader();
                if (elevation3DFileReader.ReadPTUFile(intermedResults.Settings.PTUFiles[sensorType].AzimuthFiles[0]))
                {
                    CalculateVoxelCounts(elevation3DFileReader, intermedResults);
                    intermedResults.Elevation3DFileReader = elevation3DFileReader;
                }
            }
            catch (Exception ex)
            {
                intermedResults.LoggedExceptions.Add(ex);
            }
        }
        private void CalculateVoxelCounts(Elevation3DFileReader elevation3DFileReader, ISOSNRIntermediateResults intermedResults)
        {
            intermedResults.FirstXIndexOverMinSNR = 0;
            // X starts at 0 and ends one cell past MaxRange; e.g. MaxRange 100 and cell size 1
            // give indices 0 to 101.
            intermedResults.LastXIndexOverMinSNR = (int)(intermedResults.MaxRange / intermedResults.Settings.CommonCellSize) + 1;

            CalculateVoxelCount(elevation3DFileReader.AzimuthAngles, intermedResults, false);
            CalculateVoxelCount(elevation3DFileReader.ElevationAngles, intermedResults, true);
        }
        /// <summary>
        /// Bounds the lateral extent from the angle span at MaxRange: sin(angle) * MaxRange in
        /// cells, widened by one cell each side. Example: angles -30 to 30, MaxRange 100, cell size
        /// 1 give -50 and 50, so indices -51 to 51. These indices are signed, unlike the ones found
        /// by the plane pass.
        /// </summary>
        private void CalculateVoxelCount(List<float> angleList, ISOSNRIntermediateResults intermedResults, bool elevation)
        {
            float minAngle = angleList.Min();
            float maxAngle = angleList.Max();

            double minLevel = Math.Sin(minAngle * Math.PI / 180) * intermedResults.MaxRange;
            double maxLevel = Math.Sin(maxAngle * Math.PI / 180) * intermedResults.MaxRange;

            int firstIndex = (int)(minLevel / intermedResults.Settings.CommonCellSize) - 1;
            int lastIndex = (int)(maxLevel / intermedResults.Settings.CommonCellSize) + 1;

            if (elevation)
            {
                intermedResults.FirstZIndexOverMinSNR = firstIndex;
                intermedResults.LastZIndexOverMinSNR = lastIndex;
            }
            else
            {
                intermedResults.FirstYIndexOverMinSNR = firstIndex;
                intermedResults.LastYIndexOverMinSNR = lastIndex;
            }
        }
        /// <summary>
        /// 3D-table variant of the voxel pass. Here j and k are signed grid indices with y = j *
        /// cellSize and z = k * cellSize, and the voxel array is addressed by subtracting the first
        /// indices. Each grid point is turned into an azimuth and an elevation, and points outside
        /// the table's angle span get 0.
        /// </summary>
        private void CalculateVoxelValues3DElevation(ISOSNRIntermediateResults intermedResults, int quadrant)
        {
            int iStart = 0, iMax = 0, jStart = 0, jEnd = 0, kStart = 0, kEnd = 0;
            iStart = 0;
            iMax = intermedResults.LastXIndexOverMinSNR - intermedResults.FirstXIndexOverMinSNR + 1;
            switch (quadrant)
            {
                case -1:
                    jStart = intermedResults.FirstYIndexOverMinSNR;
                    jEnd = intermedResults.LastYIndexOverMinSNR + 1;
                    kStart = intermedResults.FirstZIndexOverMinSNR;
                    kEnd = intermedResults.LastZIndexOverMinSNR + 1;
                    break;
                // Quadrants split at index 0 with exclusive ends, so the y = 0 and z = 0 rows
                // belong to the non-negative halves: 1 takes negative y and z, 2 non-negative y
                // with negative z, 3 negative y with non-negative z, 4 both non-negative; 12 and
                // 34 take the whole y range with negative or non-negative z.
                case 1:
                    jStart = intermedResults.FirstYIndexOverMinSNR;
                    jEnd = 0;
                    kStart = intermedResults.FirstZIndexOverMinSNR;
                    kEnd = 0;
                    break;
                case 2:
                    jStart = 0;
                    jEnd = intermedResults.LastYIndexOverMinSNR + 1;
                    kStart = intermedResults.FirstZIndexOverMinSNR;
                    kEnd = 0;
                    break;
                case 3:
                    jStart = intermedResults.FirstYIndexOverMinSNR;
                    jEnd = 0;
                    kStart = 0;
                    kEnd = intermedResults.LastZIndexOverMinSNR + 1;
                    break;
                case 4:
                    jStart = 0;
                    jEnd = intermedResults.LastYIndexOverMinSNR + 1;
                    kStart = 0;
                    kEnd = intermedResults.LastZIndexOverMinSNR + 1;
                    break;
                case 12:
                    jStart = intermedResults.FirstYIndexOverMinSNR;
                    jEnd = intermedResults.LastYIndexOverMinSNR + 1;
                    kStart = intermedResults.FirstZIndexOverMinSNR;
                    kEnd = 0;
                    break;
                case 34:
                    jStart = intermedResults.FirstYIndexOverMinSNR;
                    jEnd = intermedResults.LastYIndexOverMinSNR + 1;
                    kStart = 0;
                    kEnd = intermedResults.LastZIndexOverMinSNR + 1;
                    break;
                default:
                    return;
            }

            float maxRangePowerFour = (float)Math.Pow(intermedResults.MaxRange, 4);
            float cellSize = intermedResults.Settings.CommonCellSize;
            double minAzimuth = intermedResults.Elevation3DFileReader.AzimuthAngles.Min();
            double maxAzimuth = intermedResults.Elevation3DFileReader.AzimuthAngles.Max();
            double minElevation = intermedResults.Elevation3DFileReader.ElevationAngles.Min();
            double maxElevation = intermedResults.Elevation3DFileReader.ElevationAngles.Max();
            // Mean spacing of the table angles, which GetAngleIndex uses to guess where to start
            // searching; e.g. 61 azimuths from -30 to 30 give 1 degree.
            double averageAzimuthStep = (maxAzimuth - minAzimuth) / (intermedResults.Elevation3DFileReader.AzimuthAngles.Count - 1);
            double averageElevationStep = (maxElevation - minElevation) / (intermedResults.Elevation3DFileReader.ElevationAngles.Count - 1);

            for (int i = iStart; i < iMax; i++)
            {
                bgw.ReportProgress(((i - iStart) * 100) / (iMax - iStart));
                float coord_x = i * cellSize;
                for (int j = jStart; j < jEnd; j++)
                {
                    float coord_y = j * cellSize;
                    for (int k = kStart; k < kEnd; k++)
                    {
                        float coord_z = k * cellSize;

                        // Azimuth comes from the x-y projection and elevation from the x-z
                        // projection, each in degrees.
                        double azimuth = Math.Atan2(coord_y, coord_x) * 180 / Math.PI;
                        double elevation = Math.Atan2(coord_z, coord_x) * 180 / Math.PI;
                        if (intermedResults.FlipAzimuth)
                            azimuth *= -1;
                        if (intermedResults.FlipElevation)
                            elevation *= -1;

                        int index_x = i - intermedResults.FirstXIndexOverMinSNR;
                        int index_y = j - intermedResults.FirstYIndexOverMinSNR;
                        int index_z = k - intermedResults.FirstZIndexOverMinSNR;

                        double levelProduct;
                        // Outside the table span there is nothing to interpolate, so the voxel is
                        // zeroed.
                        if (azimuth < minAzimuth || azimuth > maxAzimuth
                            || elevation < minElevation || elevation > maxElevation)
                        {
                            intermedResults.Voxels[index_x, index_y, index_z] = 0;
                        }
                        else if (GetLevelOf3DElevation(coord_x, azimuth, elevation,
                                                       intermedResults,
                                                       out levelProduct,
                                                       averageAzimuthStep, averageElevationStep)
                                                       && levelProduct > 0)
                        {
                            double range = Math.Sqrt(coord_x * coord_x + coord_y * coord_y + coord_z * coord_z);
                            // Same dB formula as the plane-based pass, with the interpolated table
                            // level in place of the plane product.
                            double tempVoxelValue = 10 * Math.Log10(maxRangePowerFour * levelProduct / Math.Pow(range, 4));
                            intermedResults.Voxels[index_x, index_y, index_z]
                                = (float)((double.IsInfinity(tempVoxelValue) || double.IsNaN(tempVoxelValue)) ? 0 : tempVoxelValue);
                        }
                        else
                            intermedResults.Voxels[index_x, index_y, index_z] = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Bilinear interpolation in the azimuth by elevation level table. Returns false, with
        /// level left at 0, when either index has no next neighbour. Example: azimuths 0, 2, 4 and
        /// azimuth 3 give index 1 and weight 0.5 between entries 1 and 2.
        /// </summary>
        private bool GetLevelOf3DElevation(float x, double azimuth, double elevation,
                                           ISOSNRIntermediateResults intermedResults,
                                           out double level,
                                           double averageAzimuthStep, double averageElevationStep)
        {
            level = 0;

            List<float> azimuths = intermedResults.Elevation3DFileReader.AzimuthAngles;
            List<float> elevations = intermedResults.Elevation3DFileReader.ElevationAngles;
            List<List<double>> levels = intermedResults.Elevation3DFileReader.Levels;

            int index_azimuth = GetAngleIndex(azimuth, azimuths, averageAzimuthStep);
            int index_elevation = GetAngleIndex(elevation, elevations, averageElevationStep);

            if (index_azimuth + 1 >= levels.Count || index_elevation + 1 >= levels[0].Count)
                return false;

            double fractionalPart_azimuth = (azimuth - azimuths[index_azimuth]) / (azimuths[index_azimuth + 1] - azimuths[index_azimuth]);
            double fractionalPart_elevation = (elevation - elevations[index_elevation]) / (elevations[index_elevation + 1] - elevations[index_elevation]);

            level = (1 - fractionalPart_azimuth) * (1 - fractionalPart_elevation) * levels[index_azimuth][index_elevation]
                  + fractionalPart_azimuth * (1 - fractionalPart_elevation) * levels[index_azimuth + 1][index_elevation]
                  + (1 - fractionalPart_azimuth) * fractionalPart_elevation * levels[index_azimuth][index_elevation + 1]
                  + fractionalPart_azimuth * fractionalPart_elevation * levels[index_azimuth + 1][index_elevation + 1];

            return true;
        }
        /// <summary>
        /// Finds the table interval [angles[i], angles[i+1]) that holds the angle. The estimate
        /// from the mean step is moved back three entries to allow for uneven spacing, then a
        /// forward scan finds the interval. Example: steps of 1 from 0 and angle 5.5 give estimate
        /// 5, a scan from 2 and result 5. An angle equal to the last entry matches no interval and
        /// the scan ends at Count - 1.
        /// </summary>
        private int GetAngleIndex(double angle, List<float> angles, double averageAngleStep)
        {
            int index = (int)((angle - angles.First()) / averageAngleStep);      // determine possible searching area
            if (index > 2)
                index -= 3;
            else
                index = 0;
            while (index < angles.Count - 1)
            {
                if (angle >= angles[index] && angle < angles[index + 1])
                    break;
                index++;
            }
            return index;
        }

        /// <summary>
        /// Calculate the azimuth and elevation aspect for all points in the azimuth-elevation planes.
        /// e.g.; Elevation - Y = 0 plane (y = 0, x,z = [xMin, xMax])
        /// </summary>
        /// <param name="elevation">True: Calculates the elevation plane, False: Calculates the azimuth plane</param>
        public void CalculatePlaneValues(SensorBeamTypes sensorType, ISOSNRIntermediateResults intermedResults, bool elevation)
        {
            // Builds a PTU table from the configured azimuth or elevation files with the matching
            // correction and passes its angles and levels on; a false CreatePTUTable leaves the
            // plane unfilled and its Set flag unchanged. Errors are logged for the coordinating
            // thread.
            try
            {
                PTUFileReader ptuFileReader = new PTUFileReader(elevation ? intermedResults.Settings.PTUFiles[sensorType].ElevationFiles
                                                                          : intermedResults.Settings.PTUFiles[sensorType].AzimuthFiles);
                if (ptuFileReader.CreatePTUTable(elevation ? intermedResults.Settings.PTUFiles[sensorType].ElevationCorrection
                                                           : intermedResults.Settings.PTUFiles[sensorType].AzimuthCorrection))
                {
                    CalculatePlaneValues(ptuFileReader.Angles, ptuFileReader.Levels, intermedResults, elevation);
                }
            }
            catch (Exception ex)
            {
                intermedResults.LoggedExceptions.Add(ex);
            }
        }
        /// <summary>
        /// Calculate the azimuth and elevation aspect for all points in the azimuth-elevation planes.
        /// e.g.; Elevation - Y = 0 plane (y = 0, x,z = [xMin, xMax])
        /// </summary>
        /// <param name="valueFile">File containing the angle and SNR level pairs</param>
        /// <param name="elevation">True: Calculates the elevation plane, False: Calculates the azimuth plane</param>
        public void CalculatePlaneValues(string valueFile, ISOSNRIntermediateResults intermedResults, bool elevation)
        {
            // Same route for a plain text file of angle-level pairs.
            try
            {
                float[] angles, levels;
                ReadAngleLevelPairs(valueFile, out angles, out levels);
                CalculatePlaneValues(angles, levels, intermedResults, elevation);
            }
            catch (Exception ex)
            {
                intermedResults.LoggedExceptions.Add(ex);
            }
        }
        /// <summary>
        /// Fills one plane, azimuth (x by y) or elevation (x by z), with linear pattern levels per
        /// cell, and records the lateral index range and the X range of cells whose SNR passes the
        /// threshold. The two calls for a type run side by side and both widen the same X bounds,
        /// while the lateral bounds go to Y or Z.
        /// </summary>
        private void CalculatePlaneValues(float[] angles, float[] levels, ISOSNRIntermediateResults intermedResults, bool elevation)
        {
            if (!intermedResults.Settings.SkipNormalization)
                SmartFrame.Modules.View.TargetDraw.BeamVis.Util.NormalizeLevels(levels);
            // levelsUniform is indexed by whole degrees shifted by 90, as GetLevelAtAngle reads
            // it; levels keeps the original samples.
            float[] levelsUniform = SmartFrame.Modules.View.TargetDraw.BeamVis.Util.UniformizeLevels(angles, levels);
            SmartFrame.Modules.View.TargetDraw.BeamVis.Util.InvertLogLevels(levelsUniform);        // InvertLogLevels is necessary, because clipping affects the centre more than the edge, thus it needs to be as punctual as possible

            int NrValuesY = elevation ? intermedResults.NrValuesZ : intermedResults.NrValuesY;
            float cellSizeX = intermedResults.Settings.CommonCellSize;
            float cellSizeY = intermedResults.Settings.CommonCellSize;
            double[,] valuesAzimuthElevationPlane = elevation ? intermedResults.ValuesElevationPlane : intermedResults.ValuesAzimuthPlane;

            // Integer division happens before scaling, so the centre line is cell NrValuesY / 2;
            // e.g. 201 cells of 0.5 m give an offset of 50 m.
            float yZeroOffset = NrValuesY / 2 * cellSizeY;
            float maxRangePowerFour = (float)Math.Pow(intermedResults.MaxRange, 4);
            // -1 marks that no passing cell has been seen yet in this plane; the bounds stay -1 if
            // none passes.
            int firstIndex = -1;
            int lastIndex = -1;

            float minAngle = elevation ? intermedResults.MinElevation : intermedResults.MinAzimuth;
            float maxAngle = elevation ? intermedResults.MaxElevation : intermedResults.MaxAzimuth;
            bool doSmoothClipping = intermedResults.Settings.SmoothClipping;
            bool doFlip = elevation ? intermedResults.FlipElevation : intermedResults.FlipAzimuth;
            float value = 0.0f;
            // Negative when the angles run downward, which GetLevelAtAngle uses to pick its range
            // test.
            float averageAngleStep = (angles.Last() - angles.First()) / (angles.Length - 1);
            for (int i = 0; i < intermedResults.NrValuesX; i++)
            {
                bgw.ReportProgress(i * 100 / intermedResults.NrValuesX);
                float coord_x = i * cellSizeX;
                for (int j = 0; j < NrValuesY; j++)
                {
                    bool clipped = false;
                    float coord_y = j * cellSizeY - yZeroOffset;
                    // Angle of the cell as seen from the origin, in degrees; for coord_x 0 Atan2
                    // gives ±90 or 0.
                    float angle = (float)(Math.Atan2(coord_y, coord_x) * 180 / Math.PI);
                    if (doFlip)
                        angle *= -1;

                    // With smooth clipping, cells more than one degree outside the allowed span
                    // are not written at all.
                    if (doSmoothClipping && (angle + 1 < minAngle || angle - 1 > maxAngle))
                        continue;

                    // The smoothing branch handles cells just outside the span and cells whose two
                    // neighbouring uniform levels are both below MinSNR. GetLevelAtAngle is only
                    // evaluated when the angle is inside the span, by short-circuiting, and then
                    // sets value and clipped.
                    if (doSmoothClipping
                        && (angle < minAngle || angle > maxAngle
                            || GetLevelAtAngle(angle, angles, levels, levelsUniform, ref value, intermedResults.MinSNR, ref clipped, false, averageAngleStep)
                                && clipped))
                    {
                        // The reference cell is one step from j: j + 1 for negative angles, j - 1
                        // otherwise.
                        float coord_y_smooth = (angle < 0 ? j + 1 : j - 1) * cellSizeY - yZeroOffset;
                        float value_smooth = 0.0f;
                        double range1 = Math.Sqrt(coord_x * coord_x + coord_y * coord_y);
                        double angle_smooth = Math.Atan2(coord_y_smooth, coord_x) * 180 / Math.PI;
                        // With smoothing on, a clipped or out-of-range reference leaves
                        // value_smooth at 0; its log is minus infinity, which the next lines turn
                        // into 0 dB.
                        GetLevelAtAngle((float)angle_smooth, angles, levels, levelsUniform, ref value_smooth, intermedResults.MinSNR, ref clipped, true, averageAngleStep);
                        double range2 = Math.Sqrt(coord_x * coord_x + coord_y_smooth * coord_y_smooth);
                        double valueTemp2 = 10 * Math.Log10(maxRangePowerFour * value_smooth / Math.Pow(range2, 4));

                        valueTemp2 = (double.IsInfinity(valueTemp2) || double.IsNaN(valueTemp2)) ? 0 : valueTemp2;

                        float lowLimit = intermedResults.Settings.SlicePlaneColoringSettings.LowLimit;
                        // Lateral distance from the x axis to the edge of the maximum angle at
                        // this x.
                        double heightAlt = Math.Abs(Math.Tan(maxAngle * Math.PI / 180) * coord_x);

                        // Interpolation needs the edge to lie beyond the reference cell and the
                        // reference to be above the low limit; otherwise the cell is left
                        // unwritten.
                        if (heightAlt > Math.Abs(coord_y_smooth)
                            && valueTemp2 > lowLimit
                            && angle < 90 && angle > -90)
                        {
                            heightAlt -= Math.Abs(coord_y_smooth);
                            // Linear fall-off of the dB value from the reference cell to lowLimit
                            // at the edge, evaluated one cell further out. Example: lowLimit 0,
                            // reference 10 dB, cell size 1 and the edge 0.5 beyond the reference
                            // give 0 - 0.5 * 10 / 0.5 = -10 dB.
                            double tempY = lowLimit - (cellSizeY - heightAlt) * (valueTemp2 - lowLimit) / heightAlt;
                            // The dB value is turned back into a linear level and multiplied by
                            // range^4 / MaxRange^4, undoing the SNR formula so that the same
                            // formula applied at this cell's range returns tempY.
                            double tempValue = Math.Pow(10, tempY / 10);

                            tempValue *= Math.Pow(range1, 4);
                            tempValue /= maxRangePowerFour;

                            valuesAzimuthElevationPlane[i, j] = tempValue;
                        }
                    }
                    else if (angle >= minAngle && angle <= maxAngle
                            && GetLevelAtAngle(angle, angles, levels, levelsUniform, ref value, intermedResults.MinSNR, ref clipped, false, averageAngleStep)
                            && !clipped)
                    {
                        double range = Math.Sqrt(coord_x * coord_x + coord_y * coord_y);
                        double valueTemp = 10 * Math.Log10(maxRangePowerFour * value / Math.Pow(range, 4));
                        valueTemp = (double.IsInfinity(valueTemp) || double.IsNaN(valueTemp)) ? 0 : valueTemp;
                        if ((!doSmoothClipping && valueTemp > 0)
                            || (doSmoothClipping && valueTemp >= intermedResults.Settings.SlicePlaneColoringSettings.LowLimit))
                        {
                            // FirstX treats -1 as unset and LastX only grows, so the two plane
                            // passes together give the union of their X ranges.
                            if (intermedResults.FirstXIndexOverMinSNR == -1 || i < intermedResults.FirstXIndexOverMinSNR)
                                intermedResults.FirstXIndexOverMinSNR = i;
                            if (firstIndex == -1 || j < firstIndex)
                                firstIndex = j;
                            if (i > intermedResults.LastXIndexOverMinSNR)
                                intermedResults.LastXIndexOverMinSNR = i;
                            if (j > lastIndex)
                                lastIndex = j;
                        }
                        valuesAzimuthElevationPlane[i, j] = value;
                    }
                }
            }

            // Bounds from the azimuth plane become the Y range and those from the elevation plane
            // the Z range; the Set flag marks the plane as filled.
            if (elevation)
            {
                intermedResults.ValuesElevationPlaneSet = true;
                intermedResults.FirstZIndexOverMinSNR = firstIndex;
                intermedResults.LastZIndexOverMinSNR = lastIndex;
            }
            else
            {
                intermedResults.ValuesAzimuthPlaneSet = true;
                intermedResults.FirstYIndexOverMinSNR = firstIndex;
                intermedResults.LastYIndexOverMinSNR = lastIndex;
            }
        }

        /// <summary>
        /// Gets the level at an angle. If the angle is out of range, no level gets returned.
        /// </summary>
        /// <param name="angle">Desired angle</param>
        /// <param name="angles">Angles of original ptu-file</param>
        /// <param name="levels">Original levels</param>
        /// <param name="levelsUniform">Uniformly distributed levels</param>
        /// <param name="level">Level at angle</param>
        /// <param name="clipped">True, if level at angle is clipped</param>
        /// <param name="doSmoothClipping">Not clipped => no effect on returned value</param>
        /// <param name="averageAngleStep">Average Angle step in angle vector</param>
        /// <returns>False, if angle is not in range of angles vector</returns>
        private bool GetLevelAtAngle(float angle, float[] angles, float[] levels, float[] levelsUniform, ref float level, float snrClipping, ref bool clipped, bool doSmoothClipping, float averageAngleStep)
        {
            // The range test follows the direction of the angle list: ascending lists reject
            // angles outside [first, last], descending ones outside [last, first]; a zero step
            // skips both tests.
            if (averageAngleStep > 0 && (angle < angles.First() || angle > angles.Last()))
                return false;
            if (averageAngleStep < 0 && (angle > angles.First() || angle < angles.Last()))
                return false;

            float position = angle + 90;     // Transformation from angle space to level space [-90,90]-->[0,180]
            int index = (int)Math.Floor(position);

            // The interpolation needs index + 1; e.g. with 181 uniform values an angle of 90 gives
            // index 180 and returns false.
            if (index + 1 >= levelsUniform.Length)
                return false;

            // A cell counts as clipped when both surrounding whole-degree levels are below
            // snrClipping; only with doSmoothClipping does this stop the lookup, otherwise the
            // level is still interpolated.
            if (levelsUniform[index] < snrClipping
                && levelsUniform[index + 1] < snrClipping)
            {
                clipped = true;
                if (doSmoothClipping)
                    return false;
            }

            // Linear interpolation between the two whole degrees; e.g. 12.3 degrees gives index
            // 102 and 0.7 * u[102] + 0.3 * u[103].
            float fractionalPart = position - (float)Math.Floor(position);
            level = (1f - fractionalPart) * levelsUniform[index] +
                    fractionalPart * levelsUniform[index + 1];

            return true;
        }
        /// <summary>
        /// Reads a text files containg pairs of angle and level values
        /// </summary>
        /// <param name="valueFile">Text file containing the angle and SNR level pairs</param>
        /// <param name="angles">OUT angle values</param>
        /// <param name="levels">OUT SNR level values</param>
        private void ReadAngleLevelPairs(string valueFile, out float[] angles, out float[] levels)
        {
            angles = null;
            levels = null;
            // Only CRLF separates lines, and each line splits on semicolons or spaces, with the
            // first token as angle and the second as level; a line with a single token throws,
            // which the calling method logs.
            using (TextReader tr = File.OpenText(valueFile))
            {
                string content = tr.ReadToEnd();
                string[] angleValuePairs = content.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                angles = new float[angleValuePairs.Length];
                levels = new float[angleValuePairs.Length];
                for (int i = 0; i < angleValuePairs.Length; i++)
                {
                    string[] pair = angleValuePairs[i].Split(new string[] { ";", " " }, StringSplitOptions.RemoveEmptyEntries);
                    angles[i] = HMIConverter.getFloat(pair[0]);
                    levels[i] = HMIConverter.getFloat(pair[1]);
                }
                // Sorts by angle and applies the same reordering to levels, keeping each pair
                // together.
                Array.Sort(angles, levels);
            }
        }

        /// <summary>
        /// Forwards the device-lost notification to every stored result of every sensor type.
        /// </summary>
        internal void OnDeviceLost(object sender, EventArgs e)
        {
            this.BeamList.Values.ToList().ForEach(x => x.ForEach(y => y.OnDeviceLost()));
        }

        /// <summary>
        /// Disposes every stored result but leaves BeamList's entries in place; ToList iterates
        /// over a copy of the values collection.
        /// </summary>
        public void ReleaseObjects()
        {
            this.BeamList.Values.ToList().ForEach(x => x.ForEach(y => y.Dispose()));
        }

        #endregion
    }
}

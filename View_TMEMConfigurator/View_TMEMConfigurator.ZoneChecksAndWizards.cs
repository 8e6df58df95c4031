/*
 * Checks each counting zone against coverage limits and lists the problems for the installation
 * wizard, and also opens, docks, saves and closes that wizard and sends REST requests to a device.
 * Coverage runs from CheckCountingZones to checkCountingZone for each sensor. That method splits
 * each zone into left and right edge samples, reads beam power at them, and tests power, zone
 * length, distance range and covered length against the limits, adding MountingIssuesItemSource
 * entries. The wizard members share contextIW: it is non-null while a wizard is open, and its
 * Owner window is reused, docked and closed. UpdateWizardSettings stores the last mode, which
 * requestInstallationWizard reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Threading;
using System.Security.Cryptography;
using WindowsFormsIntegration = System.Windows.Forms.Integration;

using SmartFrame.Basic;
using SmartFrame.Basic.HttpClient.Interfaces;
using SmartFrame.Util;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.App.Forms.Connection;
using SmartFrame.Generics;
using SmartFrame.Modules.View.Sensor3DPosition;
using SmartFrame.Modules.View.DataRecorder;


using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Documents;
using ColorVector = System.Windows.Vector;

using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using TriggerPointSettings = SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	public partial class View_TMEMConfigurator : TargetDraw.View_TargetDraw, SmartFrame.Modules.DataPro.Commander.IDeviceFoster, ISettingsLoader, SmartFrame.Basic.IOriginator<TISF.TISFSettings>, SmartFrame.App.Module.IViewTMEMConfigurator, SmartFrame.App.Module.IModuleIdentifier, INotifyPropertyChanged, SmartFrame.App.Module.IGetSetParam, IDisposable, SmartFrame.Generics.Manager.ICamSubscriber, SmartFrame.Generics.Manager.ICamStatusInfoSubscriber, SmartFrame.WPF.Controls.IWizardMaster
	{
		#region properties
		/// <summary>
		/// Read by the coverage checks to reach CoverageIssues, so it must be non-null whenever
		/// CheckCountingZones runs.
		/// </summary>
		internal WContext contextOfWizard {
			get { return this.contextIW; }
		}
		#endregion properties
		#region methods

		#region CoverageAnalyze
		/// <summary>
		/// Returns true if any checked sensor produced at least one issue. Limits are looked up by
		/// the sensor's reference beam type, and default-constructed limits are used when the
		/// dictionary has no entry for it.
		/// </summary>
		private bool CheckCountingZones(Dictionary<SensorBeamTypes, SmartFrame.App.Settings.Module.View.CountingZoneCoverageTest.CountingZoneLimits> limits)
		{
			bool hadError = false;
			foreach (TISF.SensorSettings xs in tisf.Sensors.Values) {
				if (!ShallCheckSensor(xs))
					continue;

				SensorBeamTypes key = SensorBeamUtil.ReferenceBeamType(xs.SensorType);
				var l = limits.ContainsKey(key) ? limits[key] : new SmartFrame.App.Settings.Module.View.CountingZoneCoverageTest.CountingZoneLimits();

				if (checkCountingZone(xs, l, this.contextOfWizard.CoverageIssues)) {
					hadError = true;
				}
			}

			return hadError;
		}

		/// <summary>
		/// Adds issues for every zone of one sensor and returns true if it added any. Crucial
		/// issues (power below the configured minimum, or power never reaching the class level)
		/// skip the length checks for that zone. An exception ends the whole check and returns
		/// false.
		/// </summary>
		private bool checkCountingZone(TISF.SensorSettings s, SmartFrame.App.Settings.Module.View.CountingZoneCoverageTest.CountingZoneLimits Limits, ObservableList<MountingIssuesItemSource> coverageIssues)
		{
			try {
				var scd = this.getSensorData(s.Key);
				var zones = this.tisf.ZonesOfSensor(s.Key, Int32.MaxValue);
				SensorHMIType sht = new SensorHMIType {
					beam = s.SensorType
				};

				double MinPowerLevel = this.settings.GetCoverageConfiguration(this.settings.TISFConfiguration.workingMode).MinLevel;
				string strZoneLengthHint = String.Format(Properties.Resources.coverage_WrongZoneLength_Description,
					HMIUnitConverter.lengthHeightConverter.ConvertToString(Limits.ZoneLength.Min),
					HMIUnitConverter.lengthHeightConverter.ConvertToString(Limits.ZoneLength.Max),
					HMIUnitConverter.lengthHeightConverter.UnitText
				);

				bool hadError = false;
				foreach (var z in zones.Keys) {
					// Zones without statistics are not checked, and only the first statistics
					// entry sets the class power level and the zone text.
					var stat = z.getStatistics(this.tisf, s.Key);
					if (0 == stat.Count)
						continue;
					double minpower = getMinPowerLevel(stat[0]);
					//add zone info
					string extZoneInfo = String.Format("{0} {1} {2}",
						Properties.Resources.str_Statistics,
						stat[0].ToString(),
						ConnectedObjects(this.tisf, stat[0].Sensor, stat[0].Lane, stat[0].MeasLine, scd?.getSensorZone(stat[0].MeasLine) ?? int.MinValue));

					bool isApproaching = this.tisf.isZoneApproaching(z, s, this.settings.TISFConfiguration);
					var limitsDistance = (isApproaching ? Limits.DistanceLimitsApproaching : Limits.DistanceLimitsRecedinging);

					// Half the zone width, so each edge sample lies halfWidth from the centre
					// line.
					double width = z.getWidth(this.tisf) / 2;
					Point[] nodes = z.getNodes(this.tisf, this.settings.TISFConfiguration);
					List<Point> nodesLeft;
					List<Point> nodesRight;
					SplitZonePoints(nodes, width, out nodesLeft, out nodesRight);
					// After this conversion the edge points are sensor-relative, and
					// checkCountingZoneRangeLength measures range from the origin (0,0).
					TISF.TISFSettings.SensorRelPositionFromWorld(s, nodesLeft);
					TISF.TISFSettings.SensorRelPositionFromWorld(s, nodesRight);
					List<double> PowerAtL = s.getPowerAtPlane(nodesLeft, 1f);
					List<double> PowerAtR = s.getPowerAtPlane(nodesRight, 1f);
					// Zero power samples are dropped before min/max. If every sample is zero,
					// Item1 stays Double.MaxValue and Item2 stays 0, so the second branch fires
					// whenever minpower is above 0.1.
					var mm = getMinMaxIgnoreZero(PowerAtL, PowerAtR);
					// All power comparisons allow a 0.1 tolerance. Example: with MinPowerLevel
					// 2.0, minpower 3.0 and mm (2.5, 3.5), neither crucial branch fires (2.5 ≥
					// 1.9, 3.5 ≥ 2.9), so the length checks run, and because 2.5 < 2.9 the
					// covered-length check also runs with threshold 2.9.
					if (mm.Item1 < MinPowerLevel - 0.1) {
						this.contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(String.Format(Properties.Resources.coverage_ZoneBeyondMinDetectionLevel_Item, extZoneInfo), z, s) {
							Crucial = true,
							Description = String.Format(Properties.Resources.coverage_ZoneBeyondMinDetectionLevel_Description, getColorName(getPowerColor(MinPowerLevel))),
						});
						hadError = true;
					} else if (mm.Item2 < minpower - 0.1) {
						this.contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(String.Format(Properties.Resources.coverage_ZoneBeyondClassLevelZone_Item, extZoneInfo, getPowerCheckInfo(minpower)), z, s) {
							Crucial = true,
							Description = String.Format(Properties.Resources.coverage_ZoneBeyondClassLevelZone_Description, getPowerCheckInfo(minpower), getColorName(getPowerColor(minpower))),
						});
						hadError = true;
					} else {
						//zone length max/min
						double zoneLength = VectorCalc.getLength(nodes);
						if (zoneLength < Limits.ZoneLength.Min) {

							this.contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(String.Format(Properties.Resources.coverage_ZoneTooShort_Item, extZoneInfo, HMIUnitConverter.lengthHeightConverter.ConvertToString(zoneLength), HMIUnitConverter.lengthHeightConverter.ConvertToString(Limits.ZoneLength.Min), HMIUnitConverter.lengthHeightConverter.UnitText), z, s) {
								Crucial = false,
								Description = strZoneLengthHint
							});
							hadError = true;
						} else {
							if (zoneLength > Limits.ZoneLength.Max) {

								this.contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(String.Format(Properties.Resources.coverage_ZoneTooLong_Item, extZoneInfo, HMIUnitConverter.lengthHeightConverter.ConvertToString(zoneLength), HMIUnitConverter.lengthHeightConverter.ConvertToString(Limits.ZoneLength.Max), HMIUnitConverter.lengthHeightConverter.UnitText), z, s) {
									Crucial = false,
									Description = strZoneLengthHint
								});
								hadError = true;
							}

							if (!checkCountingZoneRangeLength(nodesLeft, nodesRight, limitsDistance, Limits.MinLengthInDistance)) {
								this.contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(String.Format(Properties.Resources.coverage_CountingZoneInRange_Item, extZoneInfo, HMIUnitConverter.lengthHeightConverter.ConvertToString(Limits.MinLengthInDistance), HMIUnitConverter.lengthHeightConverter.UnitText), z, s) {
									Crucial = false,
									Description = String.Format(Properties.Resources.coverage_WrongZoneRangeLength_Description, isApproaching ? Properties.Resources.str_Approaching : Properties.Resources.str_Recedinging, HMIUnitConverter.lengthHeightConverter.ConvertToString(Limits.MinLengthInDistance), HMIUnitConverter.lengthHeightConverter.ConvertToString(limitsDistance.Min), HMIUnitConverter.lengthHeightConverter.ConvertToString(limitsDistance.Max), HMIUnitConverter.lengthHeightConverter.UnitText, sht.ToString()),
								});
								hadError = true;
							}

							// The beam-coverage run is needed only when part of the zone falls
							// below the class level; if the minimum already reaches it, the whole
							// zone is covered.
							if (mm.Item1 < minpower - 0.1) {
								if (!checkCountingZoneCoveredLength(nodesLeft, nodesRight, PowerAtL, PowerAtR, minpower - 0.1, Limits.MinLengthInBeam)) {
									this.contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(String.Format(Properties.Resources.coverage_CountingZoneInBeam_Item, extZoneInfo, HMIUnitConverter.lengthHeightConverter.ConvertToString(Limits.MinLengthInBeam), HMIUnitConverter.lengthHeightConverter.UnitText, getPowerCheckInfo(minpower)), z, s) {
										Crucial = false,
										Description = String.Format(Properties.Resources.coverage_WrongZoneBeamLength_Description, HMIUnitConverter.lengthHeightConverter.ConvertToString(Limits.MinLengthInBeam), HMIUnitConverter.lengthHeightConverter.UnitText, getPowerCheckInfo(minpower), getColorName(getPowerColor(minpower))),
									});
									hadError = true;
								}
							}
						}
					}
				}

				return hadError;
			} catch {
			}

			return false;
		}

		/// <summary>
		/// Samples the polyline every 0.5 units, starting at its far end and moving back. Each
		/// sample becomes a left point (p - dir) and a right point (p + dir), with dir being the
		/// direction from getPointAt scaled by halfWidth. Example: length 1.2 gives offsets 1.2,
		/// 0.7, then 0.2 snapped to 0.0, so 3 pairs. Length 1.0 gives 1.0 and 0.5 only, because 0.0
		/// fails the loop test. Length 0 gives empty lists.
		/// </summary>
		public static void SplitZonePoints(Point[] nodes, double halfWidth, out List<Point> PointsL, out List<Point> PointsR)
		{
			double length = VectorCalc.getLength(nodes);
			PointsL = new List<Point>();
			PointsR = new List<Point>();
			Vector dir = new Vector();
			for (double offset = length; offset > 0.0; offset -= 0.5) {
				// Snapping a small remainder to 0 makes the start point the last sample;
				// afterwards offset becomes negative and the loop ends.
				if (offset < 0.25) {
					offset = 0.0;
				}
				Point p = VectorCalc.getPointAt(offset, nodes, out dir);

				dir = dir * halfWidth;
				PointsL.Add(p - dir);
				PointsR.Add(p + dir);
			}
		}

		/// <summary>
		/// Returns true as soon as one unbroken run of samples has both edge points within
		/// [range.Min, range.Max] and covers at least minLength. The run length adds the distance
		/// between consecutive pair midpoints. Example: with samples 0.5 apart and minLength 1.0,
		/// three in-range samples in a row add 0, 0.5 and 0.5, giving 1.0 and returning true.
		/// </summary>
		private static bool checkCountingZoneRangeLength(List<Point> nodesL, List<Point> nodesR, SmartFrame.App.Settings.Module.View.CountingZoneCoverageTest.DistanceLimits range, double minLength)
		{
			Point point0 = new Point(0.0, 0.0);
			double currentLength = -1;

			for (int i = 0; i < nodesL.Count; ++i) {
				double distance = (nodesL[i] - point0).Length;
				bool isInRange = (distance >= range.Min && distance <= range.Max);
				if (isInRange) {
					distance = (nodesR[i] - point0).Length;
					isInRange = (distance >= range.Min && distance <= range.Max);
				}

				// Any out-of-range sample resets the run, so separate in-range pieces are not
				// added together.
				if (!isInRange) {
					currentLength = -1;
					continue;
				}

				// The first in-range sample only starts the run at 0, because it has no in-range
				// predecessor to measure from.
				if (0 > currentLength) {
					currentLength = 0;
					continue;
				}

				//distance between the two current and the last value
				currentLength += (VectorCalc.getWeightPoint(nodesL[i], nodesR[i], 0.5) - VectorCalc.getWeightPoint(nodesL[i - 1], nodesR[i - 1], 0.5)).Length;
				if (currentLength >= minLength) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same run logic as checkCountingZoneRangeLength, but a sample counts when both edge
		/// powers reach minLevel. The lists are indexed together, so all four must have the same
		/// length, as they do when built from the same split.
		/// </summary>
		private static bool checkCountingZoneCoveredLength(List<Point> nodesL, List<Point> nodesR, List<double> poweratL, List<double> poweratR, double minLevel, double minLength)
		{
			double currentLength = -1.0;

			for (int i = 0; i < nodesL.Count; ++i) {
				if ((poweratL[i] >= minLevel) && (poweratR[i] >= minLevel)) {
					if (0 > currentLength) {
						currentLength = 0;
						continue;
					}

					//distance between the two current and the last value
					currentLength += (VectorCalc.getWeightPoint(nodesL[i], nodesR[i], 0.5) - VectorCalc.getWeightPoint(nodesL[i - 1], nodesR[i - 1], 0.5)).Length;
					if (currentLength >= minLength) {
						return true;
					}
				} else {
					currentLength = -1.0;
				}
			}

			return false;
		}

		/// <summary>
		/// Zero readings are left out of both the min and the max.
		/// </summary>
		private static Tuple<double, double> getMinMaxIgnoreZero(List<double> poweratL, List<double> poweratR)
		{
			var PowerAtL_NoZero = poweratL.Where((v) => v != 0.0).ToList();
			var PowerAtR_NoZero = poweratR.Where((v) => v != 0.0).ToList();
			return getMinMax(PowerAtL_NoZero, PowerAtR_NoZero);
		}

		/// <summary>
		/// Returns (min, max) over both lists. With no values the result is (Double.MaxValue, 0),
		/// and max never goes below 0.
		/// </summary>
		private static Tuple<double, double> getMinMax(List<double> poweratL, List<double> poweratR)
		{
			double min = Double.MaxValue;
			double max = 0.0;

			foreach (var v in poweratL) {
				min = Math.Min(min, v);
				max = Math.Max(max, v);
			}
			foreach (var v in poweratR) {
				min = Math.Min(min, v);
				max = Math.Max(max, v);
			}

			return new Tuple<double, double>(min, max);
		}

		/// <summary>
		/// Builds a label of the form "(sensor&lt;-&gt;zone[sm] - lane)" from default name
		/// prefixes. A negative s or l leaves out that part, sm == Int32.MinValue leaves out the
		/// brackets, and any other negative sm shows "-".
		/// </summary>
		internal static string ConnectedObjects(int s, int l, int m, int sm)
		{
			var builder = new StringBuilder("(");
			if (s >= 0) {
				builder.Append(SmartFrame.App.Properties.Brand.Translate(TISF.SensorSettings.DefaultNamePrefix + s.ToString()));
				builder.Append("<->");
			}
			builder.Append(TISF.ZoneSettings.DefaultNamePrefix + SmartFrame.App.Settings.Module.View.TMConfiguratorSettings.SuffixFromKey(m));
			if (sm > Int32.MinValue) {
				builder.Append("[");
				builder.Append(0 <= sm ? sm.ToString() : "-");
				builder.Append("]");
			}
			if (l >= 0) {
				builder.Append(" - ");
				builder.Append(TISF.LaneSettings.DefaultNamePrefix + l.ToString());
			}
			builder.Append(")");

			return builder.ToString();
		}

		/// <summary>
		/// Same layout, but uses the HMI names from tisf for valid keys. Invalid sensor or lane
		/// keys leave out their part, and an invalid zone key falls back to the default prefix
		/// form. A null tisf uses the key-only overload.
		/// </summary>
		internal static string ConnectedObjects(TISF.TISFSettings tisf, int s, int l, int m, int sm)
		{
			if (null == tisf)
				return ConnectedObjects(s, l, m, sm);

			var builder = new StringBuilder("(");
			if (tisf.validSensorKey(s)) {
				builder.Append(SmartFrame.App.Properties.Brand.Translate(tisf.Sensors[s].HMIName));
				builder.Append("<->");
			}
			builder.Append(tisf.validZoneKey(m) ? tisf.Zones[m].HMIName : TISF.ZoneSettings.DefaultNamePrefix + SmartFrame.App.Settings.Module.View.TMConfiguratorSettings.SuffixFromKey(m));
			if (sm > Int32.MinValue) {
				builder.Append("[");
				builder.Append(0 <= sm ? sm.ToString() : "-");
				builder.Append("]");
			}
			if (tisf.validLaneKey(l)) {
				builder.Append(" - ");
				builder.Append(tisf.Lanes[l].HMIName);
			}
			builder.Append(")");

			return builder.ToString();
		}

		private static string getPowerCheckInfo(double level)
		{
			return String.Format(Properties.Resources.coverage_ClassPrefix, _getPowerCheckInfo(level));
		}

		/// <summary>
		/// Maps a power level to the name of the vehicle class band it falls in, checked from the
		/// highest threshold down. Every lower boundary except the top one is raised by 0.1, and
		/// levels at or below 0.1 map to the undefined class.
		/// </summary>
		private static string _getPowerCheckInfo(double level)
		{
			if (level > PedestrianDetectionLevel) {
				return WPF.Controls.Properties.Resources.str_Any;
			} else if (level > BikeDetectionLevel + 0.1) {
				return SmartFrameConfigurator.Properties.Resources.stringVehicleClassesPedestrian;
			} else if (level > CarDetectionLevel + 0.1) {
				return SmartFrameConfigurator.Properties.Resources.stringVehicleClassesBike;
			} else if (level > TruckDetectionLevel + 0.1) {
				return SmartFrameConfigurator.Properties.Resources.stringVehicleClassesSmallCar;
			} else if (level > 0.1) {
				return SmartFrameConfigurator.Properties.Resources.stringVehicleClassesTruck;
			} else {
				return SmartFrameConfigurator.Properties.Resources.stringVehicleClassesUndefined;
			}
		}

		/// <summary>
		/// Returns the largest DetectionLevel among the target object classes whose Number is in
		/// the given class list. StatisticsSettings and TriggerSettings are unwrapped to their
		/// VehicleClassesToUse and handled recursively, and any other object gives 0.
		/// </summary>
		private double getMinPowerLevel(object o)
		{
			if (o is List<SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.VehicleClasses>) {
				double minPower = 0.0;
				foreach (var item in (settings as TargetDrawSettings).TargetObjectClasses) {

					if ((o as List<SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.VehicleClasses>).Contains((SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.VehicleClasses)item.Number)
						&& item.DetectionLevel > minPower) {
						minPower = item.DetectionLevel;
					}
				}
				return minPower;
			} else if (o is StatisticsSettings) {
				return getMinPowerLevel((o as StatisticsSettings).VehicleClassesToUse);
			} else if (o is TriggerSettings) {
				TriggerSettings ts = o as TriggerSettings;
				TriggerPointSettings tps = ts.TriggerPointSettings;
				return getMinPowerLevel(tps.VehicleClassesToUse);
			} else {
				return 0.0;
			}
		}

		/// <summary>
		/// Colour bands use the same thresholds as _getPowerCheckInfo but compare with &gt;= and no
		/// 0.1 offset. The result is only passed to getColorName for issue descriptions.
		/// </summary>
		private static Color getPowerColor(double level)
		{
			if (level >= PedestrianDetectionLevel) {
				return Colors.Green;
			} else if (level >= BikeDetectionLevel) {
				return Colors.Cyan;
			} else if (level >= CarDetectionLevel) {
				return Colors.Red;
			} else if (level >= TruckDetectionLevel) {
				return Colors.Blue;
			} else {
				return Colors.Black;
			}
		}

		/// <summary>
		/// Compares ARGB values with each KnownColor and returns the first matching name, or an
		/// empty string when none matches.
		/// </summary>
		private static string getColorName(Color c)
		{
			var dc = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);

			foreach (var ns in System.Enum.GetValues(typeof(System.Drawing.KnownColor))) {
				var ds = System.Drawing.Color.FromKnownColor((System.Drawing.KnownColor)ns);
				if (dc.ToArgb() == ds.ToArgb()) {
					return ds.Name;
				}
			}
			return string.Empty;
		}
		#endregion CoverageAnalyze

		#region REST
		/// <summary>
		/// Creates the shared requester lazily under RESTrequesterGate with a one-second timeout.
		/// It returns true if a requester exists afterwards and false if creation threw.
		/// </summary>
		internal bool InitRESTRequester()
		{
			lock (RESTrequesterGate) {
				if (null != RESTrequester)
					return true;

				try {
					RESTrequester = HttpClientManager.CreateClient(HttpClientManager.ClientType.RESTRequester, null);
					RESTrequester.TimeOut = TimeSpan.FromSeconds(1);
					return true;
				} catch { }
				return false;
			}
		}

		/// <summary>
		/// Takes the same lock as initialisation, so the next RESTRequest builds a new requester.
		/// </summary>
		internal void DisposeRESTRequester()
		{
			lock (RESTrequesterGate) {
				RESTrequester?.Dispose();
				RESTrequester = null;
			}
		}

		/// <summary>
		/// Sends GET when data is blank and PUT otherwise, and blocks until the body is read.
		/// Results: Gone if no requester can be created, BadRequest if no request payload is built,
		/// RequestTimeout with the original data if Execute returns null, ExpectationFailed with
		/// the exception message on any exception, and otherwise the response status and body.
		/// </summary>
		internal Tuple<System.Net.HttpStatusCode, string> RESTRequest(SmartFrame.App.Forms.Connection.IRESTClient client, string capability, string data)
		{
			try {
				if (!InitRESTRequester())
					return new Tuple<System.Net.HttpStatusCode, string>(System.Net.HttpStatusCode.Gone, String.Empty);

				App.Module.IO.Protocol.RESTProtocolHeader RESTProtocol = SmartFrame.App.Module.IO.Protocol.RESTProtocolHeader.Create() as App.Module.IO.Protocol.RESTProtocolHeader;
				RESTProtocol.Result = 200;
				RESTProtocol.Type = String.IsNullOrWhiteSpace(data)  ? SmartFrame.Basic.HttpClient.Interfaces.RequestType.GET_ASYNC : SmartFrame.Basic.HttpClient.Interfaces.RequestType.PUT_ASYNC;
				RESTProtocol.Channel = 1;
				RESTProtocol.Section = capability;

				IRequestPayload request
					= SmartFrame.Basic.REST.ConnectionServer.GetRequest(
					SmartFrame.App.Module.IO.RESTProtocolAdapter.RESTProtocolMessage.Create(
					RESTProtocol,
					SmartFrame.App.Module.IO.Protocol.RESTProtocolBody.Create(data)),
					client);

				if (null != request) {
					using (HttpResponseMessage rr_result = RESTrequester?.Execute(request)) {
						if (null == rr_result)
							return new Tuple<System.Net.HttpStatusCode, string>(System.Net.HttpStatusCode.RequestTimeout, data);
						else
							return new Tuple<System.Net.HttpStatusCode, string>(rr_result.StatusCode, rr_result.Content.ReadAsStringAsync().Result);
					}
				}

				return new Tuple<System.Net.HttpStatusCode, string>(System.Net.HttpStatusCode.BadRequest, String.Empty);
			} catch (Exception e) {
				return new Tuple<System.Net.HttpStatusCode, string>(System.Net.HttpStatusCode.ExpectationFailed, e?.Message ?? string.Empty);
			}
		}
		#endregion REST

		#region Wizard
		/// <summary>
		/// A wizard counts as open while contextIW is set. closeIWizard clears it.
		/// </summary>
		internal bool isAnyWizardOpen {
			get { return (null != this.contextIW); }
		}

		internal bool isInstallationWizardOpen {
			// The mode test uses the exact type of ConfigMode, so a subclass of InstallationMode
			// does not match.
			get { return (null != this.contextIW) && (this.contextIW.Owner?.ConfigMode?.GetType() == typeof(InstallationMode)); }
		}

		internal bool isToolWizardOpen {
			get { return (null != this.contextIW) && (this.contextIW.Owner?.ConfigMode?.GetType() == typeof(ToolsMode)); }
		}

		#endregion Wizard
		#endregion methods

		#region TMWizard
		public object LogoFile {
			get { return App.Properties.Resources.Logo; }
		}

		public object KeyBackgroundFile {
			get { return SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.BeamSmall; }
		}

		/// <summary>
		/// The int mode is cast straight to WorkingMode, and InternalConfiguration counts as false
		/// when settings is null.
		/// </summary>
		public List<MenuDscr> Menu(int Mode)
		{
			return InstallationWizardFactory.getMenu((TMEMConfigurator.TISF.TISFConfiguration.WorkingMode)Mode, this.settings?.InternalConfiguration ?? false);
		}

		public bool ExpandingWizardContent {
			get; private set;
		}
		#endregion TMWizard

		#region TMWizardSampleStart
		/// <summary>
		/// An existing wizard is first moved to the main form's screen; the finally block brings it
		/// to the foreground even when the method returns early because installation mode is
		/// already showing. Otherwise a wizard is created, or the existing one reused, and docked.
		/// When openNew is false, the stored last mode and page are restored.
		/// </summary>
		internal void requestInstallationWizard(bool openNew = true)
		{
			Wizard w = this.contextIW?.Owner;

			if (null != w) {
				try {
					if (!WindowUtil.IsOnSameScreen(App.Forms.MainForm.Instance, w))
						WindowUtil.MoveToSameScreen(App.Forms.MainForm.Instance, w);

					if (isInstallationWizardOpen)
						return;
				} finally {
					SystemInterops.SetForegroundWindow(new WindowInteropHelper(w).Handle);
				}
			}

			// WizardLastMode is written by UpdateWizardSettings and is ignored when a fresh wizard
			// is requested.
			Type lastMode = openNew ? null : settings.WizardLastMode;
			Type lastPageType = settings.WizardLastPageType;

			if (null == w)
				w = InstallationWizardFactory.Create(this, WContext.WorkModes.Select, !openNew, settings.TISFFile, lastMode);

			if (null == w)
				return;

			InitDocker();

			if (!openNew) {
				if (null != lastMode)
					w.SelectConfigMode(lastMode);
				if (null != lastPageType)
					w.requestPage(w.Root.findPageOfType(lastPageType));
			}
		}

		/// <summary>
		/// If the tools wizard is open on another screen, it is only moved and given the page.
		/// Otherwise the wizard is created or reused, docked and switched to ToolsMode.
		/// </summary>
		internal void requestToolWizard(Type page = null)
		{
			Wizard w = this.contextIW?.Owner;

			if (isToolWizardOpen && !WindowUtil.IsOnSameScreen(App.Forms.MainForm.Instance, w)) {
				WindowUtil.MoveToSameScreen(App.Forms.MainForm.Instance, w);
				if (page != null)
					w.requestPage(w.Root.findPageOfType(page));
				return;
			}

			if (null == w)
				w = InstallationWizardFactory.Create(this, WContext.WorkModes.Select, true, settings.TISFFile);

			if (null == w)
				return;

			InitDocker();

			w.SelectConfigMode(typeof(ToolsMode));
			if (page != null) {
				// The page request runs on a new thread that calls the wizard's Dispatcher.Invoke,
				// so the request itself executes on the wizard's UI thread while this method
				// returns at once.
				new Thread(() => {
					w.Dispatcher.Invoke(() => {
						return w.requestPage(w.Root.findPageOfType(page));
					});
				}).Start();
			}
		}
		#endregion TMWizardSampleStart

		#region Docker
		/// <summary>
		/// Deinitialising first keeps only one docker at a time. The docker ties the wizard window,
		/// which may be null, to the main form.
		/// </summary>
		public void InitDocker()
		{
			DeinitDocker();

			var debugChild = this.contextIW?.Owner;
			Docker = new WindowDocker(App.Forms.MainForm.Instance, debugChild);
			WindowUtil.EnsureWindowVisible(App.Forms.MainForm.Instance, debugChild);
		}

		public void DeinitDocker()
		{
			if (null != Docker) {
				Docker.Deinit();
				Docker = null;
			}
		}

		/// <summary>
		/// Events from any docker other than the current one are ignored. Docked sides get a
		/// 3-pixel WhiteSmoke border, and the other sides get none.
		/// </summary>
		private void Docker_DockingChanged(object sender, WindowDockerChangedEventArgs e)
		{
			if (sender == Docker) {
				Window debugChild = Docker.DebugChild;
				debugChild.BorderThickness = new Thickness(
					e.Left ? 3 : 0,
					e.Top ? 3 : 0,
					e.Right ? 3 : 0,
					e.Bottom ? 3 : 0);
				debugChild.BorderBrush = Brushes.WhiteSmoke;
			}
		}
		#endregion Docker

		#region close
		/// <summary>
		/// Closes without allowing cancel and clears contextIW whatever the close returns, so
		/// isAnyWizardOpen becomes false.
		/// </summary>
		private void closeIWizard()
		{
			closeWizard(this.contextIW, false,
				SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.ctxMenu_IWizardStart);
			this.contextIW = null;
		}

		/// <summary>
		/// A missing context or owner counts as closed. orgSettings is cleared before closing, and
		/// an exception returns false.
		/// </summary>
		private bool closeWizard(WContext context, bool allowCancel, string wizardTitle = null, string message = null)
		{
			if (null == context)
				return true;

			try {
				context.orgSettings = null;
				if (null == context.Owner)
					return true;

				context.Owner.askForSave = true;
				return context.Owner.close(true, allowCancel, wizardTitle, message);
			} catch { }

			return false;
		}

		#endregion close

		/// <summary>
		/// Saves the TISF to the wizard's save-as name when the wizard reports a changed file, and
		/// otherwise to the configured TISF path. If the wizard keeps original settings, the saved
		/// file is loaded again and becomes those settings' TISF, with a relative path that is also
		/// copied into settings and the window title. Errors go to ErrorManager, and the cursor is
		/// restored in every case.
		/// </summary>
		public void RequestSaveState(object sender, EventArgs e)
		{
			System.Windows.Forms.Cursor oldCursor = form.Cursor;
			try {
				form.Cursor = System.Windows.Forms.Cursors.WaitCursor;

				string absPath;
				if (null != this.contextIW && this.contextIW.Owner.fileChanged)
					absPath = this.contextIW.Owner.saveAsFilename;
				else
					absPath = FileUtil.GetAbsolutePath(settings.TISFFile);

				SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.Save(settings.TISF, absPath);

				if (null != this.contextIW) {
					SmartFrame.App.Settings.Module.View.TMEMConfiguratorSettings newSettings = this.contextIW.orgSettings;
					if (null != newSettings) {
						SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings newTISF = null;
						SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.Load(absPath, ref newTISF, settings.TISFConfiguration);

						if (null != newTISF) {
							newSettings.TISFFile = FileUtil.RelativePath(absPath);
							newSettings.TISF = newTISF;

							this.contextIW.orgSettings = newSettings;
							settings.TISFFile = newSettings.TISFFile;
							form.UpdateTitle();
						}
					}
				}
				return;
			} catch (Exception ex) {
				SmartFrame.App.Manager.ErrorManager.Error(ex.Message);
				return;
			} finally {
				form.Cursor = oldCursor;
			}
		}

		/// <summary>
		/// Stores the wizard window's bounds and its current mode type, which
		/// requestInstallationWizard later restores. It does nothing when no wizard window exists.
		/// </summary>
		private void UpdateWizardSettings()
		{
			if (null != contextIW?.Owner) {
				settings.WizardLeft = contextIW.Owner.Left;
				settings.WizardTop = contextIW.Owner.Top;
				settings.WizardWidth = contextIW.Owner.Width;
				settings.WizardHeight = contextIW.Owner.Height;

				settings.WizardLastMode = contextIW.Owner.ConfigMode.GetType();
			}
		}
	}
}

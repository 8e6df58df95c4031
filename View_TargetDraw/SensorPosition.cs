/*
 * Describes one sensor's mounting pose in the scene and owns the list of targets it draws. The
 * heading is kept in degrees as an offset plus a separate alignment angle, and each setter that
 * changes them recomputes cached radian values, which GetAngels and the coordinate converters
 * read; elevation and roll are stored directly in radians. getBeamInSensorCartesian cuts a
 * vertical beam against two height levels, and the SensorCoord2World/SensorRelCoord2World pair
 * turns sensor-frame vectors into world positions or directions. Dispose clears and disposes the
 * TargetsToDraw list, and IDfromName extracts a numeric id from the sensor name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.DirectX;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Util;
using TargetToDrawList = System.Collections.Generic.List<SmartFrame.Modules.View.TargetDraw.TargetToDraw>;

namespace SmartFrame.Modules.View.TargetDraw
{
	[System.Diagnostics.DebuggerDisplay("Position = {Position} Angle = {XOffsetAngle}")]
	public class SensorPosition : IEquatable<SensorPosition>, IDisposable
	{		
		/// <summary>
		/// Heading in degrees, with xAlignmentAngle added for the aligned variant; the two Rad
		/// fields are caches kept in step by the property setters and by the two
		/// GetCoordinatesAndOrientation overloads.
		/// </summary>
		private double xOffsetAngle;
		private double xAlignmentAngle;
		private double xOffsetAngleRadWithAlignment;
		private double xOffsetAngleRad;

		private bool disposedValue;

		private Vector3 position = new Vector3() ;

		public Vector3 Position
		{
			get { return position; }
			set { position = value; }
		}

		public float PositionZ
		{
			get { return position.Z; }
			set { position.Z = value; }
		}

		/// <summary>
		/// Ground position is position with Z=0
		/// </summary>
		public Vector3 GroundPosition
		{
			get { return new Vector3(Position.X, Position.Y, 0); }
		}

		public const double PositiveInfinity = 5000;

		/// <summary>
		/// Setting the heading in degrees refreshes both cached radian values, so XOffsetAngleRad
		/// and XOffsetAngleRadWithAlignment are current right after assignment.
		/// </summary>
		public double XOffsetAngle
		{
			get { return xOffsetAngle; }
			set {
				xOffsetAngle = value;
				CalcXOffsetAngleRad();
			}
		}

		/// <summary>
		/// Only the combined radian value depends on the alignment, so just that cache is
		/// recomputed; for example offset 30 and alignment -2 give Deg2Rad(28).
		/// </summary>
		public double XAlignmentAngle
		{
			get { return xAlignmentAngle; }
			set {
				xAlignmentAngle = value;
				CalcXOffsetAngleRadWithAlignment();
			}
		}

		public double XOffsetAngleRadWithAlignment
		{
			get { return xOffsetAngleRadWithAlignment; }
		}
		
		public double XOffsetAngleRad
		{
			get { return xOffsetAngleRad; }
		}

		public float ElevationAngleRad { get; set; }

		public float RollAngleRad { get; set; }
		
		/// withAlignment - if set to true the alignment angle is added
		public YawPitchRoll GetAngels( bool withAlignment = false)
		{
			// Pitch is passed negated, so a positive ElevationAngleRad becomes a negative pitch in
			// the returned YawPitchRoll.
			return YawPitchRoll.CreateRad( withAlignment ? XOffsetAngleRadWithAlignment : XOffsetAngleRad, -ElevationAngleRad, RollAngleRad);
		}


		public string SensorName { get; set; }

		/// <summary>
		/// Derived on every read from SensorName via IDfromName, so renaming the sensor changes it;
		/// -1 when no id can be extracted.
		/// </summary>
		public int UMMRID
		{
			get { return IDfromName(SensorName); }
		}

#region Check beam with cutoff planes
		/// <summary>
		/// Used as fallbacks when getBeamInSensorCartesian receives NaN for a level.
		/// </summary>
		public double ObjectMinZ { get { return 0.5; } }
		public double ObjectMaxZ { get { return defaultObjectMaxZ; } }

		public const double defaultObjectMinZ = 0.5;
		public const double defaultObjectMaxZ = 4.5;
		public const double defaultBeamAngleVertical = 7.854E-2;

		/// <summary>
		/// Returns three sensor-frame points with Y = 0, relative to the sensor: the end of the
		/// beam centre line at maxRange, the point where the beam enters the height band between
		/// minLevel and maxLevel, and the point where it leaves it. Heights are compared with a
		/// 0.01 tolerance; any point no branch sets stays the zero vector, which is also what a
		/// negative maxRange returns. An exception is swallowed and the points computed so far are
		/// returned.
		/// </summary>
		public Tuple< Microsoft.DirectX.Vector3, Microsoft.DirectX.Vector3, Microsoft.DirectX.Vector3> getBeamInSensorCartesian( double dElevationRad = 0, double dBeamAngle=defaultBeamAngleVertical, double minLevel = defaultObjectMinZ, double maxLevel = defaultObjectMaxZ, double maxRange = double.PositiveInfinity)
		{
			Microsoft.DirectX.Vector3 v, vLow_insideMaxLevel, vHigh_insideMinLevel ;
			v = new Microsoft.DirectX.Vector3();
			vLow_insideMaxLevel = new Microsoft.DirectX.Vector3();
			vHigh_insideMinLevel = new Microsoft.DirectX.Vector3();

			try
			{
				// The default double.PositiveInfinity, NaN and anything above the class constant
				// PositiveInfinity are all clamped to 5000, so the trigonometric results below
				// stay finite.
				if (double.IsNaN(maxRange) || (maxRange > PositiveInfinity) )
				{
					maxRange = PositiveInfinity;
				}
				else if (0 > maxRange)
				{
					return new Tuple<Microsoft.DirectX.Vector3, Microsoft.DirectX.Vector3, Microsoft.DirectX.Vector3>(v, vLow_insideMaxLevel, vHigh_insideMinLevel);
				}

				// NaN levels fall back to ObjectMinZ (0.5) and ObjectMaxZ (4.5).
				if (double.IsNaN(minLevel))
				{
					minLevel = ObjectMinZ;
				}
				if (double.IsNaN(maxLevel))
				{
					maxLevel = ObjectMaxZ;
				}

				//////////////////////////////////////////////////////////////////////////
				//Calc beam in sensor
				double alpha = ElevationAngleRad + dElevationRad;
				// Sensor frame: X points along the beam and Z keeps the sign of the angle, as
				// vLow and vHigh below do.
				v.X = Convert.ToSingle(maxRange * Math.Cos(alpha));
				v.Z = Convert.ToSingle(maxRange * Math.Sin(alpha));

				// vLow and vHigh are the lower and upper beam edges, dBeamAngle below and above
				// the centre angle, so the vertical beam width is 2 * dBeamAngle.
				Microsoft.DirectX.Vector3 vLow = new Vector3(Convert.ToSingle(maxRange * Math.Cos(alpha - dBeamAngle)), 0,
				                                             Convert.ToSingle(maxRange * Math.Sin(alpha - dBeamAngle)));
				Microsoft.DirectX.Vector3 vHigh = new Vector3(Convert.ToSingle(maxRange * Math.Cos(alpha + dBeamAngle)), 0,
				                                              Convert.ToSingle(maxRange * Math.Sin(alpha + dBeamAngle)));

				//////////////////////////////////////////////////////////////////////////
				if (PositionZ > (maxLevel + 0.01))
				{
					// Sensor above the band: it is only hit when the lower edge drops below
					// maxLevel. Worked case: PositionZ 6, levels 0.5/4.5, alpha -0.1, default beam
					// angle, range 5000; the lower edge at -0.1785 rad crosses 4.5 at X ≈ 1.5 /
					// tan(0.1785) ≈ 8.3, and the upper edge at -0.0215 rad ends at Z ≈ -107.5,
					// below 0.5, so it is cut at X ≈ 5.5 / tan(0.0215) ≈ 256.
					if ((PositionZ + vLow.Z) < (maxLevel - 0.01))
					{
						AdjustX(ref vLow_insideMaxLevel, maxLevel, vLow);

						if ((PositionZ + vHigh.Z) > (minLevel - 0.01))
							vHigh_insideMinLevel = vHigh;
						else
							AdjustX(ref vHigh_insideMinLevel, minLevel, vHigh);
					}
				}
				else
				{
					// Sensor below the band: mirror of the case above, with the upper edge giving
					// the entry at minLevel and the lower edge giving the exit, cut at maxLevel if
					// it rises past it.
					if (PositionZ < (minLevel - 0.01))
					{
						if ((PositionZ + vHigh.Z) > (minLevel + 0.01))
						{
							AdjustX(ref vLow_insideMaxLevel, minLevel, vHigh);

							if ((PositionZ + vLow.Z) < (maxLevel + 0.01))
								vHigh_insideMinLevel = vLow;
							else
								AdjustX(ref vHigh_insideMinLevel, maxLevel, vLow);
						}
					}
					else
					{
						// Sensor inside the band: the entry point stays zero, the sensor itself. A
						// beam pointing wholly upward exits through maxLevel along its lower edge,
						// one pointing wholly downward exits through minLevel along its upper
						// edge, and a beam straddling the horizontal reaches the full range at the
						// sensor's own height.
						if (vLow.Z > 0)
						{
							if ((PositionZ + vLow.Z) > (maxLevel + 0.01))
								AdjustX(ref vHigh_insideMinLevel, maxLevel, vLow);
							else
								vHigh_insideMinLevel = vLow;
						}
						else if (vHigh.Z < 0)
						{
							if ((PositionZ + vHigh.Z) < (minLevel + -0.01))
								AdjustX(ref vHigh_insideMinLevel, minLevel, vHigh);
							else
								vHigh_insideMinLevel = vHigh;
						}
						else
						{
							vHigh_insideMinLevel.X = Convert.ToSingle(maxRange);
						}
					}
				}
			}
			catch
			{
				
			}

			return new Tuple<Microsoft.DirectX.Vector3, Microsoft.DirectX.Vector3, Microsoft.DirectX.Vector3>(v, vLow_insideMaxLevel, vHigh_insideMinLevel);
		}

		/// <summary>
		/// Scales vRef so its Z equals l - Position.Z, the target level measured from the sensor,
		/// and X follows by similar triangles; for example a sensor at 6, l = 4.5 and vRef = (4920,
		/// 0, -888) give Z = -1.5 and X ≈ 8.3.
		/// </summary>
		private void AdjustX(ref Vector3 v, double l, Vector3 vRef) {
			// uses the direction of vRef and 
			// adjusts its length so that the Z coord is in beam center title and is equal to l

			v.Z = (Single)l - Position.Z;
			v.X = v.Z *  vRef.X / vRef.Z;
		}


		/// <summary>
		/// Angles are forwarded unchanged, so xyAngle is in radians as in the constructor below.
		/// </summary>
		public SensorPosition(float xPos, float yPos, float zPos, float xyAngle = 0, float xzAngle = 0, float yzAngle = 0, string name = "")
			: this(new Vector3(xPos, yPos, zPos), xyAngle, xzAngle, yzAngle, name)
		{
		}
#endregion			

		/// <summary>
		/// xyAngle is taken in radians and stored as degrees through XOffsetAngle, which also fills
		/// the radian caches; xzAngle and yzAngle become elevation and roll in radians.
		/// </summary>
		public SensorPosition(Vector3 position, float xyAngle = 0, float xzAngle = 0, float yzAngle = 0, string name = "")
		{
			SensorName = name;
			Position = position;
			XOffsetAngle = BaseAngle.Rad2Deg(xyAngle);
			ElevationAngleRad = xzAngle;
			RollAngleRad = yzAngle;
		}
		

		public SensorPosition(Vector3 position, float xOffsetAngle) : this(position, xOffsetAngle, "")
		{
		}

		/// <summary>
		/// Here the offset angle is stored as degrees without conversion, and elevation, roll and
		/// alignment keep their defaults of zero; the two-argument constructor above resolves to
		/// this one.
		/// </summary>
		public SensorPosition(Vector3 position, float xOffsetAngle, string sensorName)
		{
			Position = position;
			this.xOffsetAngle = xOffsetAngle;
			CalcXOffsetAngleRad();
			SensorName = sensorName;
		}

		public long LastCurrentTimeInTicks { get; set; } = -1;

		/// <summary>
		/// Owned by this sensor: ClearTargetList and Dispose dispose each element.
		/// </summary>
		public TargetToDrawList TargetsToDraw = new TargetToDrawList();
		
		/// <summary>
		/// Copies the fields directly, bypassing the setters, so the cached radian values are taken
		/// over as they are rather than recomputed; name and targets are not copied.
		/// </summary>
		public void GetCoordinatesAndOrientation(SensorPosition refSensorPos)
		{
			Position = refSensorPos.Position;
			ElevationAngleRad = refSensorPos.ElevationAngleRad;
			RollAngleRad = refSensorPos.RollAngleRad;
			xOffsetAngle = refSensorPos.xOffsetAngle;
			xAlignmentAngle = refSensorPos.xAlignmentAngle;
			xOffsetAngleRadWithAlignment = refSensorPos.xOffsetAngleRadWithAlignment;
			xOffsetAngleRad = refSensorPos.xOffsetAngleRad;
		}

		/// <summary>
		/// Yaw becomes both the heading in degrees and its radian cache; alignment is reset to zero
		/// so the aligned and unaligned headings match.
		/// </summary>
		public void GetCoordinatesAndOrientation(Vector3 position, YawPitchRoll orientation)
		{
			Position = position;
			ElevationAngleRad = Convert.ToSingle(((BaseAngle)(orientation.Pitch)).Rad);
			RollAngleRad = Convert.ToSingle(((BaseAngle)(orientation.Roll)).Rad);
			xOffsetAngle = Convert.ToSingle(((BaseAngle)(orientation.Yaw)).Deg);
			xAlignmentAngle = 0;
			xOffsetAngleRad = ((BaseAngle)(orientation.Yaw)).Rad;
			xOffsetAngleRadWithAlignment = xOffsetAngleRad;
		}

		#region IDisposable Support

		/// <summary>
		/// Guarded by disposedValue, so repeated calls dispose the targets only once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
                    ClearTargetList();
                }
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion


		/// <summary>
		/// Exact comparison of position, heading, alignment and name; elevation and roll are not
		/// part of equality.
		/// </summary>
		public bool Equals(SensorPosition other)
		{
			if (other == null)
			{
				return false;
			}

			if (Position.Equals(other.Position))
			{
				if (XOffsetAngle.Equals(other.XOffsetAngle))
				{
					if (XAlignmentAngle.Equals(other.XAlignmentAngle))
					{
						return SensorName.Equals(other.SensorName);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Same position only calculation of sensors beams is compared.
		/// ElevationAngleRad and RollAngleRad are not evaluated. Changing this angle will not 
		/// cause a recalculation of beam polygons.
		/// </summary>
		public bool EqualsForBeamDrawing(SensorPosition other)
		{
			if (other == null)
			{
				return false;
			}

			// Only the height and the two headings matter for beam polygons, compared with
			// tolerances of 0.05 and 1 passed to CalcUtil.IsEqual; X and Y of the position are
			// ignored.
			return
				CalcUtil.IsEqual(PositionZ, other.PositionZ, 0.05) &&
				CalcUtil.IsEqual(XOffsetAngle, other.XOffsetAngle, 1) &&
				CalcUtil.IsEqual(XAlignmentAngle, other.XAlignmentAngle, 1);
		}

		#region Convert sensor to world coordinates
		/// <summary>
		/// The polar input is first turned into a sensor-frame Cartesian vector, then handled by
		/// the full-rotation branch of the overload below.
		/// </summary>
		public Vector3 SensorCoord2World(PolarCoordinates polar, bool withAlignment)
		{
			return SensorCoord2World(TrafoCalc.Polar2Cartesian(polar), withAlignment, true);
		}

		/// <summary>
		/// With sensorCoordinates the vector is rotated by yaw, pitch and roll and shifted by the
		/// full Position; otherwise only the heading is applied and the result is shifted by
		/// GroundPosition, so the input's Z is kept as a height above ground.
		/// </summary>
		public Vector3 SensorCoord2World(Vector3 v, bool withAlignment = false, bool sensorCoordinates = false)
		{
			if (sensorCoordinates)
			{
				// rotate the vector and translate to obtain global coordinates
				return TrafoCalc.RecalcTranslationForNewAngles(YawPitchRoll.Empty, GetAngels(withAlignment), v, true) + Position;
			}
			return TrafoCalc.RecalcTranslationForNewXYAngle(0, (withAlignment ? XOffsetAngleRadWithAlignment : XOffsetAngleRad), v) + GroundPosition;
		}
		
		public Vector3 SensorRelCoord2World(PolarCoordinates polar, bool withAlignment)
		{
			return SensorRelCoord2World(TrafoCalc.Polar2Cartesian(polar), withAlignment, true);
		}

		/// <summary>
		/// Same rotations as SensorCoord2World but without any translation, for directions such as
		/// velocities.
		/// </summary>
		public Vector3 SensorRelCoord2World(Vector3 v, bool withAlignment = false, bool sensorCoordinates = false)
		{
			if (sensorCoordinates)
			{
				// rotatet the vector to obtain global coordinates
				return TrafoCalc.RecalcTranslationForNewAngles(YawPitchRoll.Empty, GetAngels(withAlignment), v, sensorCoordinates);
			}

			return TrafoCalc.RecalcTranslationForNewXYAngle(0, (withAlignment ? XOffsetAngleRadWithAlignment : XOffsetAngleRad), v);
		}
		#endregion		

		public bool ClearTargetListWithNextRendering { get; set; }

		/// <summary>
		/// Each target's mesh is disposed before the list is emptied, so removed targets keep no
		/// live Direct3D resources.
		/// </summary>
		public void ClearTargetList()
		{
			foreach (var v in TargetsToDraw)
			{
				v.Dispose();
			}
			TargetsToDraw.Clear();
		}

		public bool ClearPersistanceListsWithNextRendering { get; set; }
		/// <summary>
		/// Keeps the targets but drops their history and sets TimeToDieTicks to zero.
		/// </summary>
		public void ClearPersistanceLists()
		{
			foreach (var v in TargetsToDraw)
			{
				v.PersistanceList.Clear();
				v.TimeToDieTicks = 0;
			}
		}

		#region PrivBasicFunktions

		/// <summary>
		/// The combined value is recomputed after the plain one, both from the degree fields.
		/// </summary>
		private void CalcXOffsetAngleRad()
		{
			xOffsetAngleRad = BaseAngle.Deg2Rad(xOffsetAngle);
			CalcXOffsetAngleRadWithAlignment();
		}

		private void CalcXOffsetAngleRadWithAlignment()
		{
			xOffsetAngleRadWithAlignment = BaseAngle.Deg2Rad(xOffsetAngle + xAlignmentAngle);
		}

        /// <summary>
        /// Finds the first "_ID" followed by digits and parses up to three of those digits through
        /// HMIConverter.getInt16 with -1 as its second argument; for example "Front_ID0427" matches
        /// "_ID0427" and passes "042". Empty names, names without a match and names containing
        /// "TMIB" give -1.
        /// </summary>
        public static int IDfromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return -1;

            Regex rx = new Regex(@"([_]ID)[0-9]+");
            Match m = rx.Match(name);
            // Groups[0] is the whole match, whose Value is empty when nothing matched.
            var idStr = m.Groups.Count > 0 ? m.Groups[0].Value : "";
            if (idStr.Length < 4)
                return -1;

            if (name.Contains("TMIB"))
                return -1;

            return HMIConverter.getInt16(idStr.Substring(3, Math.Min(3, idStr.Length - 3)), -1);
        }

        #endregion

    }
}

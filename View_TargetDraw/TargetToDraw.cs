/*
 * Carries one drawable target: its world translation, speed, size, shape, colour, label numbers
 * and a history of earlier states for persistence drawing. Changing MeshShape or Dimensions marks
 * the Direct3D mesh stale, and CreateMesh rebuilds it on its next call; AdjustToClass can set
 * colour, size, shape and lifetime from class settings beforehand. Recalc moves the target and its
 * history when the owning sensor's pose changes, so they keep their place relative to the sensor.
 * Dispose releases the mesh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Util;
using static SmartFrame.Modules.View.TargetDraw.TargetToDraw;
using Mesh = Microsoft.DirectX.Direct3D.Mesh;

namespace SmartFrame.Modules.View.TargetDraw
{
	public class TargetToDraw : IDisposable
	{
		/// <summary>
		/// Only the first five values get a primitive mesh in CreateMesh; the vehicle values leave
		/// Mesh null there.
		/// </summary>
		[TypeConverter(typeof(ResourceEnumConverter))]
		public enum MeshShapes
		{
			Box,
			Sphere,
			Ring,
			Triangle,
			Diamond,
			Car,
			Bus,
			Pedestrian,
			Bike,
			Pickup,
			Artic,
			Motorcycle,
			CarTrailer,
			Truck,
			LongTruck,
			ShortTruck,
			SUV,
			TruckTrailer,
			Van
		}
		
		public Color Color { get; set; } = Color.Red;

		public Vector3 Translation { get; set; } = new Vector3(0, 0, 0);

		/// <summary>
		/// Default unit size; a change through Dimensions forces a mesh rebuild.
		/// </summary>
		private Vector3 dimensions = new Vector3(1, 1, 1);

		/// <summary>
		/// Not in sensor coordinates!!
		/// </summary>
		public Vector3 SpeedVector { get; set; } = new Vector3(0, 0, 0);
		public bool IsActive { get; set; } = true;
		public int ObjectClassVersion { get; set; } = -1;
		public int ObjectClassNumber { get; set; } = -1;
		/// <summary>
		/// Earlier states of this target; Recalc moves them with the target and the sensor's
		/// ClearPersistanceLists empties the list.
		/// </summary>
		public List<PersistanceListElement> PersistanceList { get; set; } = new List<PersistanceListElement>() ;

		public TargetToDraw()
		{ 
		}

		public TargetToDraw(bool isActive)
		{
			IsActive = isActive;
		}

		public bool CreatedFromSensorCoordinates { get; set; } = false;

		/// <summary>
		/// Set by the MeshShape and Dimensions setters when a value really changes, cleared once
		/// CreateMesh has run.
		/// </summary>
		bool doCreateMesh = true;
		public void CreateMesh(Device device)
		{
			// Rebuilding is skipped only when nothing changed and the current mesh is still alive,
			// so a mesh disposed elsewhere is recreated.
			if (!doCreateMesh && Mesh != null && !Mesh.Disposed)
			{
				return;
			}

			DisposeMesh();
			doCreateMesh = false;
			
			switch (meshShape)
			{
				case MeshShapes.Box:
					Mesh = Mesh.Box(device, Dimensions.X, Dimensions.Y, Dimensions.Z);
					break;
				case MeshShapes.Sphere:
					// Sphere and torus sizes come from Dimensions.Y only; for example Y = 2 gives
					// a sphere of radius 1.
					Mesh = Mesh.Sphere(device, Dimensions.Y / 2, 32, 16);
					break;
				case MeshShapes.Ring:
					Mesh = Mesh.Torus(device, Dimensions.Y / 8, Dimensions.Y / 2, 10, 10);
					break;
				case MeshShapes.Triangle:
					// A torus with 3 sides and 3 rings is a coarse closed shape used as the
					// triangle symbol; 4 and 4 give the diamond.
					Mesh = Mesh.Torus(device, Dimensions.Y / 4, Dimensions.Y / 2, 3, 3);
					break;
				case MeshShapes.Diamond:
					Mesh = Mesh.Torus(device, Dimensions.Y / 4, Dimensions.Y / 2, 4, 4);
					break;
				case MeshShapes.Car:
				case MeshShapes.Bus:
				case MeshShapes.Pedestrian:
				case MeshShapes.Bike:
				case MeshShapes.Pickup:
				case MeshShapes.Artic:
				case MeshShapes.Motorcycle:
				case MeshShapes.CarTrailer:
				case MeshShapes.Truck:
				case MeshShapes.LongTruck:
				case MeshShapes.ShortTruck:
				case MeshShapes.SUV:
				case MeshShapes.TruckTrailer:
				case MeshShapes.Van:
					// No mesh is built for vehicle shapes, so Mesh stays null after DisposeMesh.
					break;
				// Keeping doCreateMesh set makes an unlisted value rebuild its box on every call.
				default:
					doCreateMesh = true;
					Mesh = Mesh.Box(device, Dimensions.X, Dimensions.Y, Dimensions.Z);
					break;
			}
		}

		public Mesh Mesh { get; set; }

		private MeshShapes meshShape;
		public MeshShapes MeshShape
		{
			get { return meshShape; }
			set
			{
				if (meshShape != value)
				{
					meshShape = value;
					doCreateMesh = true;
				}
			}
		}

		public Vector3 Dimensions
		{
			get { return dimensions; }
			set
			{
				if (dimensions != value)
				{
					dimensions = value;
					doCreateMesh = true;
				}
			}
		}

		public float ObjectSizeFactor { get; set; }

		public bool ShowSpeedVector { get; set; }

		public float SpeedX { get; set; }

		public float Speed_Radial { get; set; }

		/// <summary>
		/// Exact zero test on X and Y only; vertical speed is ignored.
		/// </summary>
		public bool isMotionless
		{
			get
			{
				return ((SpeedVector.X == 0.0F) && (SpeedVector.Y == 0.0F));
			}
		}

		/// <summary>
		/// With rotation enabled the heading comes from the horizontal speed: (0, 1) gives -π/2,
		/// (1, 0) gives -π and (0, -1) gives π/2. A zero speed vector divides 0 by 0 and yields
		/// NaN.
		/// </summary>
		public float Angle(bool rotateObjectByVelocityVector)
		{
			if (rotateObjectByVelocityVector)
			{
				float a, b;
				
				if (Math.Abs(SpeedVector.X) < Math.Abs(SpeedVector.Y))
				{
					a = SpeedVector.X;
					b = SpeedVector.Y;
				}
				else
				{
					b = SpeedVector.Y;
					a = SpeedVector.X;
				}

				if (b < 0)
					a = -1 * a;

				// The sign flip for negative Y before the asin and the π added after it extend the
				// result beyond the half-circle range of asin.
				float f = (float)(Math.Asin(-a / Math.Sqrt(a * a + b * b)) - (Math.PI / 2));

				if (b < 0)
					f += (float)Math.PI;

				return f;
			}
			else
			{
				 // meshs seemed to be misaligned by (Math.PI), so do dirty fix when Rotation by Vector is off

				if (SpeedVector.X >= -25)
					return -(float)Math.PI;
				else
					return 0.0F;
			}
		}


		public int ObjectNumber { get; set; }

		public int ObjectID { get; set; }

		public int SensorNumber { get; set; }	

		public string CustomNumberValueString { get; set; }

		public NumberDrawingSettings ObjectNumberDrawingSettings { get; set; }

		public NumberDrawingSettings ObjectIDDrawingSettings { get; set; }

		public NumberDrawingSettings SensorNumberDrawingSettings { get; set; }

		public NumberDrawingSettings ObjectClassNumberDrawingSettings { get; set; }

		public NumberDrawingSettings CustomNumberDrawingSettings { get; set; }

		public int HelpNumber { get; set; }

		public bool DoMeshHitTest { get; set; }

		public int TargetListIndex { get; set; }

		/// <summary>
		/// The absolute time point in ticks when this target will be deleted from 
		/// persistance draw list
		/// </summary>
		public long TimeToDieTicks { get; set; }

		/// <summary>
		///  The persistance duration of this target or 0 if 
		///  persistance drawing is off (0)
		/// </summary>
		public float PersistanceDuration { get; set; }

		/// <summary>
		/// Re-expresses the target after the sensor moves from oldPos/oldAngle to newPos/newAngle:
		/// speed is only rotated, while the translation and every history entry are taken relative
		/// to the old position, rotated and shifted to the new one.
		/// </summary>
		public void Recalc(Vector3 oldPos, Vector3 newPos, YawPitchRoll oldAngle, YawPitchRoll newAngle)
		{
			SpeedVector = TrafoCalc.RecalcTranslationForNewAngles(oldAngle, newAngle, SpeedVector, CreatedFromSensorCoordinates);

			// Vector3 is a struct, so Subtract and Add change this local copy, which is then
			// written back through the property.
			var tmpVector = Translation;

			tmpVector.Subtract(oldPos);
			tmpVector = TrafoCalc.RecalcTranslationForNewAngles(oldAngle, newAngle, tmpVector, CreatedFromSensorCoordinates);
			tmpVector.Add(newPos);
			Translation = tmpVector;

			foreach (var pi in PersistanceList)
			{
				tmpVector = pi.Translation;
				tmpVector.Subtract(oldPos);
				tmpVector = TrafoCalc.RecalcTranslationForNewAngles(oldAngle, newAngle, tmpVector, CreatedFromSensorCoordinates);
				tmpVector.Add(newPos);
				pi.Translation = tmpVector;
			}
		}

		/// <summary>
		/// Results go partly to this target (colour, shape, lifetimes) and partly to
		/// dimensionVector, which the caller owns.
		/// </summary>
		public void AdjustToClass(TargetDrawSettings settings, SensorDrawingSettings SensorSettings, TargetDrawSettings.TargetDisplayStyles Style, ref Vector3 dimensionVector)
		{
			try
			{
				// When class drawing applies and the class has settings, they decide the result
				// and the fallback shape rules below are skipped.
				if (settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled)
				{
					var cds = settings.getClassDrawingSettings(ObjectClassNumber);

					if (cds != null)
					{
						if (!cds.UseColorGivenBySensor)
						{
							Color = Color.FromArgb((int)SensorSettings.AlphaValue, cds.Color);
						}


						if (!cds.UseTransmittedSize)
						{
							dimensionVector.X = cds.SizeX;
							dimensionVector.Y = cds.SizeY;
							dimensionVector.Z = cds.SizeZ;
						}
						else if (CreatedFromSensorCoordinates)
						{
							// Sensor-coordinate targets with transmitted size become cubes of
							// their X extent.
							dimensionVector.Z = dimensionVector.Y = dimensionVector.X;
						}

						MeshShape = cds.Symbol;

						if (0 <= cds.PersistenceDuration)
						{
							// The sensor's persistence time is swapped for the class's in
							// TimeToDieTicks, scaled by 10E6F, 10,000,000 ticks per unit, which is
							// one second in .NET ticks; a sensor value of 2 and a class value of 5
							// move the deadline 30,000,000 ticks later. A negative class duration
							// leaves the sensor value.
							TimeToDieTicks -= (long)(SensorSettings.PersistenceDuration * 10E6F);
							TimeToDieTicks += (long)(cds.PersistenceDuration * 10E6F);
							PersistanceDuration = cds.PersistenceDuration;
						}
						return;
					}
				}

				// Fallback when no class settings apply: zero width or a sensor-coordinate origin
				// gives a sphere, otherwise the display style chooses box or car.
				if (CreatedFromSensorCoordinates || (0 == dimensionVector.X))
				{
					// Given by sensor, the class mapping has to be disabled since a class drawing mapping
					//                   has to be defined for all classes, otherwise the sensor given colors are overridden
					MeshShape = MeshShapes.Sphere; // Change because of LineStrip-object
				}
				else if (Style == TargetDrawSettings.TargetDisplayStyles.SimpleShapes)
				{
					MeshShape = MeshShapes.Box;
				}
				else if (Style == TargetDrawSettings.TargetDisplayStyles.FileMeshes)
				{
					MeshShape = MeshShapes.Car;
				}
			}
			finally
			{
				// Runs after the return above too, so forcing point objects overrides any class
				// shape and size.
				if (SensorSettings.ForceDrawingObjectsAsPointObjects)
				{
					MeshShape = MeshShapes.Box;
					dimensionVector = new Vector3(1, 1, 1);
				}
			}

		}

		/// <summary>
		/// Clearing Mesh lets CreateMesh and the vehicle shapes see that no mesh exists.
		/// </summary>
		private void DisposeMesh()
		{
			if (Mesh != null && !Mesh.Disposed)
				Mesh.Dispose();
			Mesh = null;
		}

		/// <summary>
		/// One stored past state of a target, with its own lifetime, shape, size, position, colour
		/// and fading opacity.
		/// </summary>
		public class PersistanceListElement
		{
			public long TimeToDieTicks { get; set; }
			public float PersistanceDuration { get; set; }
			/// <summary>
			/// Active while AgeOpacity is at least 5; assigning false zeroes the opacity, assigning
			/// true changes nothing.
			/// </summary>
			public bool IsActive
			{
				get { return (5 <= AgeOpacity); }
				set { if (!value) AgeOpacity = 0; }
			}

			private MeshShapes meshShape;
			public MeshShapes MeshShape
			{
				get { return meshShape; }
				set { if (meshShape != value) { meshShape = value; } }
			}

			private Vector3 dimensions = new Vector3(1, 1, 1);
			public Vector3 Dimensions
			{
				get { return dimensions; }
				set { if (dimensions != value) { dimensions = value; } }
			}

			public Vector3 Translation { get; set; } = new Vector3(0, 0, 0);

			public Color Color { get; set; } = Color.Red;

			/// <summary>
			/// if == NaN no speed vector is drawn
			/// </summary>
			public float Angle { get; set; } = float.NaN;

			public byte AgeOpacity { get; set; } = 255;
		} // end class

		/// <summary>
		/// Releases the mesh only; the history list is left as it is.
		/// </summary>
		public void Dispose()
		{
			DisposeMesh();
			GC.SuppressFinalize(this);
		}
	}
}

/*
 * Supplies mouse-hint elements, per-sensor data caches, symbolic beam drawing and coverage-issue
 * rendering for the 3D view control. getHWSensorSendData and getHWSensorLoadData pair a device's
 * software info with cached sensor data. Load data is built from sensor data, so getSensorLoadData
 * calls getSensorData while holding its own lock. The two caches are dictionaries on
 * sensorRenderer, locked on the dictionary itself, and are filled lazily and emptied by the reset
 * methods. DX3DCoverage holds an issue and its polygon vertex buffers. DX3DCoverageRenderer lazily
 * builds one shared marker quad and a ten-entry texture table, then picks a texture per issue from
 * its status, selection and element kind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.DX3D;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using DX3DLayers = SmartFrame.Generic.Interfaces.DX3DLayers;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic.ControlProxies;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public partial class MDXTMEMControl:DriveViewMDXControl, IDX3DRenderer, IControlDX3D, SmartFrame.WPF.Controls.IControlUpdateZOrder, IMDXRenderer, SmartFrame.WPF.Controls.IWizardPageMouseInfo
    {
        /// <summary>
        /// Fixed sequence of drawable object types, from images first to plain text last, with
        /// coverage objects placed after points and before text.
        /// </summary>
        private static Type[] RenderingOrder = new Type[] { typeof(DX3DImage), typeof(DX3DSprite), typeof(DX3DTextWithBackground), typeof(DX3DPolygon), typeof(DX3DLine), typeof(DX3DPoint), typeof(DX3DCoverage), typeof(SmartFrame.Generic.DX3D.DX3DText) };

        static internal bool US_ETA = false;

        /// <summary>
        /// Built once per type from embedded resources and shared by every instance; getInfoElement
        /// hands these out as the icons for mouse actions.
        /// </summary>
        private static BitmapImage WheelImage = ToBitmapImage(new Bitmap(Properties.Resources.MWheel_Small));
        private static BitmapImage LeftImage = ToBitmapImage(new Bitmap(Properties.Resources.LeftClick_Small));
        private static BitmapImage RightImage = ToBitmapImage(new Bitmap(Properties.Resources.RightClick_Small));
        private static BitmapImage DragImage = ToBitmapImage(new Bitmap(Properties.Resources.Drag_Small));
        private static BitmapImage MiddleImage = ToBitmapImage(new Bitmap(Properties.Resources.Middle_Small));
        private static BitmapImage LeftDoubleImage = ToBitmapImage(new Bitmap(Properties.Resources.LeftDoubleClick_Small));
        private static BitmapImage PlusSymbolImage = ToBitmapImage(new Bitmap(Properties.Resources.Plus_Small));
        /// <summary>
        /// Explicit interface member that exposes the base class line object through IControlDX3D.
        /// </summary>
        Microsoft.DirectX.Direct3D.Line IControlDX3D.Line3D => base.Line3D;
        /// <summary>
        /// Maps one part of a key hint to a UI element. A bare click or double-click part gives
        /// null and so shows nothing. A left-button part shows the double-click icon when the full
        /// key text contains the double-click string. Any unrecognised part, for example a keyboard
        /// key name, falls through to a text button.
        /// </summary>
        private UIElement getInfoElement(string keyItem, string key)
        {
            if (WPF.Controls.Properties.Resources.KeyStr_Click.Equals(keyItem) || WPF.Controls.Properties.Resources.KeyStr_DoubleClick.Equals(keyItem))
                return null;
            if (WPF.Controls.Properties.Resources.KeyStr_MouseWheel.Equals(keyItem))
                return getInfoElement(WheelImage);
            if (WPF.Controls.Properties.Resources.KeyStr_MouseRight.Equals(keyItem))
                return getInfoElement(RightImage);
            if (WPF.Controls.Properties.Resources.KeyStr_MouseMiddle.Equals(keyItem))
                return getInfoElement(MiddleImage);
            if (WPF.Controls.Properties.Resources.KeyStr_MouseLeft.Equals(keyItem))
                return getInfoElement(key.Contains(WPF.Controls.Properties.Resources.KeyStr_DoubleClick) ? LeftDoubleImage : LeftImage);
            if (WPF.Controls.Properties.Resources.KeyStr_Drag.Equals(keyItem))
                return getInfoElement(DragImage);
            return getInfoElement(keyItem);
        }

        /// <summary>
        /// Text hints become a bold, fixed 35x20 button with its text centred, so key names line up
        /// with the image icons.
        /// </summary>
        private UIElement getInfoElement(string text)
        {
            return new Button { Content = text, Height = 20, Width = 35, VerticalContentAlignment = VerticalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center, FontWeight = FontWeights.Bold, Margin = new Thickness(2) };
        }

        private UIElement getInfoElement(System.Windows.Media.Imaging.BitmapImage image)
        {
            return new System.Windows.Controls.Image { Source = image };
        }

        /// <summary>
        /// Returns null when there is no proxy, since swInfo is then null. A proxy that reports not
        /// being SMv2 yields no sensor data and also null. With no proxy, `?? true` still builds
        /// the cached data, but the result is discarded. The third tuple item is always null here.
        /// </summary>
        internal Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> getHWSensorSendData(int sensorKey)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            IDeviceSWInfo swInfo = proxy?.SWInfo();
            SensorCompleteData current = (proxy?.IsSMv2() ?? true) ? getSensorData(sensorKey) : null;
            if (current == null || swInfo == null)
                return null;
            return new Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData>(swInfo, current, null);
        }

        /// <summary>
        /// Same lookup as the send variant, but load data is fetched only once current sensor data
        /// exists. The result is null unless both load data and software info are present.
        /// </summary>
        internal Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> getHWSensorLoadData(int sensorKey)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            IDeviceSWInfo swInfo = proxy?.SWInfo();
            SensorCompleteData current = (proxy?.IsSMv2() ?? true) ? getSensorData(sensorKey) : null;
            SensorCompleteData load = (current != null) ? getSensorLoadData(sensorKey) : null;
            if (load == null || swInfo == null)
                return null;
            return new Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData>(swInfo, current, load);
        }

        /// <summary>
        /// Lazily creates and caches the data for one sensor. An invalid key gives null without
        /// touching the cache. A missing or null entry is rebuilt from the sensor's TISF settings
        /// and the lanes renderer.
        /// </summary>
        internal SensorCompleteData getSensorData(int Key)
        {
            if (!Settings.TISF.validSensorKey(Key))
                return null;
            // Locking the dictionary makes the check-then-create step atomic, so concurrent
            // callers get the same cached object.
            lock (sensorRenderer.SensorContext)
            {
                if (!sensorRenderer.SensorContext.ContainsKey(Key) || sensorRenderer.SensorContext[Key] == null)
                    sensorRenderer.SensorContext[Key] = Master.createSensorData(Settings.TISF.Sensors[Key], lanesRenderer);
                return sensorRenderer.SensorContext[Key];
            }
        }

        /// <summary>
        /// Clears the cached sensor data.
        /// </summary>
        /// <param name="Key">Sensor key to clear sensor data for. Use -1 (no argument) to clear all.</param>
        internal void resetSensorData(int Key = -1)
        {
            lock (sensorRenderer.SensorContext)
            {
                // Any key that fails validation clears the whole cache, not just -1; a valid key
                // removes only that entry, and the next getSensorData rebuilds it.
                if (!Settings.TISF.validSensorKey(Key))
                    sensorRenderer.SensorContext.Clear();
                else
                    sensorRenderer.SensorContext.Remove(Key);
            }
        }

        /// <summary>
        /// Lazily derives and caches load data from the sensor's current data. A null stored result
        /// is recomputed on the next call.
        /// </summary>
        internal SensorCompleteData getSensorLoadData(int Key)
        {
            if (!Settings.TISF.validSensorKey(Key))
                return null;
            // getSensorData is called inside this lock, so the lock order is load cache first,
            // then sensor cache.
            lock (sensorRenderer.SensorLoadContext)
            {
                if (!sensorRenderer.SensorLoadContext.ContainsKey(Key) || sensorRenderer.SensorLoadContext[Key] == null)
                    sensorRenderer.SensorLoadContext[Key] = Settings.TISF.getSensorLoadData(getSensorData(Key));
                return sensorRenderer.SensorLoadContext[Key];
            }
        }

        internal void resetSensorLoadData()
        {
            resetSensorLoadData(-1);
        }

        /// <summary>
        /// Any negative key clears all load data; otherwise only that key's entry is removed.
        /// Unlike resetSensorData, the key is not validated.
        /// </summary>
        internal void resetSensorLoadData(int Key)
        {
            lock (sensorRenderer.SensorLoadContext)
            {
                if (Key < 0)
                    sensorRenderer.SensorLoadContext.Clear();
                else
                    sensorRenderer.SensorLoadContext.Remove(Key);
            }
        }

        /// <summary>
        /// Linear search over the sensor settings: the first entry with a matching sensor number
        /// gives its key, and -1 means no match.
        /// </summary>
        private int SensorKeyFromSensorNumber(int SensorNr)
        {
            foreach (SpecificSensorSettings sensorSettings in Settings.SensorSettings.Values)
                if (sensorSettings.SensorNr == SensorNr)
                    return sensorSettings.Key;
            return -1;
        }
        /// <summary>
        /// Captures everything a context-menu item needs so that its Click handler can open a
        /// dialog later. The dialog is always requested at the fixed point (200, 200), whatever the
        /// mouse position.
        /// </summary>
        private class ContextDialogArgs
        {
            private List<object> Subjects { get; set; }
            private object Master { get; set; }
            private OpenContextDialog DialogFactory { get; set; }
            private ContextMenu Menu { get; set; }
            public ContextDialogArgs(ContextMenu menu, object master, List<object> subjects, OpenContextDialog factory)
            {
                Subjects = subjects;
                Master = master;
                DialogFactory = factory;
                Menu = menu;
            }
            public void Click(object sender, RoutedEventArgs e)
            {
                DialogFactory(Menu, Master, Subjects, new Point(200, 200));
            }
        }
        public delegate void OpenContextDialog(ContextMenu menu, object MasterObject, List<object> Subjects, Point At);
        public enum menuItemID { ViewOrientation, Reset }
        /// <summary>
        /// Overridden with an empty body, so the base class beam-data drawing does not run for this
        /// control.
        /// </summary>
        protected override void ShowBeamData(SensorDrawingSettings sensorSettings, int iSensor)
        {
        }

        /// <summary>
        /// Draws a sensor's beam outline as line strips. It returns early unless symbolic beams or
        /// beams on the plane are enabled, or when the sensor's buffer or vertex array is missing.
        /// </summary>
        protected override void ShowSymbolicBeam(int iSensor)
        {
            if (!((TargetDrawSettings)settings).ShowSensorBeamsSymbolic && !((TargetDrawSettings)settings).ShowBeamOnPlane)
                return;
            if (sensorBeamVertexBuffer == null || sensorBeamVertexBuffer.GetLength(0) <= iSensor || sensorBeamVertexBuffer[iSensor] == null || sensorBeamVertices[iSensor] == null)
                return;
            for (int v = 0; v < sensorBeamVertices[iSensor].Length; ++v)
            {
                // Every vertex is recoloured and uploaded again on each draw, so a change to
                // Settings.SensorColor shows up on the next frame.
                sensorBeamVertices[iSensor][v].Color = Settings.SensorColor.ToArgb();
            }
            sensorBeamVertexBuffer[iSensor].SetData(sensorBeamVertices[iSensor], 0, LockFlags.None);
            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            device.Transform.World = GetScaledWorld(false);
            device.SetStreamSource(0, sensorBeamVertexBuffer[iSensor], 0);
            // With more than five vertices, the outline is vertices 0-4 (four segments), plus 5-6
            // and 7-8 when present. For example, 9 vertices give three strips, and 6 vertices draw
            // only the first strip. Five or fewer vertices form one strip of n-1 segments.
            if (sensorBeamVertices[iSensor].Length > 5)
            {
                device.DrawPrimitives(PrimitiveType.LineStrip, 0, 4);
                if (sensorBeamVertices[iSensor].Length >= 7)
                    device.DrawPrimitives(PrimitiveType.LineStrip, 5, 1);
                if (sensorBeamVertices[iSensor].Length >= 9)
                    device.DrawPrimitives(PrimitiveType.LineStrip, 7, 1);
            }
            else
                device.DrawPrimitives(PrimitiveType.LineStrip, 0, sensorBeamVertices[iSensor].Length - 1);
        }


        /// <summary>
        /// Drawable coverage issue: the issue proxy plus one vertex buffer per polygon, either the
        /// target polygon or each AOI polygon.
        /// </summary>
        internal class DX3DCoverage : DX3DBaseObject
        {
            public CoverageIssueProxy issue { get; set; }
            public List<VertexBuffer> vertices { get; set; }

            /// <summary>
            /// A triangle strip of n points gives n-2 triangles. Without an AOI, only index 0
            /// counts, taken from the target polygon when a target exists. With an AOI, index i
            /// selects AOI polygon i. For example, a 6-point AOI polygon gives 4 triangles, and an
            /// index past the end gives 0.
            /// </summary>
            public int nbTriangles(int i)
            {
                if (!issue.isAOI)
                    return (i > 0 || !issue.hasTarget || issue.TargetPolygon == null || issue.TargetPolygon.Length < 3) ? 0 : (issue.TargetPolygon.Length - 2);
                else
                    return (i >= issue.AOI.Count || issue.AOI[i].Length < 3) ? 0 : (issue.AOI[i].Length - 2);
            }
            /// <summary>
            /// Locks the whole buffer (offset 0, size 0), fills it, and unlocks it in finally, so
            /// the buffer is released even if filling throws. A null buffer is ignored.
            /// </summary>
            public static void SetVertex(System.Windows.Point[] points, float level, VertexBuffer vb)
            {
                if (null == vb)
                    return;
                try
                {
                    CustomVertex.PositionTextured[] verts = (CustomVertex.PositionTextured[])vb.Lock(0, 0);
                    SetVertex(points, level, verts);
                }
                finally
                {
                    vb.Unlock();
                }
            }

            /// <summary>
            /// Texture coordinates run along the strip. The first two points map to (0,0) and
            /// (1,0). After that, points are taken two at a time, left u=0 and right u=1, with v
            /// alternating per pair: pair 2-3 gets v=1, pair 4-5 gets v=0, and pair 6-7 gets v=1
            /// again. The texture therefore mirrors back and forth along the polygon.
            /// </summary>
            private static void SetVertex(System.Windows.Point[] points, float level, CustomVertex.PositionTextured[] verts)
            {
                verts[0].Position = new Vector3((float)points[0].X, (float)points[0].Y, level);
                verts[0].Tu = 0;
                verts[0].Tv = 0;
                verts[1].Position = new Vector3((float)points[1].X, (float)points[1].Y, level);
                verts[1].Tu = 1;
                verts[1].Tv = 0;
                for (int i = 2; i < points.Length; ++i)
                {
                    verts[i].Position = new Vector3((float)points[i].X, (float)points[i].Y, level);
                    verts[i].Tu = 0;
                    verts[i].Tv = (i % 4 == 0) ? 0 : 1;
                    ++i;
                    verts[i].Position = new Vector3((float)points[i].X, (float)points[i].Y, level);
                    verts[i].Tu = 1;
                    verts[i].Tv = verts[i - 1].Tv;
                }
            }

            /// <summary>
            /// Disposes each buffer that is not already disposed and empties the list. doInit=false
            /// drops the list to null. doInit=true leaves an empty list, creating one if there was
            /// none.
            /// </summary>
            public void ResetVertices(bool doInit)
            {
                if (vertices != null)
                {
                    foreach (VertexBuffer vb in vertices)
                    {
                        if (!vb.Disposed)
                            vb.Dispose();
                    }
                    vertices.Clear();
                    if (!doInit)
                        vertices = null;
                }
                else if (doInit)
                    vertices = new List<VertexBuffer>();
            }

            /// <summary>
            /// Vertex buffers are released before the base object is disposed.
            /// </summary>
            public override void Dispose()
            {
                ResetVertices(false);
                base.Dispose();
            }
        }

        internal class DX3DCoverageRenderer : DX3DObjectRenderer
        {
            /// <summary>
            /// Four-vertex quad shared by every issue, drawn at each sensor position.
            /// </summary>
            private VertexBuffer CoverageVertices;
            /// <summary>
            /// Indices 0-3 are sensor markers: 1 for status 2 or higher, plus 2 when selected.
            /// Indices 4-9 are area fills: 4 or 5 by limit or criticality, plus 2 for a selected
            /// issue or background element, or plus 4 for a non-background AOI element.
            /// </summary>
            private Texture[] CoverageTextures = new Texture[10];

            public DX3DCoverageRenderer(IControlDX3D iControl, IViewProjection iTransform)
                : base(iControl, iTransform)
            {
            }

            public override void Dispose()
            {
                disposeCoverageVertices();
            }

            /// <summary>
            /// GPU resources are created on first use. FinalizeRenderTexture runs in finally, so it
            /// is always paired with PrepareRenderTexture. Any exception is swallowed and ends this
            /// pass early, skipping the remaining objects. Only objects on the requested layer are
            /// drawn.
            /// </summary>
            public override void Render(HashSet<IDX3DObject> drawObjects, DX3DLayers layer)
            {
                try
                {
                    assertCoverageVertices();
                    control.PrepareRenderTexture();
                    foreach (IDX3DObject x in drawObjects)
                    {
                        if (x.layer == layer)
                            render(x as DX3DCoverage);
                    }
                }
                catch { }
                finally { control.FinalizeRenderTexture(); }
            }

            private void render(DX3DCoverage issue)
            {
                // For example, status 2 on a selected issue gives texID 1 + 2 = 3.
                bool WithLimit = issue.issue.Issue.Status >= 2;
                int texID = WithLimit ? 1 : 0;
                if (issue.issue.IsSelected)
                    texID += 2;
                if (issue.issue.hasSensor)
                {
                    // The marker quad is moved to the sensor position and then through the
                    // control's world transform; two triangles cover the four-vertex quad.
                    control.Device3D.Transform.World = Matrix.Translation(SmartFrame.Generic.Interfaces.DX3D.Util.getVector(issue.issue.SensorAt, 0, 1)) * control.ToWorld;
                    control.Device3D.SetTexture(0, CoverageTextures[texID]);
                    control.Device3D.SetStreamSource(0, CoverageVertices, 0);
                    control.Device3D.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                }
                if (issue.issue.hasSecSensor)
                {
                    // Reuses the texture and stream source still bound by the primary sensor
                    // block.
                    control.Device3D.Transform.World = Matrix.Translation(SmartFrame.Generic.Interfaces.DX3D.Util.getVector(issue.issue.SecSensorAt, 0, 1)) * control.ToWorld;
                    control.Device3D.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                }
                else if (issue.issue.isAOI || issue.issue.hasTarget)
                {
                    // Area fills are drawn only when there is no secondary sensor. For example, a
                    // selected issue with status 2 uses texture 5 + 2 = 7.
                    texID = WithLimit ? 5 : 4;
                    if (issue.issue.IsSelected)
                        texID += 2;
                    // The identity world transform and the texture are set once, before the first
                    // polygon that has triangles; empty polygons are skipped without any state
                    // change.
                    bool textureSet = false;
                    for (int i = 0; i < issue.vertices.Count; ++i)
                    {
                        int nbTriangles = issue.nbTriangles(i);
                        if (0 < nbTriangles)
                        {
                            if (!textureSet)
                            {
                                textureSet = true;
                                control.Device3D.Transform.World = Matrix.Identity;
                                control.Device3D.SetTexture(0, CoverageTextures[texID]);
                            }
                            control.Device3D.SetStreamSource(0, issue.vertices[i], 0);
                            control.Device3D.DrawPrimitives(PrimitiveType.TriangleStrip, 0, nbTriangles);
                        }
                    }
                    // Each AOI element picks its own texture. A critical non-background element
                    // gives 5 + 4 = 9. A non-critical background element of a selected issue gives
                    // 4 + 2 = 6. The texture is rebound for every drawn polygon.
                    if (issue.issue.Issue.AOIElementsList != null && issue.issue.Issue.AOIElementsList.Count > 0)
                    {
                        foreach (object o in issue.issue.Issue.AOIElementsList.Keys)
                        {
                            foreach (AOIElement element in issue.issue.Issue.AOIElementsList[o])
                            {
                                texID = element.isCritical ? 5 : 4;
                                if (element.isBackground)
                                {
                                    if (issue.issue.IsSelected)
                                        texID += 2;
                                }
                                else
                                    texID += 4;
                                for (int i = 0; i < element.vertices.Count; ++i)
                                {
                                    int nbTriangles = element.nbTriangles(i);
                                    if (0 < nbTriangles)
                                    {
                                        control.Device3D.Transform.World = Matrix.Identity;
                                        control.Device3D.SetTexture(0, CoverageTextures[texID]);
                                        control.Device3D.SetStreamSource(0, element.vertices[i], 0);
                                        control.Device3D.DrawPrimitives(PrimitiveType.TriangleStrip, 0, nbTriangles);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Builds the quad and all ten textures together, so a null quad is enough to show that
            /// none exist. The lock on the texture array is shared with disposeCoverageVertices, so
            /// creation and release cannot interleave.
            /// </summary>
            private void assertCoverageVertices()
            {
                lock (CoverageTextures)
                {
                    if (null != CoverageVertices)
                        return;
                    CoverageVertices = new VertexBuffer(typeof(CustomVertex.PositionTextured),
                        4, control.Device3D, Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Managed);
                    // The quad is a square with its corner at (-10,-10) and side
                    // ToolTipMMoveThreshold, placed at level-3 depth.
                    DX3DImage.SetVertex(new Rectangle(new Point(-10, -10), new Size(ToolTipMMoveThreshold, ToolTipMMoveThreshold)), (float)DX3DPrimitive.ZofLevel(DX3DPrimitive.Levels.level3), CoverageVertices);

                    CoverageTextures[0] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.SensorCoverage, Usage.None, Pool.Managed);

                    CoverageTextures[1] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.SensorCoverageCrucial, Usage.None, Pool.Managed);

                    CoverageTextures[2] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.SensorCoverageSelected, Usage.None, Pool.Managed);

                    CoverageTextures[3] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.SensorCoverageCrucialSelected, Usage.None, Pool.Managed);

                    CoverageTextures[4] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.YellowMaterial_a128, Usage.None, Pool.Managed);

                    CoverageTextures[5] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.RedMaterial_a128, Usage.None, Pool.Managed);

                    CoverageTextures[6] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.YellowMaterial_a190, Usage.None, Pool.Managed);

                    CoverageTextures[7] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.RedMaterial_a190, Usage.None, Pool.Managed);

                    CoverageTextures[8] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.YellowMaterial_a128_striped, Usage.None, Pool.Managed);

                    CoverageTextures[9] = new Microsoft.DirectX.Direct3D.Texture(control.Device3D, Generic.Properties.Resources.RedMaterial_a128_striped, Usage.None, Pool.Managed);
                }
            }

            /// <summary>
            /// Resets the quad and every texture slot to null, so the next Render rebuilds them
            /// through assertCoverageVertices.
            /// </summary>
            private void disposeCoverageVertices()
            {
                lock (CoverageTextures)
                {
                    if (null != CoverageVertices && !CoverageVertices.Disposed)
                        CoverageVertices.Dispose();
                    CoverageVertices = null;

                    for (int i = 0; i < CoverageTextures.Length; ++i)
                    {
                        if (null != CoverageTextures[i] && !CoverageTextures[i].Disposed)
                            CoverageTextures[i].Dispose();
                        CoverageTextures[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to the Windows Forms control's own Invalidate, which requests a repaint.
        /// </summary>
        void IMDXRenderer.Invalidate()
        {
            ((System.Windows.Forms.Control)this).Invalidate();
        } 
    }
}

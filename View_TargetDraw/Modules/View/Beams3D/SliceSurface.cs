namespace SmartFrame.Modules.View.Beams3D
{
  using Generic;
  using Basic;
  using Microsoft.DirectX.Direct3D;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Drawing;
  using System.IO;
  using System.Windows;
  using Microsoft.DirectX;
  using App.Settings.Module.View;

    using SNRResult = Modules.View.TargetDraw.BeamVis.SNRResultIfc;
    using Util = Modules.View.TargetDraw.BeamVis.Util;
    using AntennaConfiguration = Modules.View.TargetDraw.BeamVis.AntennaConfiguration;
    using Point = System.Windows.Point;
    using Size = System.Drawing.Size;

  public class SliceSurface : TriangleListSurface<CustomVertex.PositionColored>
  {
    /// <summary>
    /// alpha values of the vertices
    /// </summary>
    private byte[] vAlpha;
    /// <summary>
    /// SNR value at which the maximum alpha value is reached
    /// </summary>
    private const double AlphaScalingMaxSNR = 80d;

    /// <summary>
    /// Create a surface representing one beam slice of given calculation results
    /// </summary>
    /// <param name="device"></param>
    /// <param name="settings"></param>
    /// <param name="intermediateResults"></param>
    /// <param name="sensor"></param>
    /// <returns></returns>
    public static SliceSurface Create(Microsoft.DirectX.Direct3D.Device device, BeamDrawingParamsIfc settings
      , SNRResult intermediateResults, SensorData sensor)
    {
      SliceSurface s = new SliceSurface(settings.AlphaValue);
      s.Update(device, settings, intermediateResults, sensor );
      return s;
    } //Create


    /// <summary>
    /// Create a surface representing one beam slice of given calculation results
    /// </summary>
    /// <param name="opacity"></param>
    private SliceSurface(byte opacity) : base(opacity)
    {
    } //SliceSurface

    /// <summary>
    /// Render the surface
    /// </summary>
    /// <param name="device"></param>
    /// <param name="renderMode"></param>
    /// <returns></returns>
    public override bool Render(Device device, SurfaceRenderMode renderMode)
    {
      if(nbIndices <= 0 || vertexBuffer == null || indexBuffer == null)
      {
        return false;
      }
      // The vertices carry no normals, so lighting is turned off and the vertex colours are used
      // directly.
      device.RenderState.Lighting = false;
      return base.Render(device, renderMode);
    } //Render


    protected override void initItem(int offset, object context)
    {
      return;
    } //initItem

    protected override void updateNormals()
    {
      return;
    } //updateNormals

    protected override void ensureColor()
    {
      return;
    } //ensureColor

    protected override void updateColor(int offset)
    {
      //a lot of resriction of indices cannot be done because slice has original number of vertexes but we calculate less
      if (offset < 0 || offset >= vertices.Length )
      {
        return;
      }
      // Rescales only the alpha channel and keeps the vertex's RGB.
      vertices[offset].Color = Color.FromArgb(
        vAlpha == null ? AlphaValue : Convert.ToByte(Math.Ceiling(vAlpha[offset] * Convert.ToDouble(AlphaValue) / 255d))
        , Color.FromArgb(vertices[offset].Color)
        ).ToArgb();
    } //updateColor

    protected override void updateVertices(object context)
    {
      if (1 > size.Width)
      {
        return;
      }
      // A single placeholder triangle is made invisible when nothing is drawable; the loop below
      // then finds no strips.
      if (1 == size.Width)
      { 
        vertices[2].Position = vertices[1].Position = vertices[0].Position =
          new Microsoft.DirectX.Vector3(0, 0, 0);
        vertices[2].Color = vertices[1].Color = vertices[0].Color =
          Color.Transparent.ToArgb();
        vAlpha[0] = vAlpha[1] = vAlpha[2] = 0;
      }
      Context c = context as Context;
      int[] aKeys = c.azimuthData.Keys.ToArray();
      // iV must advance exactly by the counts from getNbOfTriangles, or strips overwrite each
      // other in the vertex buffer.
      for (int iA = 0, iV = 0; iA < aKeys.Length - 1; iA++)
      {
        AzDescriptor d = c.azimuthData[aKeys[iA]];
        if (0 == d.nbTriangles)
        {
          continue;
        }
        updateVertices(iV, d, c.azimuthData[aKeys[iA + 1]], c);
        iV += d.nbTriangles * 3;
      }      
    } //updateVertices

    #region SliceSurface specific functions ===================================================
    /// <summary>
    /// update the slice
    /// </summary>
    /// <param name="device"></param>
    /// <param name="settings"></param>
    /// <param name="iR"></param>
    public void Update(Microsoft.DirectX.Direct3D.Device device, BeamDrawingParamsIfc settings
      , SNRResult iR, SensorData sensor)
    {
      double curPitch = sensor.Orientation.Pitch.Rad;
      Context c = new Context(iR, curPitch, getMaxRange(iR.AntennaPars, settings.SNRClipping));
      //save settings
      c.ZPos = settings.ZPos;
      c.SNRClip = settings.SNRClipping;
      c.PlainColor = settings.PlainColor;
      c.DrawMode = settings.DrawMode;
      c.RangeMode = settings.RangeMode;
      c.Thresholds = settings.ThresholdSettings;
      c.levels = settings.ThresholdSettings.Select(T => T.ThresholdLevel).ToList();
      //calculate rest of context
      c.sensorZPos.Z = sensor.Position.Z;
      // Set again here because ZPos was assigned before the sensor height was known.
      c.refPos.Z = sensor.Position.Z - c.ZPos;
      c.distances = getRefDistances(c);
      //init azimuth values
      initAzimuthData(c);
      int nbTrinalges = getNbOfTriangles(c);
      // vAlpha must be sized before base.Update, which calls updateVertices and writes into it.
      vAlpha = new byte[nbVerticesOfSize(new Size(nbTrinalges,1))];
      //now alpha is initialized with the correct size
      base.Update(device, new Size(nbTrinalges, 1), c);
    } //Update

    #region calculate vertex data
    /// <summary>
    /// initailize the azimuth data
    /// </summary>
    /// <param name="c">general context</param>
    private void initAzimuthData(Context c)
    {
      //calculate amount of function values
      int ang2Dec = Convert.ToInt32(Math.Floor( (c.intermediateResults.AntennaPars.AzimuthClipping + 1)));
      for(int i = -ang2Dec; i <= ang2Dec; i++)
      {
        AzDescriptor d = AzDescriptor.Create(i, c);
        if(d != null)
        {
          c.azimuthData[i] = d;
        }
      }      
    } //initAzimuthData

    /// <summary>
    /// calculate the number of triangles needed for drawing
    /// </summary>
    /// <param name="c">general context</param>
    /// <returns></returns>
    private int getNbOfTriangles(Context c)
    {
      int nb = 0;
      int[] keys = c.azimuthData.Keys.ToArray();
      for (int iA = 0; iA < keys.Length - 1; iA++)
      {
        c.azimuthData[keys[iA]].nbTriangles = getNbOfTriangles( c.azimuthData[keys[iA]], c.azimuthData[keys[iA + 1]], c );
        nb += c.azimuthData[keys[iA]].nbTriangles;
      }
      // At least one triangle so the buffers are never sized zero.
      return Math.Max(1, nb);
    } //getNbOfTriangles

    /// <summary>
    /// calculate the number of triangles required to draw these values
    /// total nb of values + 2 (for range(s) (one for each side))
    /// </summary>
    /// <param name="l"></param>
    /// <param name="h"></param>
    /// <returns></returns>
    private int getNbOfTriangles(AzDescriptor l, AzDescriptor h, Context c)
    {
      // Only neighbouring whole-degree azimuths form a strip; a gap from a skipped azimuth gives
      // zero triangles there.
      if (1 + l.az != h.az)
      {
        return 0;
      }
      // A strip between lists of n and m points needs n + m - 2 triangles; two more are reserved
      // for the range points inserted later.
      int nb = l.values.Count - 1 + (h.values.Count - 1);
      //only add 2 if there should be a range drawing
      if (BeamDrawingSettings.RangeModes.BeamOnly != c.RangeMode)
      {
        nb += 2;
      }
      return nb;
    } //getNbOfTriangles

    /// <summary>
    /// initialize the triangle list
    /// </summary>
    /// <param name="offset"></param>
    /// <param name="c"></param>
    private void updateVertices(int offset, AzDescriptor l, AzDescriptor h, Context c)
    {
      List<SNRValue> lValues = l.values.ToList();
      List<SNRValue> hValues = h.values.ToList();
      List<SNRValue> nTop = null;
      List<SNRValue> nBottom = null;
      // Splits each strip at the range point: values before it go into lValues/hValues (detection
      // area) and values after it into nTop/nBottom (area outside range).
      if(l.distLimit != null && h.distLimit != null) 
      {
        //range of both azimuth lines are lower than all values
        if (l.distLimit.d <= lValues[0].d && h.distLimit.d <= hValues[0].d)
        {
          nTop = lValues;
          lValues = null;
          nBottom = hValues;
          hValues = null;
          nTop.Insert(0, l.distLimit);
          nBottom.Insert(0, h.distLimit);
        }
        else
        if (l.distLimit.d >= lValues[lValues.Count - 1].d && h.distLimit.d >= hValues[hValues.Count - 1].d)
        {
          lValues.Add(l.distLimit);
          hValues.Add(h.distLimit);
        }
        else
        {
          // Both lines are cut at the nearer of the two ranges so the boundary between inner and
          // outer parts stays one straight edge.
          double minLimit = Math.Min(l.distLimit.d, h.distLimit.d);
          SNRValue  lLimit = (lValues.Any() 
            ? (minLimit <= lValues[0].d 
                ? lValues[0] //needed for updateVertex function to boild a triangle with area ~zero
                : (minLimit >= lValues[lValues.Count - 1].d
                    ? lValues[lValues.Count - 1] //needed for updateVertex function to boild a triangle with area ~zero
                    :getValue(l.levelAz, minLimit, l.dir, c)
                  )
              )
             : l.distLimit
              );
          insertValue(lValues , lLimit);
          nTop = lValues.Where(v => v.d >= lLimit.d).ToList();
          // A duplicate distance at the start would give a degenerate first triangle, so it is
          // dropped.
          if(1 < nTop.Count && nTop[1].d == nTop[0].d )
          {
            nTop.RemoveAt(0);
          }
          lValues.RemoveAll( v => v.d > lLimit.d);

          lLimit = (hValues.Any() 
            ? (minLimit <= hValues[0].d 
                ? hValues[0] //needed for updateVertex function to boild a triangle with area ~zero
                : (minLimit >= hValues[hValues.Count - 1].d 
                  ? hValues[hValues.Count - 1] //needed for updateVertex function to boild a triangle with area ~zero
                  : getValue(h.levelAz, minLimit, h.dir, c)
                )
              )
            : h.distLimit
            );
          insertValue(hValues , lLimit);
          nBottom = hValues.Where(v => v.d >= lLimit.d).ToList();
          if(1 < nBottom.Count && nBottom[1].d == nBottom[0].d )
          {
            nBottom.RemoveAt(0);
          }
          hValues.RemoveAll( v => v.d > lLimit.d);
        }
      }
      // Each call consumes one point from one line; the loop ends when two points remain in total.
      while((lValues?.Count ?? 0) + (hValues?.Count ?? 0) > 2) //(while not list is empty
      {
        updateTriangle(offset, lValues, hValues, l, h, 1d, c);
        offset += 3;
      }
      switch (c.RangeMode)
      {
        case BeamDrawingSettings.RangeModes.DetectionOnly:
          //hide the "upper" values
          if (nTop != null && nBottom != null)
          {
            int tC = Color.Transparent.ToArgb();
            // The space reserved for the outer triangles is filled with transparent zero-size
            // triangles so stale data from earlier updates is not drawn.
            for (int i = offset; i < offset + 3 * (nTop.Count + nBottom.Count - 2); i++)
            {
              vertices[i].Position = new Vector3(0, 0, 0);
              vertices[i].Color = tC;
              vAlpha[offset] = 0;
            }
          }
          break;

        case BeamDrawingSettings.RangeModes.Both:
          //ranges in both directions, regular merging between both 
          while ((nTop?.Count ?? 0) + (nBottom?.Count ?? 0) > 2)
          {
            // The outer area is drawn at 0.6 of the normal alpha to set it apart from the
            // detection area.
            updateTriangle(offset, nTop, nBottom, l, h, 0.6, c);
            offset += 3;
          }
          break;

        default:
          //Unexpected -> nothing to do
          break;
      }
      return;
    } //updateVertices

    /// <summary>
    /// fill values of the vertex and the index buffer for one triangle
    /// </summary>
    /// <param name="indexOffset">index into indexisOffset to fianl index</param>
    /// <param name="l">lower azimuth line</param>
    /// <param name="h">higher azimuth line</param>
    /// <param name="lD">descriptor of l</param>
    /// <param name="hD">descriptor of h</param>
    /// <returns></returns>
    private void updateTriangle(int indexOffset, IList<SNRValue> l, IList<SNRValue> h
      , AzDescriptor lD, AzDescriptor hD, double alphaFactor, Context c)
    {
      int tC = Color.Transparent.ToArgb();
      // A zero alpha factor blanks all triangles the two lists would use and consumes both lists
      // at once.
      if (0 == alphaFactor)
      {
        for (int i = indexOffset + 3 * (l.Count + h.Count - 2), f = indexOffset; f < i; f++)
        {
          vertices[f].Position = new Vector3(0, 0, 0);
          vertices[f].Color = tC;
          vAlpha[indexOffset] = 0;
        }
        l.Clear();
        h.Clear();
        return;
      }
      bool lowFirst = false;
      //first special cases
      if (1 != l.Count)
      {
        // When the other line has only one point left, only this line can advance.
        if (1 == h.Count)
        {
          lowFirst = true;
        }
        else
        {
          // Both lines start in the same band but only one changes band at the next point: the
          // line that changes later is advanced first so the band edge is met on both lines.
          if (l[0].lClass == h[0].lClass
            && l[1].lClass != h[1].lClass
            && (l[1].lClass == l[0].lClass || h[1].lClass == h[0].lClass)
             )
          { //we are very close to next level from beginning -> use it as beginning
            // Ratio compares the edge lengths each choice would create; beyond 1:5 either way the
            // shorter edge wins regardless of the band rule.
            double ratio = (l[1].d - l[0].d + (lD.dir * l[1].d - hD.dir * h[0].d).Length)
              / (h[1].d - h[0].d + (lD.dir * l[0].d - hD.dir * h[1].d).Length);
            //if higher has very small valuee compared to lower -> lower first
            if (ratio < 0.2)
            {
              lowFirst = true;
            }
            else if (!(ratio < 5))
            {
              lowFirst = false;
            }
            //chekc which azimuth has merge sooner -> it should be the lower line
            else if (l[1].lClass == l[0].lClass)
            {
              lowFirst = true;
            }
            else
            {
              lowFirst = false;
            }
          }
          else
          { //no very special case -> chose line that shortens to least 
            // Advances the line that gives the shorter new diagonal, keeping triangles close to
            // even.
            lowFirst = l[1].d - l[0].d + (lD.dir * l[1].d - hD.dir * h[0].d).Length
              < h[1].d - h[0].d + (lD.dir * l[0].d - hD.dir * h[1].d).Length;
          }
        }
      }
      //in case of self condition -> used calculated values of it
      if (lowFirst)
      {
        updateVertex(indexOffset, l[0], lD, alphaFactor, c);
        updateVertex(indexOffset + 1, l[1], lD, alphaFactor, c);
        updateVertex(indexOffset + 2, h[0], hD, alphaFactor, c);
        l.RemoveAt(0);
      }
      else
      {
        updateVertex(indexOffset, h[0], hD, alphaFactor, c);
        updateVertex(indexOffset + 1, l[0], lD, alphaFactor, c);
        updateVertex(indexOffset + 2, h[1], hD, alphaFactor, c);
        h.RemoveAt(0);
      }
    } //updateTriangle

    /// <summary>
    /// calculate values of vertex at the given offset from given descriptors
    /// </summary>
    /// <param name="offset">index into vertices and vAlpha to fill information</param>
    /// <param name="v">data value</param>
    /// <param name="azD">information about base azimuth</param>
    /// <param name="c">general drawing context</param>
    private void updateVertex(int offset, SNRValue v
      , AzDescriptor azD, double alphaFactor, Context c)
    {
      vertices[offset].Position = new Vector3((float)(v.d * azD.dir.X), (float)(v.d * azD.dir.Y), c.ZPos);
      // Below the clip level the vertex is fully transparent no matter the mode.
      if (v.snr < c.SNRClip)
      {
        vertices[offset].Color = Color.Transparent.ToArgb();//result has to be transperent -> cannot make use of this alpha
        vAlpha[offset] = 0;
        return;
      }
      byte red = c.PlainColor.R;
      byte green = c.PlainColor.G;
      byte blue = c.PlainColor.B;

      switch (c.DrawMode)
      {
        case BeamDrawingSettings.DrawModes.PlainAlpha:
          vAlpha[offset] = getAlpha(v.snr, c.SNRClip, alphaFactor);
          break;

        case BeamDrawingSettings.DrawModes.Thresholds:
          //get color and upper level fo the class
          double nextClass = Util.ColorMappingSNR(v.snr, c.Thresholds, out red, out green, out blue);
          // Alpha is capped at the upper bound of the point's band, so all points in one band
          // reach at most the same opacity.
          vAlpha[offset] = getAlpha(v.snr < nextClass ? v.snr : nextClass , c.SNRClip, alphaFactor);
          break;

        case BeamDrawingSettings.DrawModes.Rainbow:
          vAlpha[offset] = getAlpha(v.snr, c.SNRClip, alphaFactor);
          //scalimg from -1...1 which will be mapped to jet color
          Util.ColorMappingJET(2 * (v.snr - c.SNRClip) / (AlphaScalingMaxSNR - c.SNRClip) - 1, out red, out green, out blue);
          break;

        default:
          //Unexpected -> use plain color Alpha
          vAlpha[offset] = getAlpha(v.snr, c.SNRClip, alphaFactor);
          break;
      }
      // Final alpha is the per-vertex alpha scaled by the surface opacity, e.g. 128 with opacity
      // 200 gives ceil(100.4) = 101.
      vertices[offset].Color = Color.FromArgb(
        Convert.ToByte(Math.Ceiling(vAlpha[offset] * Convert.ToDouble(AlphaValue) / 255d)), red, green, blue
        ).ToArgb();
    } //updateVertex

    #region utility calculation functions
    /// <summary>
    /// calculate all values of range for the given direction
    /// </summary>
    /// <param name="levelAz">multiplication of azimuth values of opposite direction</param>
    /// <param name="factor">limit the maximum range of the test to this factor</param>
    /// <param name="vDir">direction for test</param>
    /// <param name="c">general context</param>
    /// <returns>List of test points sorted by distance</returns>
    private static IList<SNRValue> getCalculated(double levelAz, double factor, System.Windows.Vector vDir, Context c)
    {

      IList<double> distances = getDistances(levelAz, factor, vDir, c);
      if (distances == null)
      {
        return null;
      }
      //delete similar values in the beginning and at the end of array
      for (int i = distances.Count - 2; i > 0; i--)
      {
        if (0.4 > Math.Abs(distances[i + 1] - distances[i]))
        {
          distances.RemoveAt(i);
        }
      }
      //also delete at the beginning ecept there is only one element
      if (1 < distances.Count && 0.4 > Math.Abs(distances[1] - distances[0]))
      {
        distances.RemoveAt(1);
      }
      List<SNRValue> nVals = new List<SNRValue>();
      //get the values for the distances
      foreach (double d in distances)
      {
        nVals.Add(getValue(levelAz, d, vDir, c));
      }
      //delete similar values in the beginning and at the end of array
      for (int i = nVals.Count - 2; i > 0; i--)
      {
        if (0.5 > Math.Abs(nVals[i + 1].snr - nVals[i].snr))
        {
          nVals.RemoveAt(i);
        }
      }
      //also delete at the beginning ecept there is only one element
      if (1 < nVals.Count && 0.5 > Math.Abs(nVals[1].snr - nVals[0].snr))
      {
        nVals.RemoveAt(1);
      }
      //if no threshold-values are required -> return merged nVals
      switch(c.DrawMode)
      { 
        case BeamDrawingSettings.DrawModes.PlainAlpha:
        case BeamDrawingSettings.DrawModes.Rainbow:
          return nVals;

        case BeamDrawingSettings.DrawModes.Thresholds:
        default:
          break;
      }
      //calulate the level transitions (exact values of level crossings, i.e. representing beam only (no area))
      List<SNRValue> thresholdVals = new List<SNRValue>();
      // Walks pairs from the far end; each pair yields the crossings of all levels that lie
      // between their SNR values.
      for (int i = nVals.Count - 2; i >= 0; i--)
      {
        //get values of threshold transitions
        List<SNRValue> nThrValsOfSensor = getThresholdValues(nVals[i], nVals[i + 1], c, vDir, levelAz);
        if (nThrValsOfSensor.Any())
        {
          thresholdVals.AddRange(nThrValsOfSensor);
        }
      }
      // Extra samples at ±0.3 and ±0.7 around each crossing give each band edge a visible width
      // instead of a single line.
      if (2 <= thresholdVals.Count)
      {
        //calculate some values around every threshold transition so that there is an area around the bean part of transition
        foreach (SNRValue v in thresholdVals.ToArray())
        {
          thresholdVals.Add(getValue(levelAz, v.d + 0.3, vDir, c));
          thresholdVals.Add(getValue(levelAz, v.d - 0.3, vDir, c));
          thresholdVals.Add(getValue(levelAz, v.d + 0.7, vDir, c));
          thresholdVals.Add(getValue(levelAz, v.d - 0.7, vDir, c));
        }
        //insert on sorted position (for speed onl starting from the end -> since added values are the nearest to the edges)
        thresholdVals = thresholdVals.OrderByDescending(o => -o.d).ToList();
        for (int i =0 ; i < thresholdVals.Count ; i++)
        {
          insertValue(nVals, thresholdVals[i]);
        }
      }
      return nVals;
    } //getCalculated

    /// <summary>
    /// get the calculated value at the given distance in the given direction
    /// </summary>
    /// <param name="levelAz">multiplication of azimuth values of opposite direction</param>
    /// <param name="dist">distance of value</param>
    /// <param name="vDir">direction of value</param>
    /// <param name="c">general info</param>
    /// <returns></returns>
    private static SNRValue getValue(double levelAz, double dist, Vector vDir, Context c)
    {
      Vector3 pos = new Vector3((float)(dist * vDir.X), (float)(dist * vDir.Y), c.ZPos);
      // Pitch is measured from the sensor height above the slice and the x coordinate plus the
      // sensor elevation, then shifted by 90 degrees because LevelPitch is indexed from 0 rather
      // than -90.
      double pitch = BaseAngle.Rad2Deg(Math.Atan2(c.refPos.Z, pos.X) + c.elevation);
      double levelPitch = c.intermediateResults.LevelPitch(Convert.ToSingle(pitch + 90));
      // SNR in dB from the radar equation: level product over distance to the fourth power, e.g.
      // levelAz*levelPitch = 1e8 at 10 m gives 10*log10(1e8/1e4) = 40 dB.
      return new SNRValue(10 * Math.Log10(levelAz * levelPitch / Math.Pow((c.sensorZPos - pos).Length(), 4)), dist, c);
    } //getValue

    /// <summary>
    /// insert a value into a distance sorted list
    /// </summary>
    /// <param name="l">list to insert</param>
    /// <param name="v">value to insert</param>
    /// <returns>index of the inserted element</returns>
    private static int insertValue(IList<SNRValue> l, SNRValue v)
    {
      // Appends when the list is empty or the value is not smaller than the last; otherwise
      // inserts before the first element with equal or larger distance, so equal distances keep
      // the new value first.
      if(!l.Any() || v.d >= l[l.Count -1].d)
      {
        l.Add(v);
      }
      else
      {
        for(int i = 0; i < l.Count; i++)
        {
          if(l[i].d >= v.d)
          {
            l.Insert(i,v);
            return i;
          }
        }
      }
      return l.Count - 1;
    } //insertValue

    /// <summary>
    /// calculate the values at which the threshold transition occur
    /// </summary>
    /// <param name="sOrg">starting value</param>
    /// <param name="eOrg">ending value</param>
    /// <returns></returns>
    private static List<SNRValue> getThresholdValues(SNRValue sOrg, SNRValue eOrg, Context c, Vector vDir, double levelAz)
    {
      List<SNRValue> ret = new List<SNRValue>();
      SNRValue slv = new SNRValue(sOrg);
      SNRValue elv = new SNRValue(eOrg);
      // Levels are expected ascending; the loop breaks at the first level not reached by either
      // end, and moves the start or end onto each found crossing so later levels are searched in
      // the narrower interval.
      foreach (float lv in c.levels)
      {
        if (slv.snr < lv)
        {//s < level
          if(elv.snr <= lv)
          { //e <= level -> iterator passed level
            break;
          }
          //s < level < e  -> this component belongs to level
          SNRValue nVal = getDistanceOfLevel(slv, elv, lv, c, vDir, levelAz);
          ret.Add(nVal);
          slv = new SNRValue(nVal);
        }
        else
        { //s >= level
          if (elv.snr <= lv)
          {//e <= level <= s
            SNRValue nVal = getDistanceOfLevel(slv, elv, lv, c, vDir, levelAz);
            ret.Add(nVal);
            elv = new SNRValue(nVal);
          }
        }
      }
      return ret;
    } //getThresholdValues

    /// <summary>
    /// calculate all the distances for the list of test value
    /// methods tests whether values are imental or above the clipping level and finds the limit values
    /// </summary>
    /// <param name="factor">factor for reference distances</param>
    /// <param name="vDir">normal vector of direction</param>
    /// <returns>list of distances for pairs of test points with equal distance</returns>
    private static IList<double> getDistances(double levelAz, double factor, System.Windows.Vector vDir, Context c)
    {
      SNRValue sTop = new SNRValue(0, c.distances[0], c);
      int indexStartTop = 0;
      SNRValue eTop = new SNRValue(0, c.distances[0] + factor * (c.distances[c.distances.Count - 1] - c.distances[0]), c);
      int indexEndTop = c.distances.Count - 1;
      SNRValue sBottom = new SNRValue(0, c.distances[0] + factor * (c.distances[c.distances.Count - 1] - c.distances[0]), c);
      int indexStartBottom = c.distances.Count - 1 ;
      SNRValue eBottom = new SNRValue(0, c.distances[0], c);
      // Scans outward from the start until the first distance at or above the clip level; the last
      // below-clip point becomes the start bracket.
      for (int i = 0; i < indexEndTop; i++)
      {//find first legal distance from outside fomring the beginning
        double dist = c.distances[0] + factor * (c.distances[i] - c.distances[0]);
        Vector3 pos = new Vector3((float)(vDir.X * dist), (float)(vDir.Y * dist), c.ZPos);
        double pitch = BaseAngle.Rad2Deg(Math.Atan2(c.refPos.Z, pos.X) + c.elevation);
        double levelPitch = c.intermediateResults.LevelPitch(Convert.ToSingle(pitch + 90));
        double val = 10.0 * Math.Log10(levelAz * levelPitch / Math.Pow((c.sensorZPos - pos).Length(), 4));
        if (val < c.SNRClip)
        {
          indexStartTop = i;
          sTop.d = dist;
          sTop.snr = val;
        }
        else
        {
          indexStartBottom = i;
          sBottom.d = dist;
          sBottom.snr = val;
          break;
        }
      }
      // Same scan from the far end inward, stopping at the first in-beam point found from outside.
      for (int i = indexEndTop; i > indexStartBottom; i--)
      {//find first legal distance from outside fomring the ending
        double dist = c.distances[0] + factor * (c.distances[i] - c.distances[0]);
        Vector3 pos = new Vector3((float)(vDir.X * dist), (float)(vDir.Y * dist), c.ZPos);
        double pitch = BaseAngle.Rad2Deg(Math.Atan2(c.refPos.Z, pos.X) + c.elevation);
        double levelPitch = c.intermediateResults.LevelPitch(Convert.ToSingle(pitch + 90));
        double val = 10.0 * Math.Log10(levelAz * levelPitch / Math.Pow((c.sensorZPos - pos).Length(), 4));
        if (val < c.SNRClip)
        {
          indexEndTop = i;
          eTop.d = dist;
          sTop.snr = val;
        }
        else
        {
          eBottom.d = dist;
          eBottom.snr = val;
          break;
        }
      }
      // Fewer than two grid points between the first and last below-clip points means no beam
      // cells, and the caller drops this azimuth.
      if (indexStartTop >= indexEndTop - 1)
      {//no enough values in range left
        return null;
      }
      //test wether the limits of the beam shoud be extended
      getDistanceOfLevel(eBottom, eTop, c.SNRClip, c, vDir, levelAz);
      getDistanceOfLevel(sTop, sBottom, c.SNRClip, c, vDir, levelAz);
      sTop.d = Math.Max(0, sTop.d);
      List<double> ret = new List<double>(c.distances);
      // Rescales the reference grid so it spans sTop..eTop; when the grid has zero length the
      // factor is 0 and every distance collapses to sTop.
      factor = CalcUtil.IsEqual(c.distances[c.distances.Count - 1] - c.distances[0], 0, 0.1) 
        ? 0 : (eTop.d - sTop.d) / (c.distances[c.distances.Count - 1] - c.distances[0]);
      for (int i = 0; i < ret.Count; i++)
      {
        ret[i] = sTop.d + factor * (c.distances[i] - c.distances[0]);
      }
      return ret;
    }//GetDistances

    /// <summary>
    /// get range of given SNR value
    /// </summary>
    /// <param name="sOrg">limited range</param>
    /// <param name="eOrg">start range</param>
    /// <param name="at">level value</param>
    /// <param name="levelAz">multiplication of values of opposite direction</param>
    /// <param name="vDir">direction of value</param>
    /// <param name="c">general context</param>
    /// <returns>calculcated value at transition</returns>
    private static SNRValue getDistanceOfLevel(SNRValue sOrg, SNRValue eOrg, double at, Context c, Vector vDir, double levelAz)
    {
      SNRValue s = new SNRValue(sOrg);
      SNRValue e = new SNRValue(eOrg);
      // Computed once from the original end points; if both have equal SNR the search still
      // narrows but the side choice is fixed to the rising case.
      bool sLower = 0 > e.snr - s.snr;
      while (s.d < e.d - 0.5)
      {
        // Search step takes one third off the far end rather than halving; it ends once the
        // bracket is under 0.5 and returns its midpoint labelled with the level value itself.
        double dist = e.d - (e.d - s.d) / 3;
        Vector3 pos = new Vector3((float)(vDir.X * dist), (float)(vDir.Y * dist), c.ZPos);
        double pitch = BaseAngle.Rad2Deg(Math.Atan2(c.refPos.Z, pos.X) + c.elevation);
        double levelPitch = c.intermediateResults.LevelPitch(Convert.ToSingle(pitch + 90));
        double val = 10.0 * Math.Log10(levelAz * levelPitch / Math.Pow((c.sensorZPos - pos).Length(), 4));
        // XOR flips the test when SNR falls from s to e, so s always stays on the side where the
        // value is below the level relative to the direction of travel.
        if (val < at ^ sLower)
        {
          s.d = dist;
          s.snr = val;
        }
        else
        {
          e.d = dist;
          e.snr = val;
        }
      }
      return new SNRValue(at, (s.d + e.d) / 2, c);
    } //getDistanceOfLevel
    

    /// <summary>
    /// get the alpha value of the given SNR value with given max alpha value
    /// </summary>
    /// <param name="SNR">checked SNR value</param>
    /// <returns>alpha value between 0 und 255</returns>
    private static byte getAlpha(double SNR, double minSNR, double factor)
    {
      return getAlphaOfSNR(255, SNR, minSNR, AlphaScalingMaxSNR, factor);
    } //getAlpha

    /// <summary>
    /// get the alpha value of the given SNR value with given max alpha value
    /// </summary>
    /// <param name="MaxAlpha">maximum alpha value, may be 0 (->alpha = 0),
    /// void screen is -1 (in meaning of -infinity)</param>
    /// <param name="SNR">CUK value to evaluate</param>
    /// <param name="maxSNR">stop value, may be 0 (-> no SNR detected in area)</param>
    /// <returns></returns>
    private static byte getAlphaOfSNR(byte MaxAlpha, double SNR, double minSNR, double maxSNR, double factor)
    {
      if (SNR <= minSNR)
      { //we need absolute alpha 0
        return 0;
      }
      if (SNR >= maxSNR)
      {
        // Linear from 0 at minSNR to MaxAlpha*factor at maxSNR; e.g. clip 5, 42.5 dB, factor 1
        // gives 127.
        return (byte)(MaxAlpha * factor);
      }
      return (byte)(MaxAlpha * factor * (SNR - minSNR) / (maxSNR - minSNR));
    } //getAlphaOfSNR

    /// <summary>
    /// get maximum range of the given beam
    /// </summary>
    /// <param name="par">basic antenna parameters</param>
    /// <param name="minSNR">some more info needed</param>
    /// <returns>range at maxSNR</returns>
    private static double getMaxRange(AntennaConfiguration.AntennaParameters par, double minSNR)
    {
      // Without antenna parameters a fixed range of 100 is used so the distance grid can still be
      // built.
      return par == null ? 100 : (par.RangeAtSNR * getBeamSizeScale(par.SNRAtRange, minSNR));
    } //getMaxRange

    /// <summary>
    /// get range of beam at given SNR
    /// </summary>
    /// <param name="SNRAtRange">value of SNR that corresponds (AntennaParamters.AntennaRange)?</param>
    /// <param name="forSNR">SNR at which height should be calculated</param>
    /// <returns>the range of the beam at given SNR</returns>
    private static double getBeamSizeScale(double SNRAtRange, double forSNR)
    {
      // Fourth root because received power falls with distance^4; e.g. SNRAtRange 20 and forSNR 10
      // give (10^1.01)^0.25, about 1.79 times RangeAtSNR. The extra 0.1 dB widens the range
      // slightly so the clip level is just inside it.
      return Math.Pow(Math.Pow(10, (SNRAtRange - forSNR + 0.1) * 0.1), 0.25);
    } //getBeamSizeScale

    /// <summary>
    /// get the reference distance in given direction 
    /// </summary>
    /// <param name="c">general information</param>
    /// <returns></returns>
    private static List<double> getRefDistances(Context c)
    {
      double refHeight = c.refPos.Z;
      double refPitch = c.elevation;
      double clipping = c.intermediateResults.AntennaPars.ElevationClipping;
      // Reference distance is at least the height of the sensor above the slice and at most 1000,
      // so huge ranges do not explode the distance grid.
      double refDist2Top = Math.Max(refHeight, Math.Min(c.maxRange, 1000f));
      double sPitch = BaseAngle.Deg2Rad(clipping);
      Point x0 = new Point(-refDist2Top, 0);
      Point xNext = new Point(refDist2Top, 0);
      Point xRef = new Point(0, refHeight);
      Point xHigh = new Point(Math.Cos(refPitch + sPitch) * refDist2Top, refHeight + Math.Sin(refPitch + sPitch) * refDist2Top);
      Point xLow = new Point(Math.Cos(refPitch - sPitch) * refDist2Top, refHeight + Math.Sin(refPitch - sPitch) * refDist2Top);
      Point intX = new Point(double.PositiveInfinity, 0);
      Point intY = new Point(double.PositiveInfinity, 0);
      Point intZ = new Point(double.PositiveInfinity, 0);
      List<Point> inters = new List<Point>();
      if (VectorCalc.getSegmentIntersection(xRef, xHigh, x0, xNext, ref intX))
      {
        inters.Add(intX);
      }
      if (VectorCalc.getSegmentIntersection(xRef, xLow, x0, xNext, ref intY))
      {
        inters.Add(intY);
      }
      if (VectorCalc.getSegmentIntersection(xHigh, xLow, x0, xNext, ref intZ))
      {
        inters.Add(intZ);
      }
      // With fewer than two intersections there is no footprint; four zeros keep later indexing of
      // distances[0] and the last element valid.
      if (inters.Count < 2)
      { //should not appear because of pre-checks
        return new List<double>() { 0, 0, 0, 0 };
      }
      double min = refDist2Top;
      double max = -refDist2Top;
      foreach (Point p in inters)
      {
        min = Math.Min(min, p.X);
        max = Math.Max(max, p.X);
      }
      // Four anchor points half a metre apart around each end of the beam footprint; the loop then
      // fills the gap between index 3 and 4 going downward from max.
      List<double> ret = new List<double>() { min - 1, min - 0.5, min, min + 0.5, max - 1, max - 0.5, max, max + 0.5 };
      double cur = max;
      // Step size shrinks as the distance gets smaller, so near the sensor the grid is dense (0.5)
      // and far away coarse (20). AlphaScalingMaxSNR is only used here as the 80 boundary of the
      // step table.
      while (true)
      {
        if (Math.Abs(cur) > 200)
        {
          cur -= 20;
        }
        else if (Math.Abs(cur) > 120)
        {
          cur -= 10;
        }
        else if (Math.Abs(cur) > AlphaScalingMaxSNR)
        {
          cur -= 5;
        }
        else if (Math.Abs(cur) > 50)
        {
          cur -= 2;
        }
        else if (Math.Abs(cur) > 20)
        {
          cur -= 1;
        }
        else
        {
          cur -= 0.5;
        }
        // Stops once the next value would drop below min + 0.5, keeping the list ascending because
        // each value is inserted at index 4 before the larger ones.
        if (cur < ret[3])
        {
          break;
        }
        ret.Insert(4, cur);
      }
      return ret;
    } //getRefDistances

    #endregion utility calculation functions

    #endregion calculate vertex data

    #endregion SliceSurface specific functions =================================================

    #region inner classes ======================================================================
    /// <summary>
    /// structure  for calculated distance
    /// </summary>
    class SNRValue
    {
      /// <summary>
      /// calculated distance
      /// </summary>
      public double d;
      /// <summary>
      /// signal-noise gatio at this distance
      /// </summary>
      public double snr;
      /// <summary>
      /// index of the thresholds between which is contained
      /// </summary>
      public int lClass;

      /// <summary>
      /// construct of datasctructure
      /// </summary>
      /// <param name="snr">signal noise ratio in dB</param>
      /// <param name="dist">distance</param>
      public SNRValue(double snr, double dist, Context c)
      {
        this.snr = snr;
        this.d = dist;
        if(BeamDrawingSettings.DrawModes.Thresholds == c.DrawMode)
        {
          this.lClass = c.getClass(this);
        }
      } //CUKValue

      /// <summary>
      /// second constructor -> copy
      /// </summary>
      /// <param name="oth"></param>
      public SNRValue(SNRValue oth)
      {
        this.d = oth.d;
        this.snr = oth.snr;
        this.lClass = oth.lClass;
      } //CUKValue

    } //CUKValue

    /// <summary>
    /// information sotred for one azimuth vector
    /// </summary>
    class AzDescriptor
    {
      /// <summary>
      /// direction vector
      /// </summary>
      public readonly Vector dir;
      /// <summary>
      /// value of beam for this azimuth vector
      /// </summary>
      public double levelAz;
      /// <summary>
      /// displayed range at this azimuth direction
      /// </summary>
      public SNRValue distLimit;
      /// <summary>
      /// calculated values of this azimuth vector
      /// </summary>
      public IList<SNRValue> values;
      /// <summary>
      /// number of triangles needed for representation of this azimuth descriptor
      /// </summary>
      public int nbTriangles;
      /// <summary>
      /// azimuth value of this direction
      /// </summary>
      public readonly int az;

      /// <summary>
      /// simple cosntructor
      /// </summary>
      /// <param name="azimuth">azimuth value /// </param>
      public AzDescriptor(int azimuth)
      {
        this.az = azimuth;
        this.dir = new Vector(Math.Cos(BaseAngle.Deg2Rad(az)), Math.Sin(BaseAngle.Deg2Rad(az)));
      } //AzDescriptor

      /// <summary>
      /// initialize value
      /// </summary>
      /// <param name="azimuth">azimuth for which vector should be calcualted </param>
      /// <param name="c">general infortmation</param>
      /// <returns>new azimuth descriptor if there are any valid informations</returns>
      public static AzDescriptor Create(int azimuth, Context c)
      {
        AzDescriptor ret = new AzDescriptor(azimuth);
        try
        {
          ret.levelAz = c.intermediateResults.LevelYaw(Convert.ToSingle(ret.az + 90));
          // Distance at which the SNR on the boresight pitch reaches the clip level: fourth root
          // of levelPitch*levelAz/10^(clip/10), never below the first reference distance.
          double rDist = Math.Max(c.distances[0], Math.Sqrt(Math.Sqrt(c.intermediateResults.LevelPitch(90f) * ret.levelAz / Math.Pow(10, c.SNRClip / 10))));
          //calculate donw one step, then we catch critical cases
          double factor = Math.Max(0, (rDist - c.distances[0]) / (c.maxRange - c.distances[0]));
          // A factor near zero means the beam does not reach past the first reference distance
          // here, so the azimuth is skipped.
          if (CalcUtil.IsEqual(factor, 0, 0.01))
          {
            return null;
          }
          ret.values = getCalculated(ret.levelAz, factor, ret.dir, c);
          if (!(ret.values?.Any() ?? false))
          {
            return null;
          }
          if (BeamDrawingSettings.RangeModes.BeamOnly != c.RangeMode)
          { //draw range for this azimuth only if this should be done
            double antennaRangeAtAzimuth = c.intermediateResults.AntennaPars.GetMaxRange(new Angle180180(azimuth));
            // The range marker is clamped to the first or last sampled value so it always lies on
            // a computed point.
            if (antennaRangeAtAzimuth >= ret.values[ret.values.Count - 1].d)
            { //range is only up to last value
              ret.distLimit = ret.values[ret.values.Count - 1];
            }
            else if (antennaRangeAtAzimuth <= ret.values[0].d)
            {//range is only up to first value
              ret.distLimit = ret.values[0];
            }
            else
            { //range between this two values -> recalculate dist of Antenna Range between this two values
              ret.distLimit = getValue(ret.levelAz, antennaRangeAtAzimuth, ret.dir, c);
            }
          }
        }
        catch
        {
          ret = null;
        }
        return ret;
      } //CreateNew
    } // AzDescriptor

    /// <summary>
    /// general context of calculations
    /// </summary>
    class Context
    {
      /// <summary>
      /// results of beam intensity calculations
      /// </summary>
      public SNRResult intermediateResults;
      /// <summary>
      /// elevation angle of used antenna
      /// </summary>
      public double elevation;
      /// <summary>
      /// maximum range of antenna (recalculated from data of calculatnio results
      /// </summary>
      public double maxRange;

      /// <summary>
      /// z position of the slice surface
      /// </summary>
      public float ZPos
      {
        get
        {
          return _ZPos;
        }
        set
        {
          // refPos.Z is kept as sensor height minus slice height, so sensorZPos must be set before
          // ZPos for it to be right.
          refPos.Z = sensorZPos.Z - value;
          _ZPos = value;
        }
      }
      /// <summary>
      /// user-defined SNR-thresholds if this mode is used
      /// </summary>
      public IList<ThresholdDrawingSettings> Thresholds { get; set; }
      /// <summary>
      /// same list of floats as thresholds -> helper
      /// </summary>
      public List<float> levels { get; set; }
      /// <summary>
      /// list of reference disatnces
      /// containing distances in the right dimension of the given lev pitches
      /// </summary>
      public List<double> distances = new List<double>() { 0, 0 };
      /// <summary>
      /// list of indices of invalid entries
      /// </summary>
      public List<int> invalidX = new List<int>();
      /// <summary>
      /// distance in -z direction of slice surface to sensor
      /// </summary>
      public const float sliceZDef = 0.5f;
      /// <summary>
      /// default z position of the sensor
      /// </summary>
      public const float sensorZDef = 5f;
      /// <summary>
      /// distance in -z direction of slice surface to sensor
      /// </summary>
      public float _ZPos = sliceZDef;
      /// <summary>
      /// color of the entire plain if it should be a colored surface
      /// </summary>
      public System.Drawing.Color PlainColor = Color.Blue;
      /// <summary>
      /// calclip value
      /// </summary>
      public float SNRClip { get; set; } = 5;
      /// <summary>r
      /// mode how alpha channels are created
      /// </summary>
      public BeamDrawingSettings.DrawModes DrawMode { get; set; } = BeamDrawingSettings.DrawModes.Rainbow;
      /// <summary>
      /// mode how non detection area is displayed
      /// </summary>
      public BeamDrawingSettings.RangeModes RangeMode { get; set; } = BeamDrawingSettings.RangeModes.Both;
      /// <summary>
      /// position in slice or sensor coordinates
      /// </summary>
      public Vector3 refPos = new Vector3(0, 0, 5 - sliceZDef);
      /// <summary>
      /// sensor position
      /// </summary>
      public Vector3 sensorZPos = new Vector3(0, 0, sensorZDef);
      /// <summary>
      /// positions of azimuth lines
      /// </summary>
      public Dictionary<int, AzDescriptor> azimuthData = new Dictionary<int, AzDescriptor>();

      /// <summary>
      /// constructor of context
      /// </summary>
      /// <param name="iR">results of beam intensity calculations</param>
      /// <param name="el">elevation angle of used antenna</param>
      /// <param name="range">maximum range of result</param>
      public Context(SNRResult iR, double el, double range)
      {
        intermediateResults = iR;
        elevation = el;
        maxRange = range;
      } //Context

      #region access functions
      /// <summary>
      /// get the class of the given value (index of threshold list of thi context, start with 1 as most low)
      /// </summary>
      /// <param name="v">value to check</param>
      /// <returns></returns>
      public int getClass(SNRValue v)
      {
        for(int i = levels.Count - 1; 0 <= i ; i--)
        {
          if(v.snr >= levels[i])
          {
            // The class is the floor of the highest level reached, not its list index; 0 means
            // below all levels.
            return Convert.ToInt32(Math.Floor(levels[i]));
          }
        }
        return 0;
      } //getClass
      #endregion access functions

    } //Context
    #endregion inner classes ===================================================================
  } //SliceSurface
}

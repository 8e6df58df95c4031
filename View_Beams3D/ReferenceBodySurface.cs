/*
 * Builds a Direct3D ring-sector mesh from ReferenceBodySettings: an annular body from StartAngle
 * to EndAngle with one grid column per degree. Eight vertex rows form four strips (bottom face,
 * outer wall, top face and inner wall), which are stitched into one index list with degenerate
 * triangles. Geometry is rebuilt lazily: a change to a geometry setting marks the surface dirty,
 * and Render calls Update before drawing. Alpha changes are handed to the base AlphaValue, and
 * colour changes only set dirtyColor, so neither causes a rebuild.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Modules.View.Beams3D.Settings;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SmartFrame.Modules.View.Beams3D
{
    public class ReferenceBodySurface : GridSurface<CustomVertex.PositionNormalColored>
    {
        public static ReferenceBodySurface Create(
            Device device,
            ReferenceBodySettings settings)
        {
            if( settings == null ) return null;

            var result = new ReferenceBodySurface( settings );
            result.Update( device );
            result.isDirty = false;

            return result;
        }
        public const int SizeY = 7;

        protected int surfaceColor;
        bool isDirty = true;

        private ReferenceBodySurface( ReferenceBodySettings settings ) : base( settings.AlphaValue )
        {
            this.Settings = settings;
            this.Settings.PropertyChanged += onPropertyChanged;
        }

        public void Update( Device device )
        {
            // One column per whole degree of the span, rounded up, with at least 1: a span of
            // 35.5° gives 36 columns and 37 vertices per row.
            int width = (int) Math.Ceiling( new NormalizedAngle( this.Settings.EndAngle - this.Settings.StartAngle ).Deg );
            if( width < 1 )
                width = 1;

            base.Update( device, new Size( width, SizeY ), null );
            this.isDirty = false;
        }

        /// <summary>
        /// Each of the four strips takes 2·(W+1) indices plus two degenerate ones, so 4·(2(W+1)+2)
        /// = 8(W+1)+8.
        /// </summary>
        protected override int nbIndicesOfSize( Size size )
        {
            return 8 * ( size.Width + 1 ) + 8;
        }

        protected override void updateIndices()
        {
            var width = Convert.ToUInt32( this.size.Width + 1 );

            uint indexPos = 0;
            uint firstVertex = 0;

            // Strip i joins vertex rows 2i and 2i+1, so firstVertex advances two rows per strip.
            for( uint i = 0; i < 4; i++ )
            {
                var secondVertex = firstVertex + width;
                for( uint j = 0; j <= (uint)this.size.Width; j++ )
                {
                    this.indices[ indexPos ] = j + secondVertex;
                    this.indices[ indexPos + 1 ] = j + firstVertex;
                    indexPos += 2;
                }

                // Repeating the last index, then the first index of the next strip (two rows
                // further on), inserts degenerate triangles that join the strips; the last strip
                // repeats its final index instead. For W = 2, the first strip ends 5, 2, 2, 9.
                this.indices[ indexPos ] = this.indices[ indexPos - 1 ];
                this.indices[ indexPos + 1 ] = ( 3 > i ) ? ( secondVertex + width + width ) : this.indices[ indexPos ];
                indexPos += 2;
                firstVertex += 2 * width;
            }

            for( uint i = indexPos; i < this.nbIndices; i++ )
            {
                this.indices[ i ] = this.indices[ indexPos ];
            }
        }

        protected override void initItem( int offset, object context )
        {
            var geo = this.Coord( offset );
            initItem( geo.Item1, geo.Item2, context );
        }

        /// <summary>
        /// Points outside the columns or the eight rows are ignored.
        /// </summary>
        protected override void initItem( int x, int y, object dummyContext )
        {
            if( x < 0 || x > this.size.Width )
                return;
            if( y < 0 || y > SizeY )
                return;

            // Base point on the outer radius in the z = 0 plane, at StartAngle plus one degree per
            // column.
            var v = TrafoCalc.Polar2Cartesian(
                PolarCoordinates.CreateDeg(
                    this.Settings.Radius,
                    this.Settings.StartAngle + x,
                    0d ) );
            var n = v;

            // Rows 0–1 form the bottom face (normal down), 2–3 the outer wall (radial normal), 4–5
            // the top face at Height (normal up) and 6–7 the inner wall (inverted radial normal).
            // Without UseMinRadius the inner radius is 0.8 of Radius, and rows 6 and 7 copy row 5,
            // so the inner wall has no area.
            switch( y )
            {
                case 0:
                    v *= this.Settings.UseMinRadius ? (float)this.Settings.MinRadius / this.Settings.Radius : .8f;
                    n = new Vector3( 0, 0, -1 );
                    break;
                case 1:
                    n = new Vector3( 0, 0, -1 );
                    break;
                case 2:
                    n.Normalize();
                    break;
                case 3:
                    v.Z += this.Settings.Height;
                    n.Normalize();
                    break;
                    // top cone
                case 4:
                    v.Z += this.Settings.Height;
                    n = new Vector3( 0, 0, 1 );
                    break;
                case 5:
                    v *= this.Settings.UseMinRadius ? this.Settings.MinRadius / this.Settings.Radius : .8f;
                    goto case 4;
                case 6:
                    if( ! this.Settings.UseMinRadius ) goto case 5;
                    v *= this.Settings.MinRadius / this.Settings.Radius;
                    v.Z += this.Settings.Height;
                    // n still holds the unscaled outer point, so negating it points the normal
                    // inward before case 2 normalizes it.
                    n = -n;
                    goto case 2;
                case 7:
                    if( ! this.Settings.UseMinRadius ) goto case 5;
                    v *= this.Settings.MinRadius / this.Settings.Radius;
                    n = -n;
                    goto case 2;
            }

            var offset = this.Offset( x, y );
            this.vertices[ offset ].Position = v;
            this.vertices[ offset ].Normal = n;
            this.vertices[ offset ].Color = surfaceColor;
        }

        /// <summary>
        /// Normals are set per vertex in initItem, so this override leaves them as they are.
        /// </summary>
        protected override void updateNormals()
        {
        }

        public override bool Render( Device device, SurfaceRenderMode renderMode )
        {
            // Settings changes since the last build are applied here, before drawing.
            if( this.isDirty )
                this.Update( device );

            return base.Render( device, renderMode );
        }
        /// <summary>
        /// Set once by the constructor; its PropertyChanged events drive rebuilds and colour
        /// updates.
        /// </summary>
        private ReferenceBodySettings Settings;

        private void onPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Events from any other settings object are ignored.
            if( this.Settings != sender ) return;

            switch( e.PropertyName )
            {
                case nameof( this.Settings.AlphaValue ):
                    base.AlphaValue = this.Settings.AlphaValue;
                    break;
                case nameof( this.Settings.Color ):
                    this.dirtyColor = true;
                    break;
                // Position and rotation do not enter the vertex positions computed in initItem, so
                // they trigger no rebuild.
                case nameof( this.Settings.PositionX ):
                case nameof( this.Settings.PositionY ):
                case nameof( this.Settings.PositionZ ):
                case nameof( this.Settings.RotationAngle ):
                    break;
                // Every other property, such as angles, radii or height, marks the geometry for
                // rebuild on the next Render.
                default:
                    this.isDirty = true;
                    break;
            }
        }

        protected override void updateColor( int offset )
        {
            if( offset < 0 || offset >= this.vertices.Length )
                return;

            this.vertices[ offset ].Color = this.surfaceColor;
        }

        protected override void ensureColor()
        {
            // Combines the current alpha with the settings colour into one ARGB value, which
            // initItem and updateColor write into vertices.
            this.surfaceColor = Color.FromArgb( (int)AlphaValue, this.Settings.Color ).ToArgb();
        }
    }
}

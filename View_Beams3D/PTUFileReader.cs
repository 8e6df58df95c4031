/*
 * Turns one or more angle/level sample files into two parallel arrays, Angles and Levels.
 * CreatePTUTable reads a single file directly. For several files it reads each one, resamples them
 * onto a common, evenly spaced angle grid and averages them. Files whose name contains "PTU2" give
 * rows of an angle plus four dB columns converted to linear power; other files give plain
 * two-column angle/level rows. Both readers keep rows sorted by ascending angle, which the
 * forward-walking interpolation in CalculateAverage relies on; Angles and Levels stay null until
 * CreatePTUTable has succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.Beams3D
{
    public class PTUFileReader
    {
        /// <summary>
        /// Number of header lines skipped before the data rows of a PTU2 file.
        /// </summary>
        private const int FIRSTLINE_PTU_VALUES = 21;
        private const int COL_PTU_ANGLE = 0;
        /// <summary>
        /// Column indices into a semicolon-split PTU2 line; the four level columns are read in this
        /// order into row positions 1 to 4.
        /// </summary>
        private const int COL_ANT0_CYCLE0 = 1;
        private const int COL_ANT1_CYCLE0 = 3;
        private const int COL_ANT0_CYCLE1 = 7;
        private const int COL_ANT1_CYCLE1 = 9;

        /// <summary>
        /// Both arrays are replaced on each successful CreatePTUTable call and share one index per
        /// sample.
        /// </summary>
        private float[] angles;
        private float[] levels;
        private ObservableList<string> fileList;

        public float[] Angles => this.angles;

        public float[] Levels => this.levels;

        public PTUFileReader( ObservableList<string> fileList )
        {
            this.fileList = fileList;
        }

        /// <summary>
        /// Creates a PTU table
        /// </summary>
        /// <param name="correction">PTU Leveld need to be corrected</param>
        /// <returns> true if the PTU table could be created, otherwise false </returns>
        public bool CreatePTUTable( float correction )
        {
            // we need samples
            if( ( this.fileList?.Count ?? 0 ) < 1 ) return false;

            // Each row holds the angle at index 0 followed by either one level (2 entries) or four
            // linear power values (5 entries).
            List< float[] > temp = null;
            if( this.fileList.Count > 1 )
                temp = this.AverageFiles( this.fileList );
            else
                temp = this.ReadPTUFile( this.fileList[0] );

            this.angles = new float[temp.Count];
            this.levels = new float[temp.Count];

            for( int i = 0; i < temp.Count; i++ )
            {
                // Correction is subtracted from every angle, so a correction of 2 moves a sample
                // at 30° to 28°.
                this.angles[i] = temp[i][0] - correction;
                // Five-entry rows average the four linear values and convert back to dB: 10, 10,
                // 100 and 100 average to 55, giving about 17.4 dB. Rows of any other length leave
                // the level at 0.
                if( temp[i].Length == 5 )
                    this.levels[i] = (float)( 10d * Math.Log10( ( ( temp[i][1] + temp[i][2] + temp[i][3] + temp[i][4] ) / 4f ) ) );
                else if( temp[i].Length == 2 )
                    this.levels[i] = temp[i][1];

            }
            return true;
        }

        private List< float[] > AverageFiles( ObservableList< string > fileList )
        {
            List< List< float[] > > ptuFileContents = new List< List< float[] > >();
            foreach( var file in fileList )
            {
                ptuFileContents.Add( ReadPTUFile( file ) );
            }

            // Average
            return this.CalculateAverage( ptuFileContents );
        }

        /// <summary>
        /// Averages the given PTU files content.
        /// </summary>
        /// <param name="ptuFilesContent">The PTU files content.</param>
        /// <returns></returns>
        private List< float[] > CalculateAverage( List< List< float[] > > ptuFilesContent )
        {
            // The grid spans the smallest to the largest angle of all files and has as many points
            // as the longest file; with min -10, max 10 and 5 points the step is 5, giving -10,
            // -5, 0, 5, 10.
            float max = ptuFilesContent.Max( a => a.Max( f => f[ 0 ] ) ); // Finding Max Value from all PTU from angle
            float min = ptuFilesContent.Min( a => a.Min( f => f[ 0 ] ) ); // Finding Min Value from all PTU from angle
            int max_num = ptuFilesContent.Max( a => a.Count ); // Finding count of elements of bigger file
            // Only as many columns as the shortest row of any file are averaged, so the result
            // rows are as narrow as the narrowest input.
            int numberOfValuesToAverage = ptuFilesContent.Min( a => a.Min( f => f.Length ) );

            float sampleStepSize = ( max - min ) / ( max_num - 1 ); // calculating step size different between each element

            List< float[] > TargetLevel = new List< float[] >();
            for( int i = 0; i < max_num; i++ )
            {
                float[] temp = new float[numberOfValuesToAverage];
                temp[ 0 ] = min + ( sampleStepSize * i ); // add angle of each element
                for( int ant = 1; ant < numberOfValuesToAverage; ant++ )
                {
                    temp[ ant ] = 0;
                }
                TargetLevel.Add( temp );
            }

            foreach( var ptuFile in ptuFilesContent )
            {
                // arrayPosition only moves forward across grid points, which works because both
                // the rows and the grid ascend in angle.
                int arrayPosition = 0;
                for( int targetIndex = 0; targetIndex < TargetLevel.Count; targetIndex++ )
                {
                    float targetDelta = TargetLevel[ targetIndex ][ 0 ];

                    // Grid points beyond this file's last angle get no contribution from it.
                    if( targetDelta > ptuFile.Last()[0] )
                        break;

                    // Moves to the last sample whose successor is not below the target; the target
                    // never exceeds the last angle here, so index + 1 stays in range.
                    while( ptuFile[ arrayPosition ][ 0 ] < targetDelta
                        && ptuFile[arrayPosition + 1][0] < targetDelta )

                        arrayPosition++;

                    int sourceIncrement = 1;
                    while( ptuFile.Count > arrayPosition + sourceIncrement
                        && ptuFile[ arrayPosition + sourceIncrement ][ 0 ] < targetDelta )

                        sourceIncrement++;

                    // Linear interpolation between the bracketing samples: samples at 0° with 2
                    // and at 2° with 4 give t = 0.75 at 1.5° and a value of 3.5. When the target
                    // lies before the file's first angle, t is negative and the first two samples
                    // are extrapolated. A file with a single row contributes nothing.
                    if( ptuFile.Count > arrayPosition + sourceIncrement )
                    {
                        float x1 = ptuFile[ arrayPosition + sourceIncrement ][ 0 ] - ptuFile[ arrayPosition ][ 0 ];
                        float t = ( targetDelta - ptuFile[ arrayPosition ][ 0 ] ) / x1;

                        for( int ant = 1; ant < numberOfValuesToAverage; ant++ )
                        {
                            TargetLevel[ targetIndex ][ ant ] +=
                                ( 1 - t ) * ptuFile[ arrayPosition ][ ant ]
                                + t * ptuFile[ arrayPosition + sourceIncrement ][ ant ];
                        }
                    }
                }
            }

            // use average
            TargetLevel.ForEach(a =>
            {
                // Each sum is divided by the total number of files, whether or not every file
                // contributed to that grid point.
                for(int ant = 1; ant < numberOfValuesToAverage; ant++ )
                {
                    a[ant] /= ptuFilesContent.Count;
                }
            });

            return TargetLevel;
        }

        /// <summary>
        /// Returns the file's rows sorted by ascending angle.
        /// </summary>
        private List< float[] > ReadPTUFile( string filename )
        {
            List< float[] > LDMAT1 = new List< float[] >();
            // The file name alone selects the format.
            if( filename.Contains( "PTU2" ) )
            using( var file = File.OpenText( filename ) )
            {
                for( int i = 0; i < PTUFileReader.FIRSTLINE_PTU_VALUES; i++ )
                    file.ReadLine();

                while( !file.EndOfStream )
                {
                    var line = file.ReadLine().Split( ';' );
                    float[] dataLine = new float[5];
                    dataLine[ 0 ] = HMIConverter.getFloat( line[ COL_PTU_ANGLE ] );
                    // dB values become linear power so that they can be averaged: 20 dB becomes
                    // 100.
                    dataLine[ 1 ] = (float)Math.Pow( 10.0, ( HMIConverter.getFloat( line[ COL_ANT0_CYCLE0 ] ) / 10f ) );
                    dataLine[ 2 ] = (float)Math.Pow( 10.0, ( HMIConverter.getFloat( line[ COL_ANT1_CYCLE0 ] ) / 10f ) );
                    dataLine[ 3 ] = (float)Math.Pow( 10.0, ( HMIConverter.getFloat( line[ COL_ANT0_CYCLE1 ] ) / 10f ) );
                    dataLine[ 4 ] = (float)Math.Pow( 10.0, ( HMIConverter.getFloat( line[ COL_ANT1_CYCLE1 ] ) / 10f ) );

                    //insert in the right position. So we avoide side effects when using the datapoints for interpolation
                    if( LDMAT1.Count == 0 )
                        LDMAT1.Add( dataLine );
                    else
                    {
                        // Scans backwards for the first row whose angle is not greater and inserts
                        // after it, so equal angles keep their file order; inserting 4 into 1, 3,
                        // 5 stops at 3 and gives 1, 3, 4, 5.
                        for( int i = LDMAT1.Count - 1; i >= 0; i-- )
                        {
                            if( LDMAT1[ i ][ 0 ] > dataLine[ 0 ] )
                            {
                                if( i == 0 )
                                {
                                    LDMAT1.Insert( 0, dataLine );
                                    break;
                                }
                                //just go on
                            }
                            else
                            {
                                if( i < LDMAT1.Count - 1 )
                                {
                                    LDMAT1.Insert( i + 1, dataLine );
                                    break;
                                }
                                else
                                {
                                    LDMAT1.Add( dataLine );
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                using( TextReader reader = File.OpenText( filename ) )
                {
                    // Lines are split on CRLF only, and blank lines are dropped.
                    string[] lines = reader.ReadToEnd().Split( new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries );
                    for( int i = 0; i < lines.Length; i++ )
                    {
                        float[] dataLine = new float[2];
                        string[] values = lines[ i ].Split( new string[] { ";", " " }, StringSplitOptions.RemoveEmptyEntries );
                        // Only lines with exactly two tokens, separated by semicolons or spaces,
                        // become rows; other lines are skipped.
                        if( values.Length == 2 )
                        {
                            dataLine[ 0 ] = HMIConverter.getFloat( values[ 0 ] );
                            dataLine[ 1 ] = HMIConverter.getFloat( values[ 1 ] );

                            //insert in the right position. So we avoide side effects when using the datapoints for interpolation
                            if( LDMAT1.Count == 0 )
                                LDMAT1.Add( dataLine );
                            else
                            {
                                // Same sorted insertion as for PTU2 rows.
                                for( int index = LDMAT1.Count - 1; index >= 0; index-- )
                                {
                                    if( LDMAT1[ index ][ 0 ] > dataLine[ 0 ] )
                                    {
                                        if( index == 0 )
                                        {
                                            LDMAT1.Insert( 0, dataLine );
                                            break;
                                        }
                                        //just go on
                                    }
                                    else
                                    {
                                        if( index < LDMAT1.Count - 1 )
                                        {
                                            LDMAT1.Insert( index + 1, dataLine );
                                            break;
                                        }
                                        else
                                        {
                                            LDMAT1.Add( dataLine );
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return LDMAT1;
        }
    }
}

/*
 * Checks that TrafoCalc.getDX3DMatrix turns a WPF 2-D affine matrix into a DirectX matrix that
 * maps points the same way while leaving Z unchanged.
 */
using System.Windows;
using SmartFrame.Generic;
using Xunit;
using DX = Microsoft.DirectX;

namespace SmartFrame.Tests.Libraries
{
    public class TrafoCalcTests
    {
        [Fact]
        public void FourParameterTransformMovesPointsIntoTheScene()
        {
            // Scale 2, rotation 30 degrees, shift (100, 50).
            var m = System.Windows.Media.Matrix.Identity;
            m.Scale(2, 2);
            m.Rotate(30);
            m.Translate(100, 50);

            DX.Matrix dx = TrafoCalc.getDX3DMatrix(m);
            var v = DX.Vector3.TransformCoordinate(new DX.Vector3(10, 0, 1.5f), dx);

            // (10, 0) scaled by 2 is (20, 0); rotated by 30° it becomes (17.32, 10); shifted, it
            // becomes (117.32, 60).
            Assert.Equal(100 + 20 * System.Math.Cos(System.Math.PI / 6), v.X, 3);
            Assert.Equal(60, v.Y, 3);
            // Z = 1.5 is carried through unchanged.
            Assert.Equal(1.5, v.Z, 3);
        }
    }
}

/*
 * Unit tests for NewMath that build each instance from one fixed settings string and feed it
 * synthetic readings. Counts turns a chosen touch position in mm into four whole-count readings,
 * so a test knows the position NewMath should recover. The tests check that SetSetting sets
 * convert_offset and requires its keys, that FiguresStart only finds a position after SetSetting,
 * and that NewFiguresStart picks speeds and offsets by its inch and subType arguments. Expected
 * values come from formulas written out in the tests and are compared to fixed decimal places or
 * within tolerances.
 */
using System;
using System.Collections.Generic;
using System.Net.Json;
using Xunit;
namespace LorraLor.Tests
{
    public class NewMathTests
    {
        // A 1920 x 1080 screen of 708 x 398 mm inside a 730 x 420 mm sensor frame; 0.346 mm a count.
        const string Settings = "{\"v\":346,\"sp\":0.001,\"type\":0,\"m_mm\":[708,398],\"s_mm\":[730,420],\"o_mm\":[11,11],\"m_p\":[1920,1080],\"m_ctp\":[960,540],\"s_ofs\":[0,0,0,0]}";
        /// <summary>
        /// Pixels per mm on each axis, from m_p over m_mm: about 2.7119 on x and 2.7136 on y.
        /// </summary>
        const double PixelPerMmX = 1920 / 708.0, PixelPerMmY = 1080 / 398.0;

        static NewMath Configured()
        {
            NewMath math = new NewMath();
            math.SetSetting(new JsonTextParser().Parse(Settings));
            return math;
        }

        static double Distance(double x, double y, double cx, double cy)
        {
            return Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
        }

        // Readings a, b, c, d for a touch at (x, y) mm, each circle made shorter by the given mm:
        // b is read at corner (0,0), a at (0,420), d at (730,420) and c at (730,0).
        static int[] Counts(double x, double y, double shorter = 0)
        {
            // For a touch at (200, 150) the distance to corner (0, 0) is 250 mm, so the reading is
            // round(250 / 0.346) = 723. A nonzero shorter value is subtracted from every distance
            // before rounding.
            Func<double, double, int> count = (cx, cy) => (int)Math.Round((Distance(x, y, cx, cy) - shorter) / 0.346);
            return new int[] { count(0, 420), count(0, 0), count(730, 0), count(730, 420) };
        }

        static double Speed(double distance)
        {
            // Speed expected in _dBcvs for a corner distance; for 250 mm this is 334.63 *
            // 250^0.0054, about 344.8.
            return 334.63 * Math.Pow(distance, 0.0054);
        }

        [Fact]
        public void SetSettingScalesOffsetAndNeedsEveryKey()
        {
            NewMath math = Configured();
            // With nine decimal places, the offset must equal o_mm times pixels per mm, here 11 *
            // 2.7119 ≈ 29.83.
            Assert.Equal(11 * PixelPerMmX, math.convert_offset.x, 9);
            Assert.Equal(11 * PixelPerMmY, math.convert_offset.y, 9);

            // Removing only the sp key must make SetSetting throw. The stub indexer puts the
            // missing name in the message.
            JsonObject lacking = new JsonTextParser().Parse(Settings.Replace("\"sp\":0.001,", ""));
            Exception error = Assert.Throws<KeyNotFoundException>(() => new NewMath().SetSetting(lacking));
            Assert.Contains("sp", error.Message);
        }

        [Fact]
        public void FiguresStartFindsTheTouchOnlyAfterSetSetting()
        {
            int[] r = Counts(200, 150);
            NewMath unset = new NewMath();
            unset.FiguresStart(r[0], r[1], r[2], r[3]);
            // Without SetSetting the result fields stay zero instead of throwing.
            Assert.Equal(0, unset.convert_point.x);
            Assert.Equal(0, unset._temp_hit_3.y);

            NewMath math = Configured();
            math.FiguresStart(r[0], r[1], r[2], r[3]);
            // Rounding each reading to a whole count can move a circle by up to 0.173 mm, so a 0.5
            // mm tolerance is used.
            Assert.Equal(200, math._temp_hit_3.x, 0.5);
            Assert.Equal(150, math._temp_hit_3.y, 0.5);
            Assert.Equal(math._temp_hit_3.x * PixelPerMmX, math.convert_point.x, 9);
            Assert.Equal(math._temp_hit_3.y * PixelPerMmY, math.convert_point.y, 9);

            // Readings some 5 mm off for a touch at (20, 281) leave the four crossings concave, so
            // neither the diagonals nor the sides cross.
            math.FiguresStart(392, 828, 2192, 2105);
            // For this concave case only y is checked, within 10 mm.
            Assert.Equal(281, math._temp_hit_3.y, 10.0);
        }

        [Fact]
        public void CirclesThatDoNotMeetAreWidened()
        {
            // Each circle is 80 mm short. The radii from opposite corners (0, 0) and (730, 420)
            // then sum to about 685 mm, less than the 842 mm diagonal, yet the result must still
            // land within 1 mm.
            int[] r = Counts(200, 150, 80);
            NewMath math = Configured();
            math.FiguresStart(r[0], r[1], r[2], r[3]);
            Assert.True(math.radius_offset > 0);
            Assert.Equal(200, math._temp_hit_3.x, 1.0);
            Assert.Equal(150, math._temp_hit_3.y, 1.0);
        }

        [Fact]
        public void BackCalculationGivesSpeedsFromCornerDistances()
        {
            int[] r = Counts(200, 150);
            NewMath math = Configured();
            math.FiguresStart(r[0], r[1], r[2], r[3]);
            // The two back-calculation steps run in this order, and _dBcvs is expected in corner
            // order (0,0), (0,420), (730,420), (730,0), which is b, a, d, c in Counts.
            math.BackCalculationInternalPointsDistance();
            math.BackCalculationBcvs();
            double x = math._temp_hit_3.x, y = math._temp_hit_3.y;
            Assert.Equal(Speed(Distance(x, y, 0, 0)), math._dBcvs[0], 9);
            Assert.Equal(Speed(Distance(x, y, 0, 420)), math._dBcvs[1], 9);
            Assert.Equal(Speed(Distance(x, y, 730, 420)), math._dBcvs[2], 9);
            Assert.Equal(Speed(Distance(x, y, 730, 0)), math._dBcvs[3], 9);
        }

        [Fact]
        public void Inch0KeepsBackCalculatedSpeedsAndTakesOffsetFromTemperature()
        {
            int[] r = Counts(200, 150);
            NewMath math = Configured();
            // With inch 0, the speeds match the formula for the true touch to one decimal place.
            // At 25 degrees the x offset is 7.5 mm, and the y offset for y ≈ 150 is -0.0130 * 150
            // + 17.432 = 15.482 mm, about 42.0 px.
            math.NewFiguresStart(r[0], r[1], r[2], r[3], 25, 0, 0);
            Assert.Equal(Speed(Distance(200, 150, 0, 0)), math._dBcvs[0], 1);
            Assert.Equal(Speed(Distance(200, 150, 730, 420)), math._dBcvs[2], 1);
            Assert.Equal(7.5 * PixelPerMmX, math.convert_offset.x, 9);
            Assert.Equal((-0.0130 * math._temp_hit_3.y + 17.432) * PixelPerMmY, math.convert_offset.y, 9);
        }

        // Y = qa*y*y + qb*y + qc and X = xa*x + xb, in mm, for each temperature band and break point.
        [Theory]
        [InlineData(29, 20, 300, 0.00003, -0.0430, 24.172, 0, 2.5)]
        [InlineData(33, 400, 300, 0, -0.0221, 24.055, 0.030, -3.59)]
        [InlineData(34, 200, 350, 0.00003, -0.0492, 28.196, 0, 8)]
        public void Inch0OffsetFollowsTemperatureBands(double temp, double x, double y, double qa, double qb, double qc, double xa, double xb)
        {
            // For example, at 33 degrees and x = 400 the x offset is 0.030 * 400 - 3.59 = 8.41 mm.
            // At 29 degrees and y = 300 the y offset is 2.7 - 12.9 + 24.172 = 13.972 mm.
            int[] r = Counts(x, y);
            NewMath math = Configured();
            math.NewFiguresStart(r[0], r[1], r[2], r[3], temp, 0, 0);
            double hy = math._temp_hit_3.y;
            Assert.Equal((xa * math._temp_hit_3.x + xb) * PixelPerMmX, math.convert_offset.x, 9);
            Assert.Equal((qa * hy * hy + qb * hy + qc) * PixelPerMmY, math.convert_offset.y, 9);
        }

        [Fact]
        public void Inch1FirstZeroReadingPicksTheSpeedSet()
        {
            int[] r = Counts(200, 150);
            NewMath math = Configured();
            math.NewFiguresStart(r[0], r[1], r[2], r[3], 25, 1, 0);
            // With inch 1 and no zero reading, all four speeds are 346.
            Assert.Equal(new double[] { 346, 346, 346, 346 }, math._dBcvs);

            // Here a is the first zero reading: indexes 1 and 2 become 355 and 348, and index 0 is
            // -3.8125 + 19.575 + 332.56 = 348.3225.
            math.NewFiguresStart(0, 0, r[2], r[3], 25, 1, 0);
            Assert.Equal(355, math._dBcvs[1]);
            Assert.Equal(348, math._dBcvs[2]);
            Assert.Equal(-0.0061 * 625 + 0.7830 * 25 + 332.56, math._dBcvs[0], 9);

            // With only d zero, index 2 becomes 355 and index 1 is 28.8125 - 55.94 + 373.62 =
            // 346.4925.
            math.NewFiguresStart(r[0], r[1], r[2], 0, 25, 1, 0);
            Assert.Equal(355, math._dBcvs[2]);
            Assert.Equal(0.0461 * 625 - 2.2376 * 25 + 373.62, math._dBcvs[1], 9);
        }

        [Theory]
        [InlineData(25, 0.000171 * 625 - 0.007862 * 25 + 0.102445)]
        [InlineData(40, 0.003 * 40 - 0.064)]
        public void OtherInchSubType1CorrectsVertically(double temp, double y1)
        {
            int[] r = Counts(200, 150);
            NewMath plain = Configured();
            // Inch 2 with subType 0 leaves convert_point as the hit scaled to pixels. SubType 1
            // keeps x and subtracts (210 - y) * y1 mm from y; at 25 degrees y1 ≈ 0.01277, so y =
            // 150 drops by about 0.77 mm.
            plain.NewFiguresStart(r[0], r[1], r[2], r[3], temp, 2, 0);
            NewMath corrected = Configured();
            corrected.NewFiguresStart(r[0], r[1], r[2], r[3], temp, 2, 1);

            Assert.Equal(plain._temp_hit_3.y * PixelPerMmY, plain.convert_point.y, 9);
            Assert.Equal(plain.convert_point.x, corrected.convert_point.x);
            double shift = (210 - plain._temp_hit_3.y) * y1 * PixelPerMmY;
            Assert.Equal(plain.convert_point.y - shift, corrected.convert_point.y, 9);
        }

        [Fact]
        public void TestCodeCTurnsPixelsIntoMm()
        {
            // 960 / 2.7119 = 354 and 540 / 2.7136 = 199, half of the 708 x 398 mm screen.
            double[] mm = Configured().TestCode_c(960, 540);
            Assert.Equal(354, mm[0], 9);
            Assert.Equal(199, mm[1], 9);
        }
    }
}

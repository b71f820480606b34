/*
 * Locates a point on a rectangular sensor area from four corner readings and converts it to
 * monitor pixels. SetSetting reads geometry and scale factors from JSON and places one sensor at
 * each corner. It must run first, because FiguresStart returns at once until it has. FiguresStart
 * turns each reading into a circle radius and enlarges all radii until neighbouring circles meet
 * closely. It takes the inward crossings of neighbouring circles as a quadrilateral and reduces
 * that to one point in mm, then in pixels. NewFiguresStart chooses a variant: back-calculated
 * per-sensor factors, temperature-based factors, or a temperature shift on y.
 */
using System;
using System.Net.Json;
namespace LorraLor
{
    /// <summary>
    /// One corner sensor: its fixed position in sensor mm (x, y), the radius derived from its
    /// reading (r) and the per-count scale used for that radius (tick). DataInit sets the
    /// positions, and FiguresStart refills r and tick on every call.
    /// </summary>
    public struct SensorPoint
    {
        public double x;
        public double y;
        public double r;
        public double tick;
        public SensorPoint(double x, double y, double r, double tick)
        {
            this.x = x;
            this.y = y;
            this.r = r;
            this.tick = tick;
        }
    }
    public class NewMath
    {
        /// <summary>
        /// _sensor holds the corners in order 0 (0,0), 1 (0,height), 2 (width,height), 3 (width,0).
        /// Neighbouring indices share an edge, so 0-2 and 1-3 are the diagonals.
        /// </summary>
        SensorPoint[] _sensor = new SensorPoint[4];
        /// <summary>
        /// _target_nodal gets the first crossing set at radius_offset, and nodal_point_revision
        /// gets the set the final point is computed from. point_distance holds the four side
        /// lengths of whichever set was measured last.
        /// </summary>
        Coords[] _target_nodal = new Coords[4];
        Coords[] nodal_point_revision = new Coords[4];
        double[] _data = new double[4];
        double[] point_distance = new double[4];
        public Coords _monitor_size_mm;
        Coords _monitor_size_pixel, _monitor_offset_mm, _const_mm2pixel, _const_pixel2mm;
        Coords _monitor_center_pos, _sensor_size_mm;
        public double radius_offset_min { get; private set; }
        Coords _target, _temp_hit;
        public Coords _temp_hit_3;
        public double radius_offset { get; private set; }
        double _v, _sp, _s1_v, _s2_v, _s3_v, _s4_v;
        /// <summary>
        /// One speed-like factor per sensor index. SetSetting resets all four to 346, and
        /// Inch32Data or Inch50Data may overwrite them; new values are kept for later calls until
        /// SetSetting runs again.
        /// </summary>
        public double[] _dBcvs = new double[4];
        /// <summary>
        /// convert_point is the located point in monitor pixels. convert_offset is an offset in
        /// pixels, set from o_mm by SetSetting and replaced by Inch32Data.
        /// </summary>
        public Coords convert_point, convert_offset;

        /// <summary>
        /// Copies of the four corner positions, used to measure the distance from each corner to
        /// the located point when factors are back-calculated.
        /// </summary>
        Coords _cAPoint, _cBPoint, _cCPoint, _cDPoint;
        double[] backCalculationDistance = new double[4];
        /// <summary>
        /// Stays false until SetSetting runs; FiguresStart does nothing while it is false.
        /// </summary>
        bool _setcheck = false;
        int type;
        double temp, _dOffsetA, _dOffsetB, _dOffsetC, _dOffsetD;


        /// <summary>
        /// Reads settings from the JSON object, parsing each numeric value from its string form, so
        /// an unparsable number makes Double.Parse throw. It also derives the mm/pixel scales and
        /// resets the corner layout, so it must precede FiguresStart.
        /// </summary>
        public void SetSetting(JsonObject jsonData)
        {
            this._setcheck = true;
            JsonObjectCollection jsCollectionData = (JsonObjectCollection)jsonData;

            // Every call restores the default factor for all sensors, discarding any values
            // back-calculated earlier.
            _dBcvs[0] = 346;
            _dBcvs[1] = 346;
            _dBcvs[2] = 346;
            _dBcvs[3] = 346;

            this._v = Double.Parse(jsCollectionData["v"].GetValue().ToString());
            this._sp = Double.Parse(jsCollectionData["sp"].GetValue().ToString());
            this.type = int.Parse(jsCollectionData["type"].GetValue().ToString());
            // Each of m_mm, s_mm, o_mm, m_p and m_ctp is read as an array whose first two entries
            // are x then y.
            JsonArrayCollection jsArrayData = (JsonArrayCollection)jsCollectionData["m_mm"];
            this._monitor_size_mm.x = Double.Parse(jsArrayData[0].GetValue().ToString());
            this._monitor_size_mm.y = Double.Parse(jsArrayData[1].GetValue().ToString());

            jsArrayData = (JsonArrayCollection)jsCollectionData["s_mm"];
            this._sensor_size_mm.x = Double.Parse(jsArrayData[0].GetValue().ToString());
            this._sensor_size_mm.y = Double.Parse(jsArrayData[1].GetValue().ToString());

            jsArrayData = (JsonArrayCollection)jsCollectionData["o_mm"];
            this._monitor_offset_mm.x = Double.Parse(jsArrayData[0].GetValue().ToString());
            this._monitor_offset_mm.y = Double.Parse(jsArrayData[1].GetValue().ToString());

            jsArrayData = (JsonArrayCollection)jsCollectionData["m_p"];
            this._monitor_size_pixel.x = Double.Parse(jsArrayData[0].GetValue().ToString());
            this._monitor_size_pixel.y = Double.Parse(jsArrayData[1].GetValue().ToString());

            jsArrayData = (JsonArrayCollection)jsCollectionData["m_ctp"];
            this._monitor_center_pos.x = Double.Parse(jsArrayData[0].GetValue().ToString());
            this._monitor_center_pos.y = Double.Parse(jsArrayData[1].GetValue().ToString());



            // Both ratios are kept. A monitor 1000 mm wide with 2000 pixels gives mm2pixel 2 and
            // pixel2mm 0.5. Later code turns mm into pixels by dividing by pixel2mm.
            this._const_mm2pixel.x = this._monitor_size_pixel.x / this._monitor_size_mm.x;
            this._const_mm2pixel.y = this._monitor_size_pixel.y / this._monitor_size_mm.y;

            this._const_pixel2mm.x = this._monitor_size_mm.x / this._monitor_size_pixel.x;
            this._const_pixel2mm.y = this._monitor_size_mm.y / this._monitor_size_pixel.y;

            // Monitor offset in pixels: with pixel2mm 0.5, an offset of 10 mm becomes 20 pixels.
            this.convert_offset.x = this._monitor_offset_mm.x / this._const_pixel2mm.x;
            this.convert_offset.y = this._monitor_offset_mm.y / this._const_pixel2mm.y;

            // s_ofs must have at least four entries, read in order into the four per-sensor
            // values.
            jsArrayData = (JsonArrayCollection)jsCollectionData["s_ofs"];
            this._s1_v = Double.Parse(jsArrayData[0].GetValue().ToString());
            this._s2_v = Double.Parse(jsArrayData[1].GetValue().ToString());
            this._s3_v = Double.Parse(jsArrayData[2].GetValue().ToString());
            this._s4_v = Double.Parse(jsArrayData[3].GetValue().ToString());
            // The sensor rectangle, not the monitor size, decides where the corners sit.
            DataInit(this._sensor_size_mm);
        }

        /// <summary>
        /// Places the four sensors at the corners of a rectangle of the given size, with corner 0
        /// at the origin. It clears their radii and ticks and resets radius_offset_min to 0.
        /// </summary>
        void DataInit(Coords coords)
        {
            this._target.x = coords.x;
            this._target.y = coords.y;



            this._sensor[0].x = 0;
            this._sensor[0].y = 0;
            this._sensor[0].r = 0;
            this._sensor[0].tick = 0;

            this._cAPoint.x = 0;
            this._cAPoint.y = 0;

            this._sensor[1].x = 0;
            this._sensor[1].y = this._target.y;
            this._sensor[1].r = 0;
            this._sensor[1].tick = 0;

            this._cBPoint.x = 0;
            this._cBPoint.y = this._target.y;

            this._sensor[2].x = this._target.x;
            this._sensor[2].y = this._target.y;
            this._sensor[2].r = 0;
            this._sensor[2].tick = 0;

            this._cCPoint.x = this._target.x;
            this._cCPoint.y = this._target.y;

            this._sensor[3].x = this._target.x;
            this._sensor[3].y = 0;
            this._sensor[3].r = 0;
            this._sensor[3].tick = 0;

            this._cDPoint.x = this._target.x;
            this._cDPoint.y = 0;
            this.radius_offset_min = 0;
        }


        /// <summary>
        /// inch 0 uses back-calculated factors plus a position-dependent offset, and inch 1 uses
        /// temperature-based factors. Any other value runs the plain calculation and, when subType
        /// is 1, shifts y by a temperature factor. temp is stored first because the helpers read it
        /// from the field.
        /// </summary>
        public void NewFiguresStart(int a, int b, int c, int d, double temp, int inch, int subType)
        {
            this.temp = temp;
            if (inch == 0)
            {
                Inch32Data(a, b, c, d);
            }
            else if (inch == 1)
            {
                Inch50Data(a, b, c, d);
            }
            else
            {
                this.FiguresStart(a, b, c, d);
                if (subType == 1)
                {
                    double Y1;
                    double Y2;
                    // Y1 is a quadratic in temperature up to 37 and a line above it; at 37 they
                    // give about 0.0457 and 0.047.
                    if (temp <= 37)
                    {
                        Y1 = 0.000171 * Math.Pow(temp, 2) - 0.007862 * temp + 0.102445;
                        // The shift grows with the distance, in mm, between the point and the
                        // middle of the sensor height, and is converted back to pixels before
                        // subtracting. At temperature 25, Y1 ≈ 0.01277; with height 300 and the
                        // point at 50 mm, y drops by (150 − 50) × 0.01277 ≈ 1.28 mm.
                        Y2 = ((this._sensor_size_mm.y * .5 - this.convert_point.y * _const_pixel2mm.y) * Y1);
                        Y2 = Y2 / _const_pixel2mm.y;
                        this.convert_point.y -= Y2;
                    }
                    else
                    {
                        Y1 = 0.003 * temp - 0.064;
                        Y2 = (this._sensor_size_mm.y * .5 - this.convert_point.y * _const_pixel2mm.y) * Y1;
                        Y2 = Y2 / _const_pixel2mm.y;
                        this.convert_point.y -= Y2;
                    }
                }
            }
        }

        /// <summary>
        /// Runs in two passes. The first locates the point with the current factors; each factor is
        /// then recomputed from that point's distance to its corner, and the point is located
        /// again. The second result in mm picks X and Y offsets by temperature band and position.
        /// convert_offset is set to those offsets in pixels, while convert_point itself is not
        /// shifted here.
        /// </summary>
        void Inch32Data(int a, int b, int c, int d)
        {
            this.FiguresStart(a, b, c, d);
            // Must follow the first FiguresStart, because it measures from _temp_hit_3, which that
            // call sets.
            this.BackCalculationInternalPointsDistance();
            this.BackCalculationBcvs();
          
            this.FiguresStart(a, b, c, d);
            double Y, X;
            // Bands are below 28, 28 up to 30, 30 to 33 inclusive, and above 33. Within each band,
            // y past a breakpoint (264 or 314 mm) uses a quadratic and a line below it, while x
            // splits at 31 and 373 mm. Example: temperature 25 and a hit at (200, 100) give Y =
            // −0.0130 × 100 + 17.432 = 16.132 and X = 7.5.
            if (this.temp < 28)
            {
                if (this._temp_hit_3.y > 264)
                {
                    Y = 0.00001 * Math.Pow(this._temp_hit_3.y, 2) - 0.0271 * this._temp_hit_3.y + 20.162;
                }
                else
                {
                    Y = -0.0130 * this._temp_hit_3.y + 17.432;
                }

                if (this._temp_hit_3.x < 31)
                {
                    X = 3;
                }
                else if (this._temp_hit_3.x > 373)
                {
                    X = 8;
                }
                else
                {
                    X = 7.5;
                }
                 
            }
            else if (this.temp < 30)
            {
                if (this._temp_hit_3.y > 264)
                {
                    Y = 0.00003 * Math.Pow(this._temp_hit_3.y, 2) - 0.0430 * this._temp_hit_3.y + 24.172;
                }
                else
                {
                    Y = -0.0141 * this._temp_hit_3.y + 18.178;
                }

                if (this._temp_hit_3.x < 31)
                {
                    X = 2.5;
                }
                else if (this._temp_hit_3.x > 373)
                {
                    X = 3.5;
                }
                else
                {
                    X = 3;
                }
            }
            else if (this.temp <= 33)
            {
                if (this._temp_hit_3.y > 314)
                {
                    Y = 0.00003 * Math.Pow(this._temp_hit_3.y, 2) - 0.0463 * this._temp_hit_3.y + 26.185;
                }
                else
                {
                    Y = -0.0221 * this._temp_hit_3.y + 24.055;
                }


                if (this._temp_hit_3.x < 31)
                {
                    X = 6;
                }
                else if (this._temp_hit_3.x > 373)
                {
                    X = 0.030 * this._temp_hit_3.x - 3.59;
                }
                else
                {
                    X = 7;
                }
            }
            else
            {
                if (this._temp_hit_3.y > 314)
                {
                    Y = 0.00003 * Math.Pow(this._temp_hit_3.y, 2) - 0.0492 * this._temp_hit_3.y + 28.196;
                }
                else
                {
                    Y = -0.0290 * this._temp_hit_3.y + 27.029;
                }


                if (this._temp_hit_3.x < 31)
                {
                    X = 4.5;
                }
                else if (this._temp_hit_3.x > 373)
                {
                    X = 0.030 * this._temp_hit_3.x - 2.59;
                }
                else
                {
                    X = 8;
                }
            }
            // The mm offsets are divided by pixel2mm to give pixels, replacing the offset
            // SetSetting derived from o_mm.
            this.convert_offset.x = X / this._const_pixel2mm.x;
            this.convert_offset.y = Y / this._const_pixel2mm.y;
        }

        /// <summary>
        /// The first zero reading, checked in order a, b, c, d, selects a set of temperature-based
        /// factors. With no zero reading, the factors left from earlier calls are used unchanged.
        /// In each set, the sensor that receives the zero reading after FiguresStart reorders its
        /// arguments gets 355: a goes to sensor 1, b to 0, c to 3 and d to 2.
        /// </summary>
        void Inch50Data(int a, int b, int c, int d)
        {
            if (a == 0)
            {
                this.C1ZeroTempSpeed();
            }
            else if (b == 0)
            {
                this.C2ZeroTempSpeed();
            }
            else if (c == 0)
            {
                this.C3ZeroTempSpeed();
            }
            else if (d == 0)
            {
                this.C4ZeroTempSpeed();
            }
            this.FiguresStart(a, b, c, d);
        }

        void Inch49Data(int a, int b, int c, int d)
        {
            if (a == 0)
            {
                _dBcvs[0] = 351;
                _dBcvs[1] = 355;
                _dBcvs[2] = 353.5;
                _dBcvs[3] = 351.5;
            }
            else if (b == 0)
            {
                _dBcvs[0] = 355;
                _dBcvs[1] = 355;
                _dBcvs[2] = 355.5;
                _dBcvs[3] = 362;
            }
            else if (c == 0)
            {
                _dBcvs[0] = 360.7;
                _dBcvs[1] = 354;
                _dBcvs[2] = 355;
                _dBcvs[3] = 355;
            }
            else if (d == 0)
            {
                _dBcvs[0] = 351;
                _dBcvs[1] = 354;
                _dBcvs[2] = 355;
                _dBcvs[3] = 352;
            }
            this.FiguresStart(a, b, c, d);
        }

        /// <summary>
        /// Returns at once until SetSetting has run. Otherwise it fills the radii and computes the
        /// base offset. It then keeps enlarging every radius until the shortest side of the
        /// crossing quadrilateral is at most 0.5 or 50 steps have passed. Finally it reduces the
        /// quadrilateral to one point.
        /// </summary>
        public void FiguresStart(int a, int b, int c, int d)
        {

            if (this._setcheck == false)
            {
                return;
            }

            // Arguments are passed reordered: sensor 0 gets b, sensor 1 gets a, sensor 2 gets d
            // and sensor 3 gets c.
            this.SensorDataSet(b, a, d, c);
            this.RadiusRevision();
            // This first set only feeds point_distance for the first loop test; the result is
            // computed from nodal_point_revision.
            this.InternalNodal4Point(this._target_nodal,this.radius_offset);
            this.InternalPointsDistance(this._target_nodal);

            double tp = 0;
            double s = 0, z = 0;
            int cnt = 0;
            bool loop = true;
            // s starts at the base offset and only grows.
            s = this.radius_offset;
            while (loop == true)
            {
                if (this.point_distance[0] < this.point_distance[1])
                {
                    tp = this.point_distance[0];
                }
                else
                {
                    tp = this.point_distance[1];
                }
                if (this.point_distance[2] < tp)
                {
                    tp = this.point_distance[2];
                }
                if (this.point_distance[3] < tp)
                {
                    tp = this.point_distance[3];
                }
                // The step shrinks as the quadrilateral shrinks. A shortest side of 12 adds 12/5 =
                // 2.4, 4 adds 1.5, 2.5 adds 1, 1.5 adds 0.5, and 0.8 adds 0.1.
                if (tp > .5)
                {
                    cnt += 1;
                    if (tp > 5)
                    {
                        z = tp / 5;
                    }
                    else if (tp > 3)
                    {
                        z = 1.5;
                    }
                    else if (tp > 2)
                    {
                        z = 1;
                    }
                    else if (tp > 1)
                    {
                        z = .5;
                    }
                    else
                    {
                        z = .1;
                    }
                    s += z;
                    this.InternalNodal4Point(this.nodal_point_revision,s);
                    this.InternalPointsDistance(this.nodal_point_revision);
                    // Caps the search at 50 enlargements, so the quadrilateral may still have a
                    // side above 0.5.
                    if (cnt >= 50)
                    {
                        loop = false;
                    }
                }
                else
                {
                    loop = false;
                    // When the first set was already small enough, nodal_point_revision is filled
                    // once here. This keeps the steps below from reading values left by an earlier
                    // call.
                    if (cnt == 0)
                    {
                        this.InternalNodal4Point(this.nodal_point_revision,s);
                        this.InternalPointsDistance(this.nodal_point_revision);
                    }
                }
            }
            // Diagonals 0-2 and 1-3 are tried first; (-1,-1) means they do not cross within their
            // lengths.
            this._temp_hit = this.IntersectPoint2D(this.nodal_point_revision[0],this.nodal_point_revision[2],this.nodal_point_revision[1],this.nodal_point_revision[3]);
            if (this._temp_hit.x == -1 && this._temp_hit.y == -1)
            {
                // Falls back to pairing opposite sides, 0-1 against 2-3. If that gives a negative
                // coordinate, including the (-1,-1) no-crossing result, it tries 0-3 against 2-1.
                this._temp_hit = this.IntersectPoint2D(this.nodal_point_revision[0],this.nodal_point_revision[1],this.nodal_point_revision[2],this.nodal_point_revision[3]);
                if (this._temp_hit.x < 0 || this._temp_hit.y < 0)
                {
                    this._temp_hit = this.IntersectPoint2D(this.nodal_point_revision[0],this.nodal_point_revision[3],this.nodal_point_revision[2],this.nodal_point_revision[1]);
                }
            }

            // The final hit is the midpoint between the diagonal crossing and the centre of the
            // bounding box of the four nodal points. When no pairing crosses, the centre is taken.
            Coords c_temp = this.EstimatePoint(this.nodal_point_revision[0],this.nodal_point_revision[1],this.nodal_point_revision[2],this.nodal_point_revision[3]);
            if (this._temp_hit.x == -1 && this._temp_hit.y == -1)
            {
                this._temp_hit = c_temp;
            }
            this._temp_hit_3 = this.EstimatePoint(this._temp_hit,this._temp_hit, c_temp, c_temp);
            // _temp_hit_3 is in sensor mm; dividing by pixel2mm converts it to pixels.
            this.convert_point.x = this._temp_hit_3.x / _const_pixel2mm.x;
            this.convert_point.y = this._temp_hit_3.y / _const_pixel2mm.y;
        }

        /// <summary>
        /// Each radius is factor × sp × reading: with factor 346, sp 0.5 and reading 2, tick is 173
        /// and r is 346. A zero reading gives a zero radius.
        /// </summary>
        private void SensorDataSet(int s1, int s2, int s3, int s4)
        {
            this._sensor[0].tick = this._dBcvs[0] * this._sp;
            this._sensor[1].tick = this._dBcvs[1] * this._sp;
            this._sensor[2].tick = this._dBcvs[2] * this._sp;
            this._sensor[3].tick = this._dBcvs[3] * this._sp;
            this._sensor[0].r = this._sensor[0].tick * s1;
            this._sensor[1].r = this._sensor[1].tick * s2;
            this._sensor[2].r = this._sensor[2].tick * s3;
            this._sensor[3].r = this._sensor[3].tick * s4;
            this._data[0] = s1;
            this._data[1] = s2;
            this._data[2] = s3;
            this._data[3] = s4;
        }

        private void SensorRevision()
        {
            double x1, x2, x3, x4;
            double x = this._sensor[0].r;
            double y = this._sensor[1].r;
            double a = this._sensor[2].r;
            double b = this._sensor[3].r;


            x1 = 0.00003 * x * x + 0.0013 * x - 0.0593;
            x2 = 0.00003 * y * y + 0.0013 * y - 0.0593;
            x3 = 0.00003 * a * a + 0.0013 * a - 0.0593;
            x4 = (0.00003 * b * b + 0.0013 * b - 0.0593);

            if (x1 < 0)
            {
                x1 = 0;
            }
            if (x2 < 0)
            {
                x2 = 0;
            }
            if (x3 < 0)
            {
                x3 = 0;
            }
            if (x4 < 0)
            {
                x4 = 0;
            }
            this._sensor[0].r = x + x1;
            this._sensor[1].r = y + x2;
            this._sensor[2].r = a + x3;
            this._sensor[3].r = b + x4;
        }

        /// <summary>
        /// Finds the amount to add to every radius so that the circles meet. For each pair of
        /// sensors on an edge, the edge length minus their two radii is the gap between their
        /// circles, and the largest value wins. Half of it plus 0.01 is added to each circle,
        /// closing that gap with a small overlap; with no positive gap the offset is 0. Example:
        /// height 300 with radii 100 and 150 on the left edge leaves a gap of 50, giving 25.01.
        /// </summary>
        private void RadiusRevision()
        {
            double a = this._target.y - (this._sensor[1].r + this._sensor[0].r);
            double b = this._target.y - (this._sensor[2].r + this._sensor[3].r);
            double c;

            c = this._target.x - (this._sensor[2].r + this._sensor[1].r);
            double d = this._target.x - (this._sensor[3].r + this._sensor[0].r);
            // With radius_offset_min at 0 and non-negative radii, these diagonal terms are never
            // positive, so they cannot produce a non-zero offset.
            double e = this.radius_offset_min - (this._sensor[0].r + this._sensor[2].r);
            double f = this.radius_offset_min - (this._sensor[1].r + this._sensor[3].r);
            if (a > c)
            {
                c = a;
            }
            if (b > c)
            {
                c = b;
            }
            if (d > c)
            {
                c = d;
            }
            if (e > c)
            {
                c = e;
            }
            if (f > c)
            {
                c = f;
            }

            if (c > 0)
            {
                this.radius_offset = c / 2 + .01;
            }
            else
            {
                this.radius_offset = 0;
            }
        }

        /// <summary>
        /// Intersects each neighbouring pair, 0-1, 1-2, 2-3 and 3-0, with every radius enlarged by
        /// r, and writes into the given array in that order.
        /// </summary>
        void InternalNodal4Point(Coords[] coords, double r)
        {
            coords[0] = this.NodalPoint(0,1,0,r);
            coords[1] = this.NodalPoint(1, 2,1,r);
            coords[2] = this.NodalPoint(2,3,2,r);
            coords[3] = this.NodalPoint(3, 0,3,r);
        }

        /// <summary>
        /// Intersects the circles around sensors a and b, with both radii enlarged by d, and
        /// returns the crossing on the inner side of their shared edge. t is the distance between
        /// the centres, and k is the distance from a's centre along that line to the chord. The two
        /// candidates lie on either side of that line. t must be non-zero, so both sensor
        /// dimensions must be non-zero.
        /// </summary>
        Coords NodalPoint(int a, int b, int c, double d)
        {
            Coords coords;
            double ex = _sensor[b].x - _sensor[a].x;
            double ey = _sensor[b].y - _sensor[a].y;
            double t = Math.Sqrt(ex * ex + ey * ey);
            double i = (_sensor[a].r + d) * (_sensor[a].r + d);
            double j = (_sensor[b].r + d) * (_sensor[b].r + d);
            double k = (t * t + i - j) / (2 * t);
            // Math.Abs keeps the square root real when the circles do not reach each other, giving
            // a finite point instead of NaN.
            double x = (_sensor[a].x + (ex * k) / t + (ey / t) * Math.Sqrt(Math.Abs(i - (k * k))));
            double y = (_sensor[a].y + (ey * k) / t - (ex / t) * Math.Sqrt(Math.Abs(i - (k * k))));
            double x1 = (_sensor[a].x + (ex * k) / t - (ey / t) * Math.Sqrt(Math.Abs(i - (k * k))));
            double y1 = (_sensor[a].y + (ey * k) / t + (ex / t) * Math.Sqrt(Math.Abs(i - (k * k))));
            double ox, oy;
            // c names the edge and which candidate lies inside. For 0 (left edge, x = 0) that is
            // the larger x; for 1 (top edge) the smaller y; for 2 (right edge) the smaller x; for
            // 3 (bottom edge) the larger y. Example: sensors at (0,0) and (0,300) with radius 200
            // give t 300, k 150 and candidates (±132.29, 150); case 0 keeps (132.29, 150).
            if (c == 0)
            {
                if (x >= x1)
                {
                    ox = x;
                    oy = y;
                }
                else
                {
                    ox = x1;
                    oy = y1;
                }
            }
            else if (c == 1)
            {
                if (y >= y1)
                {
                    ox = x1;
                    oy = y1;
                }
                else
                {
                    ox = x;
                    oy = y;
                }
            }
            else if (c == 2)
            {
                if (x >= x1)
                {
                    ox = x1;
                    oy = y1;
                }
                else
                {
                    ox = x;
                    oy = y;
                }
            }
            else
            {
                if (y >= y1)
                {
                    ox = x;
                    oy = y;
                }
                else
                {
                    ox = x1;
                    oy = y1;
                }
            }
            coords.x = ox;
            coords.y = oy;
            return coords;
        }

        /// <summary>
        /// Side lengths of the quadrilateral, in order 0-1, 1-2, 2-3, 3-0; FiguresStart uses their
        /// minimum.
        /// </summary>
        void InternalPointsDistance(Coords[] coords)
        {
            this.point_distance[0] = this.PointsDistance(coords[0], coords[1]);
            this.point_distance[1] = this.PointsDistance(coords[1], coords[2]);
            this.point_distance[2] = this.PointsDistance(coords[2], coords[3]);
            this.point_distance[3] = this.PointsDistance(coords[3], coords[0]);
        }

        double PointsDistance(Coords a, Coords b)
        {
            double x = b.x - a.x;
            double y = b.y - a.y;
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Returns where segment a-b crosses segment c-d. It returns (-1,-1) when they are
        /// parallel, cross outside either segment, or meet only where both start (a equal to c). d2
        /// is the cross product of the two directions, and r and s are the positions along a-b and
        /// c-d, both required to lie in 0..1. Example: (0,0)-(2,2) against (0,2)-(2,0) gives d2 =
        /// −8, d1 = d0 = −4, r = s = 0.5 and the point (1,1).
        /// </summary>
        Coords IntersectPoint2D(Coords a, Coords b, Coords c, Coords d)
        {
            Coords coords;
            double d2;
            d2 = (d.y - c.y) * (b.x - a.x) - (d.x - c.x) * (b.y - a.y);
            if (d2 == 0.0d)
            {
                coords.x = -1;
                coords.y = -1;
                return coords;
            }
            double d1 = (d.x - c.x) * (a.y - c.y) - (d.y - c.y) * (a.x - c.x);
            double d0 = (b.x - a.x) * (a.y - c.y) - (b.y - a.y) * (a.x - c.x);
            double r, s;
            r = d1 / d2;
            s = d0 / d2;
            if (r < 0.0d || r > 1.0d || s < 0.0d || s > 1.0d)
            {
                coords.x = -1;
                coords.y = -1;
                return coords;
            }
            if (d1 == 0.0d && d0 == 0.0d)
            {
                coords.x = -1;
                coords.y = -1;
                return coords;
            }
            coords.x = a.x + r * (b.x - a.x);
            coords.y = a.y + r * (b.y - a.y);
            return coords;
        }

        /// <summary>
        /// Centre of the bounding box of four points: halfway between the smallest and largest x,
        /// and likewise for y. m − (m − t)/2 equals (m + t)/2, so passing two points twice each
        /// gives their midpoint.
        /// </summary>
        Coords EstimatePoint(Coords a, Coords b, Coords c, Coords d)
        {
            double t, m;
            t = a.x;
            if (t > b.x)
            {
                t = b.x;
            }
            if (t > c.x)
            {
                t = c.x;
            }
            if (t > d.x)
            {
                t = d.x;
            }
            m = a.x;
            if (m < b.x)
            {
                m = b.x;
            }
            if (m < c.x)
            {
                m = c.x;
            }
            if (m < d.x)
            {
                m = d.x;
            }
            Coords coords;
            coords.x = (m - (m - t) / 2.0);
            t = a.y;
            if (t > b.y)
            {
                t = b.y;
            }
            if (t > c.y)
            {
                t = c.y;
            }
            if (t > d.y)
            {
                t = d.y;
            }
            m = a.y;
            if (m < b.y)
            {
                m = b.y;
            }
            if (m < c.y)
            {
                m = c.y;
            }
            if (m < d.y)
            {
                m = d.y;
            }
            coords.y = (m - (m - t) / 2.0);
            return coords;
        }

        /// <summary>
        /// Distance in mm from each corner to the last located point, stored in corner order 0 to 3
        /// to match the sensor indices.
        /// </summary>
        public void BackCalculationInternalPointsDistance()
        {
            this.backCalculationDistance[0] = this.PointsDistance(this._cAPoint, this._temp_hit_3);
            this.backCalculationDistance[1] =this.PointsDistance(this._cBPoint, this._temp_hit_3);
            this.backCalculationDistance[2] = this.PointsDistance(this._cCPoint, this._temp_hit_3);
            this.backCalculationDistance[3] = this.PointsDistance(this._cDPoint, this._temp_hit_3);
        }

        /// <summary>
        /// Replaces every factor with 334.63 × d^0.0054 of its corner distance, so a distance of
        /// 100 gives about 343.06. A distance of 0 gives 0, which makes that sensor's radius 0 in
        /// the next pass.
        /// </summary>
        public void BackCalculationBcvs()
        {
            for (int i = 0; i < 4; i++)
            {
                this._dBcvs[i] = this.NewSoundSpeedCheckTestCode(this.backCalculationDistance[i]);
            }
        }


        double BackCalculationShort(double d)
        {
            return (0.0064 * d - 2.2350) * d + 568.93;
        }

        double BackCalculationLong(double d)
        {
            return ((-0.0000007 * d + 0.0010) * d - 0.4675) * d + 436;
        }

        double NewSoundSpeedCheckTestCode(double d)
        {
            return 334.63 * Math.Pow(d, 0.0054);
        }

        double NewSoundSpeedTempCheckTestCode(double d)
        {
            return 273.77 * Math.Pow(d, 0.0815);
        }

        /// <summary>
        /// Converts a pixel position to mm by multiplying by pixel2mm, returned as {x, y}.
        /// </summary>
        public double[] TestCode_c(int x, int y)
        {
            return new double[] { x * this._const_pixel2mm.x, y * this._const_pixel2mm.y };
        }

        /// <summary>
        /// Set for a zero reading in a: two factors are fixed and two follow quadratics in temp. At
        /// temp 25, index 0 becomes −3.8125 + 19.575 + 332.56 ≈ 348.32.
        /// </summary>
        private void C1ZeroTempSpeed()
        {
            _dBcvs[1] = 355;
            _dBcvs[0] = -0.0061 * (temp * temp) + 0.7830 * temp + 332.56;
            _dBcvs[3] = -0.0256 * (temp * temp) + 2.0768 * temp + 312.34;
           _dBcvs[2] = 348;
        }

        /// <summary>
        /// Set for a zero reading in b: at temp 25, index 1 is −5.1875 + 18.4425 + 340.96 ≈ 354.22.
        /// </summary>
        private void C2ZeroTempSpeed()
        {
            _dBcvs[1] = -0.0083 * (temp * temp) + 0.7377 * temp + 340.96;
            _dBcvs[0] = 355;
            _dBcvs[3] = -0.0063 * (temp * temp) + 0.6240 * temp + 340.62;
            _dBcvs[2] = -0.0174 * (temp * temp) + 1.4490 * temp + 326.66;
        }

        /// <summary>
        /// Set for a zero reading in c: indices 1 and 2 use nearly the same quadratic, and index 0
        /// is fixed at 353.
        /// </summary>
        private void C3ZeroTempSpeed()
        {
            _dBcvs[1] = -0.0214 * (temp * temp) + 1.6685 * temp + 323.46;
            _dBcvs[0] = 353;
            _dBcvs[3] = 355;
   
            _dBcvs[2] = -0.0214 * (temp * temp) + 1.7077 * temp + 322.95;
        }

        /// <summary>
        /// Set for a zero reading in d: all three non-fixed factors use one quadratic; at temp 25
        /// it is 28.8125 − 55.94 + 373.62 ≈ 346.49.
        /// </summary>
        private void C4ZeroTempSpeed()
        {
            _dBcvs[1] = 0.0461 * (temp * temp) - 2.2376 * temp + 373.62;
            _dBcvs[0] = 0.0461 * (temp * temp) - 2.2376 * temp + 373.62;
            _dBcvs[3] = 0.0461 * (temp * temp) - 2.2376 * temp + 373.62;
            _dBcvs[2] = 355;
        }

        public void SetSpeedOffset(double a, double b, double c, double d)
        {
            this._dOffsetA = a;
            this._dOffsetB = b;
            this._dOffsetC = c;
            this._dOffsetD = d;
        }

    }
}

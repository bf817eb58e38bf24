/*
 * Each Java-style setter stores one value and calls Invalidate, so the view redraws with the new
 * state, and each getter just returns the value. OnDraw reads only Movie, the two availability
 * flags, the two times, Height and Density, and draws the same GIF on the top half, the bottom
 * half, both halves or neither.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// The ClubCard rewards gauge: a top half circle for cashback progress and a bottom half circle for double
    /// points progress (angles 0 to 180), holding the amounts left, the points earned and the period it is given, and
    /// drawing a GIF on a half whose reward is not yet reached (relative time 0 plays it, 1 stops it).
    /// </summary>
    public class Circle : View
    {
        public Circle(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public float Angle { get; private set; }

        public float AngleBottom { get; private set; }

        /// <summary>
        /// Defaults to 1, so the bottom offset in OnDraw divides by 1 until setDensity is called.
        /// </summary>
        public float Density { get; private set; } = 1;

        public Movie Movie { get; private set; }

        public bool CashbackAvailable { get; private set; }

        public bool DoublePointsAvailable { get; private set; }

        public string MainTopText { get; private set; }

        public string MainBottomText { get; private set; }

        public string PointsEarned { get; private set; }

        public string Date { get; private set; }

        /// <summary>
        /// Both times start at 1, so a newly drawn half shows the frame at 1 ms until a setter
        /// changes it.
        /// </summary>
        public int RelTimeTop { get; private set; } = 1;

        public int RelTimeBottom { get; private set; } = 1;

        public float getAngle()
        {
            return Angle;
        }

        public void setAngle(float angle)
        {
            Angle = angle;
            Invalidate();
        }

        public float getAngleBottom()
        {
            return AngleBottom;
        }

        public void setAngleBottom(float angleBottom)
        {
            AngleBottom = angleBottom;
            Invalidate();
        }

        public void setDensity(float density)
        {
            Density = density;
            Invalidate();
        }

        public void setMovie(Movie movie)
        {
            Movie = movie;
            Invalidate();
        }

        public void setcashbackAvailable(bool cashbackAvailable)
        {
            CashbackAvailable = cashbackAvailable;
            Invalidate();
        }

        public void setdoublePointsAvailable(bool doublePointsAvailable)
        {
            DoublePointsAvailable = doublePointsAvailable;
            Invalidate();
        }

        public void setmainToptext(string mainTopText)
        {
            MainTopText = mainTopText;
            Invalidate();
        }

        public void setmainBottomText(string mainBottomText)
        {
            MainBottomText = mainBottomText;
            Invalidate();
        }

        public void setpointsEarned(string pointsEarned)
        {
            PointsEarned = pointsEarned;
            Invalidate();
        }

        public void setdate(string date)
        {
            Date = date;
            Invalidate();
        }

        public void setrelTimeTop(int relTimeTop)
        {
            RelTimeTop = relTimeTop;
            Invalidate();
        }

        public void setrelTimeBottom(int relTimeBottom)
        {
            RelTimeBottom = relTimeBottom;
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // Without a movie, nothing beyond the base view is drawn, whatever the flags say.
            if (Movie == null)
            {
                return;
            }

            // A half is drawn only while its reward is not available, so with both flags true the
            // view stays blank.
            if (!CashbackAvailable)
            {
                // One Movie serves both halves, so its time is set right before each draw to pick
                // that half's frame.
                Movie.SetTime(RelTimeTop);
                Movie.Draw(canvas, 0, 0);
            }

            if (!DoublePointsAvailable)
            {
                Movie.SetTime(RelTimeBottom);
                // The bottom copy is offset by half the height divided by the density: Height 600
                // with Density 2 draws at y 150.
                Movie.Draw(canvas, 0, Height / 2f / Density);
            }
        }
    }
}

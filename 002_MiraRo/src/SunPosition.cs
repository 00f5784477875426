/*
 * Computes the sun's azimuth and altitude, both in radians, for a given moment and an observer's
 * latitude and longitude in degrees. Days since J2000 give the sidereal time and the sun's
 * ecliptic longitude. These become right ascension and declination, and then horizontal
 * coordinates.
 */
using System;

namespace MiraRo
{
    public static class SunPosition
    {
        private const double Deg2Rad = Math.PI / 180.0;
        private const double Rad2Deg = 180.0 / Math.PI;

        public static void CalculateSunPosition(DateTime dateTime, double latitude,
            double longitude, out double outAzimuth, out double outAltitude)
        {
            // Convert to UTC  
            dateTime = dateTime.ToUniversalTime();

            // Number of days from J2000.0.  
            double julianDate = 367 * dateTime.Year - (int)((7.0 / 4.0) * (dateTime.Year + (int)((dateTime.Month + 9.0) / 12.0))) + (int)((275.0 * dateTime.Month) / 9.0) + dateTime.Day - 730531.5;

            // Julian centuries of 36525 days. At this point the day count still refers to
            // midnight; the time of day is added further down.
            double julianCenturies = julianDate / 36525.0;

            // Sidereal Time  
            double siderealTimeHours = 6.6974 + 2400.0513 * julianCenturies;

            // Scales the hours past midnight from solar time to sidereal time before adding them.
            double siderealTimeUT = siderealTimeHours + (366.2422 / 365.2422) * dateTime.TimeOfDay.TotalHours;

            // Hours become degrees at 15 per hour, and adding the longitude gives the local
            // sidereal angle in degrees.
            double siderealTime = siderealTimeUT * 15 + longitude;

            // Refine to number of days (fractional) to specific time.  
            julianDate += dateTime.TimeOfDay.TotalHours / 24.0;
            julianCenturies = julianDate / 36525.0;

            // Solar Coordinates  
            double meanLongitude = CorrectAngle(Deg2Rad * (280.466 + 36000.77 * julianCenturies));
            double meanAnomaly = CorrectAngle(Deg2Rad * (357.529 + 35999.05 * julianCenturies));

            double equationOfCenter = Deg2Rad * ((1.915 - 0.005 * julianCenturies) * Math.Sin(meanAnomaly)
                + 0.02 * Math.Sin(2 * meanAnomaly));

            double elipticalLongitude = CorrectAngle(meanLongitude + equationOfCenter);

            double obliquity = (23.439 - 0.013 * julianCenturies) * Deg2Rad;

            // Right Ascension  
            double rightAscension = Math.Atan2(Math.Cos(obliquity) * Math.Sin(elipticalLongitude),
                Math.Cos(elipticalLongitude));

            double declination = Math.Asin(Math.Sin(elipticalLongitude) * Math.Sin(obliquity));

            // Horizontal Coordinates  
            double hourAngle = CorrectAngle(siderealTime * Deg2Rad) - rightAscension;

            if (hourAngle > Math.PI)
            {
                hourAngle -= 2 * Math.PI;
            }

            double altitude = Math.Asin(Math.Sin(latitude * Deg2Rad) * Math.Sin(declination)
                + Math.Cos(latitude * Deg2Rad) * Math.Cos(declination) * Math.Cos(hourAngle));

            // Nominator and denominator for calculating Azimuth angle.  
            double aziNom = -Math.Sin(hourAngle);

            double aziDenom = Math.Tan(declination) * Math.Cos(latitude * Deg2Rad) - Math.Sin(latitude * Deg2Rad) * Math.Cos(hourAngle);

            // Atan alone covers only -π/2..π/2. The checks below use the signs of both parts to
            // move the result into 0..2π; for example, nom -0.5 and denom 0.5 give -π/4, which
            // becomes 7π/4.
            double azimuth = Math.Atan(aziNom / aziDenom);

            if (aziDenom < 0) // In 2nd or 3rd quadrant  
            {
                azimuth += Math.PI;
            }
            else if (aziNom < 0) // In 4th quadrant  
            {
                azimuth += 2 * Math.PI;
            }

            outAltitude = altitude;
            outAzimuth = azimuth;

        }

        /// <summary>
        /// Wraps an angle into 0..2π: -1 becomes 2π - 1 ≈ 5.28 and 7π becomes π. Values already in
        /// 0..2π, including exactly 2π, come back unchanged.
        /// </summary>
        private static double CorrectAngle(double angleInRadians)
        {
            if (angleInRadians < 0)
            {
                return 2 * Math.PI - Math.Abs(angleInRadians) % (2 * Math.PI);
            }
            else if (angleInRadians > 2 * Math.PI)
            {
                return angleInRadians % (2 * Math.PI);
            }
            else
            {
                return angleInRadians;
            }
        }
    }
}

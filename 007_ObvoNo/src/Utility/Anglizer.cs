/*
 * Maps an angle in degrees into the range from 0 to 360 using the remainder operator.
 */
namespace ObvoNo.Utility
{
    /// <summary>
    /// https://www.tek-tips.com/faqs.cfm?fid=7157
    /// </summary>
    public static class Anglizer
    {
        public static double NormalizeAngle(double angle)
        { 
            if(angle<0)
            {
                // C# % keeps the dividend's sign, so -30 % 360 is -30 and the result is 330. A
                // negative multiple of 360 returns 360, not 0.
                return (angle % 360) + 360;
            }

            return (angle % 360);
        }
    }
}

namespace System.Extended
{
    public static class Mathematics
    {
        /// <summary>
        /// Rounds to the given number of decimal places, so Round(12.34567f, 3) gives 12.346.
        /// </summary>
        public static float Round(float value, int decimals)
        {
            return (float)Math.Round(value, decimals);
        }
    }
}

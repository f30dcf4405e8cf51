namespace g4
{
    /// <summary>A weight that falls off with normalized distance t in 0..1.</summary>
    public interface IFalloffFunction
    {
        double FalloffT(double t);
        IFalloffFunction Duplicate();
    }

    public static class MathUtil
    {
        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>The Wyvill soft-object kernel (1 − t²)³: 1 at t = 0, 0 at t = 1, flat at both ends.</summary>
        public static double WyvillFalloff01(double t)
        {
            double s = 1 - t * t;
            return s * s * s;
        }

        /// <summary>
        /// 1 while t is below constantRange, then the Wyvill kernel over the rest of 0..1, so the
        /// curve starts at constantRange and still reaches 0 at t = 1.
        /// </summary>
        public static double WyvillFalloff(double t, double constantRange)
        {
            if (t < constantRange)
                return 1.0;
            return WyvillFalloff01((t - constantRange) / (1.0 - constantRange));
        }
    }
}

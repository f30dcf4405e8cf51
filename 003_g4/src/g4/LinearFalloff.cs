/*
 * Maps t, clamped to 0–1, to a weight falling linearly from 1 to 0; a positive ConstantRange holds
 * the weight at 1 below that value.
 */
namespace g4
{
	public class LinearFalloff : IFalloffFunction
    {
        public double ConstantRange = 0;

        public double FalloffT(double t)
        {
            t = MathUtil.Clamp(t, 0, 1);

            if (ConstantRange <= 0)
                return (1 - t);

            else if (t < ConstantRange)
                return 1.0;
            else
                return 1.0 - (t - ConstantRange) / (1.0 - ConstantRange);
        }

        public IFalloffFunction Duplicate()
        {
            return new LinearFalloff() { ConstantRange = ConstantRange };
        }
    }
}

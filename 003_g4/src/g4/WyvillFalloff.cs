/*
 * Clamps t to 0–1 and passes it to MathUtil's Wyvill falloff, adding ConstantRange only when it is
 * positive; Duplicate copies that setting.
 */
namespace g4
{
	public class WyvillFalloff : IFalloffFunction
	{
        public double ConstantRange = 0;

        public double FalloffT(double t)
        {
            t = MathUtil.Clamp(t, 0, 1);
            if (ConstantRange <= 0)
                return MathUtil.WyvillFalloff01(t);
            else
                return MathUtil.WyvillFalloff(t, ConstantRange);
        }

        public IFalloffFunction Duplicate()
        {
            return new WyvillFalloff() { ConstantRange = ConstantRange };
        }
    }
}

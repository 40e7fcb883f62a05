// Stand-in for the EasingFunction helper class: the standard cubic ease-in-out.
public static class EasingFunction
{
    public static float EaseInOutCubic(float start, float end, float value)
    {
        value /= 0.5f;
        end -= start;
        if (value < 1)
        {
            return end * 0.5f * value * value * value + start;
        }
        value -= 2;
        return end * 0.5f * (value * value * value + 2) + start;
    }
}

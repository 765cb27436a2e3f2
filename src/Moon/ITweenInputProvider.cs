/*
 * Contracts for tweening a value either by stepping it toward an end value at a speed or by
 * lerping start to end with a normalized input, plus providers that supply raw input, normalized
 * input or speed.
 */
namespace Moon
{
    public interface IMoonTweenableBySpeed<T>
    {
        T Update(T currentValue, T startValue, T endValue, float speed);
        bool HasFinished(T currentValue, T startValue, T endValue, float speed);
    }
    
    public interface IMoonTweenableLerp<T>
    {
        T Update(T startValue, T endValue, float normalizedInput);
        bool HasFinished(T currentValue, T endValue, float normalizedInput);
    }

    public interface ITweenInputProvider
    {
        float GetTweenInputValue();
    }

    public interface ITweenLerpInputProvider
    {
        float GetTweenNormalizedValue();
    }

    public interface ITweenSpeedProvider
    {
        float GetTweenSpeed();

        /// <summary>
        /// Default member that forwards to GetTweenSpeed, so implementers only need that method.
        /// </summary>
        float Speed => GetTweenSpeed();
    }
}

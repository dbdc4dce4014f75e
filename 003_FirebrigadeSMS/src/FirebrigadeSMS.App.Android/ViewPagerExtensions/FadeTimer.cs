/*
 * Counts ticks on a background task after Start. Once 500 ticks have passed, it fades an alpha
 * value from 255 toward 0 over the next 200 ticks and reports each value through AlphaChanged.
 * Start cancels any earlier run and resets the count. Stop cancels the run and forces alpha to 0.
 */
namespace FirebrigadeSMS.App.Android.ViewPagerExtensions;

public class FadeTimer
{
    /// <summary>
    /// These values are counted in loop ticks, not milliseconds, and each tick waits at least 1 ms
    /// on Task.Delay.
    /// </summary>
    private int _mFadeOutTime = 500;
    private int _mFadingDuration = 200;
    private int _mAlpha = 255;
    private int _elapsed = 0;
    private CancellationTokenSource? _cts;

    /// <summary>
    /// The event is raised from a thread-pool thread, so subscribers that touch views must switch
    /// to the UI thread.
    /// </summary>
    public event Action<int>? AlphaChanged;

    public void Start()
    {
        // The previous run is cancelled first, so only one loop updates the alpha at a time.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _elapsed = 0;

        _ = Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(1, token);
                    _elapsed++;

                    if (_elapsed >= _mFadeOutTime && _elapsed < _mFadeOutTime + _mFadingDuration)
                    {
                        var fadeStart = _mFadeOutTime;
                        var fadeEnd = _mFadeOutTime + _mFadingDuration;
                        var elapsed = _elapsed;
                        var startAlpha = 255;
                        var endAlpha = 0;
                        // Alpha falls linearly from 255 toward 0. For example, at tick 600: 255 +
                        // (100*0 - 100*255)/200 = 255 - 127 = 128.
                        var alpha = startAlpha + ((elapsed - fadeStart) * endAlpha - (elapsed - fadeStart) * startAlpha) / (fadeEnd - fadeStart);
                        SetAlpha(alpha);
                    }
                    else if (_elapsed >= _mFadeOutTime + _mFadingDuration)
                    {
                        // At tick 700 alpha goes to exactly 0 and the loop ends on its own.
                        SetAlpha(0);
                        break;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Expected
            }
        });
    }

    public void Stop()
    {
        _cts?.Cancel();
        SetAlpha(0);
    }

    public void Reset()
    {
        // Rewinding the count pushes the fade back only while a loop is running; once the loop has
        // ended, nothing changes until Start is called again.
        _elapsed = 0;
    }

    private void SetAlpha(int alpha)
    {
        _mAlpha = alpha;
        AlphaChanged?.Invoke(alpha);
    }

    public int GetAlpha()
    {
        return _mAlpha;
    }
}

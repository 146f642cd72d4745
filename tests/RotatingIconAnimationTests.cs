using UnityEngine;
using Xunit;

public class RotatingIconAnimationTests
{
    [Fact]
    public void iconPulsesToPointEightFiveAndBack()
    {
        GameObject button = new GameObject("More Games");
        button.AddComponent<RotatingIconAnimation>();
        // The first frame runs Start, which adds the tween; the tween counts from the next frame on.
        MonoBehaviour.RunFrame(0);

        MonoBehaviour.RunFrame(0.25f);
        Assert.Equal(0.925f, button.transform.localScale.x, 3);
        MonoBehaviour.RunFrame(0.25f);
        Assert.Equal(0.85f, button.transform.localScale.y, 3);
        MonoBehaviour.RunFrame(0.5f);
        Assert.Equal(1f, button.transform.localScale.z, 3);
    }
}

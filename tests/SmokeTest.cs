using UnityEngine;
using Xunit;

public class SmokeTest : GameTest
{
    [Fact]
    public void KnightStandsOnFloor()
    {
        Load("T", () => { Scenes.Floor(-10, 10); Scenes.Knight(new Vector3(0, 1, 0)); });
        Run(1f);
        var pc = Object.FindAnyObjectByType<PlayerController>();
        Assert.InRange(pc.transform.position.y, -0.1f, 0.2f);
    }
}

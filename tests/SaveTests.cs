using UnityEngine;
using Xunit;

public class SaveTests
{
    [Fact]
    public void AWorkplaceLoadsTheValuesItSaved()
    {
        Scene.Start();
        Work saved = new GameObject("Mill").AddComponent<Work>();
        saved.wage = 130;
        saved.workSpaceLevel = 2;
        saved.workStarted = true;
        saved.Save("Slot?tag=_Mill_Work");

        Work loaded = new GameObject("Mill").AddComponent<Work>();
        loaded.Load("Slot?tag=_Mill_Work");
        Assert.Equal(130, loaded.wage);
        Assert.Equal(2, loaded.workSpaceLevel);
        Assert.True(loaded.workStarted);
    }
}

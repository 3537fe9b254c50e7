/*
 * Starts the menu scene and checks that GUI carries its interface and menu components, shows the
 * New Game and Exit buttons, and that exactly one Utility-tagged object with Util exists.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void J1_MenuStartsWithItsButtonsAndTheUtilObject()
    {
        Scene.Start();
        GameObject gui = GameObject.Find("GUI");
        Assert.NotNull(gui.GetComponent<Interface>());
        Assert.NotNull(gui.GetComponent<MainMenu>());
        var shown = Host.Show(gui);
        Assert.Contains("[New Game]", shown);
        Assert.Contains("[Exit]", shown);
        GameObject util = GameObject.FindWithTag("Utility");
        Assert.NotNull(util.GetComponent<Util>());
        Assert.Single(GameObject.FindGameObjectsWithTag("Utility"));
    }
}

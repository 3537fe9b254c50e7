/*
 * Starts a fresh game for each test and checks the generated couples, a task set straight on a
 * villager, and rain putting out a fire pit. xUnit makes a new instance per test and disposes it
 * afterwards, so Dispose returns the frame step, which the rain test raises to 2, to 0.1 before
 * the next test.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's own Util, DynamicWeather and data files working inside a new game.
public class OwnClassTests : IDisposable
{
    public void Dispose() { Engine.frameStep = 0.1f; }

    /// <summary>
    /// Loads the list from Resources, one name per line, trimmed so that carriage returns and
    /// spaces can't break the Contains checks.
    /// </summary>
    static string[] Names(string list) { return Resources.Load<TextAsset>("textData/names_" + list).text.Split('\n').Select(n => n.Trim()).ToArray(); }

    [Fact]
    public void RandomFamiliesAreNamedFromTheListsAndTheirCouplesWed()
    {
        Town town = Scene.NewGame();
        var couples = town.families.SelectMany(f => f.familyMembers).Where(m => m.spouse && m.gender == "Male").ToList();
        Assert.NotEmpty(couples);
        foreach (CharacterBase husband in couples)
        {
            CharacterBase wife = husband.spouse;
            Assert.Same(husband, wife.spouse);
            Assert.Same(husband.family, wife.family);
            Assert.Same(husband.house, wife.house);
            // A husband who is the player is exempt from the list check.
            if (!husband.CompareTag("Player")) Assert.Contains(husband.firstName, Names("first_m"));
            Assert.Contains(wife.firstName, Names("first_f"));
        }
    }

    [Fact]
    public void AVillagersTaskReachesTheCaseItsNameIsOnInTheTaskList()
    {
        Town town = Scene.NewGame();
        AIManager villager = town.families.SelectMany(f => f.familyMembers).OfType<AIManager>().First(m => m.house && m.house.beds.Count > 0);
        Transform bed = villager.house.beds[0];
        // The interaction is pointed at the first bed before the task is set, and the task must
        // then place the villager exactly on it.
        villager.interaction = bed;
        villager.SetTask("Sleep", true);
        Assert.Equal("Sleep", villager.action);
        Assert.True(villager.GetComponent<Animator>().GetBool("Sleeping"));
        Assert.Equal(bed.position, villager.transform.position);
    }

    [Fact]
    public void RainThatGameTimeSetsPutsOutAnOpenFirePit()
    {
        Scene.NewGame();
        Engine.frameStep = 2f;
        FirePit pit = GameObject.Find("Ashford/Fire Pit").GetComponent<FirePit>();
        DynamicWeather weather = GameObject.Find("Game").GetComponent<DynamicWeather>();
        Assert.True(pit.fireStarted);
        // A sheltered pit burns on through the rain; once open to it, the rain puts it out.
        pit.exposedToRain = false;
        weather.rainChance = 0f;
        // Waits for rain for at most 1000 runs of 4; the run of 100 then gives the sheltered pit
        // time under rain before it is checked as still burning.
        for (int step = 0; step < 1000 && weather.RainIntensity <= 0f; step++) Scene.Do("run 4");
        Scene.Do("run 100");
        Assert.True(weather.RainIntensity > 0f && pit.fireStarted);
        pit.exposedToRain = true;
        // Once exposed, at most 1000 more runs of 4 for the fire to go out, with rain still
        // falling at the end.
        for (int step = 0; step < 1000 && pit.fireStarted; step++) Scene.Do("run 4");
        Assert.True(weather.RainIntensity > 0f);
        Assert.False(pit.fireStarted);
    }
}

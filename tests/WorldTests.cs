using System;
using UnityEngine;
using Xunit;

public class WorldTests : IDisposable
{
    public void Dispose() { Engine.frameStep = 0.1f; }

    // New Game, the settings chosen in MapSelect (by option index), the start town and the Valley map; then
    // frames of the given length, to keep the long runs fast.
    static GameTime NewGame(int dayLength, int seasonLength, int yearTurn, float frameStep)
    {
        Scene.NewGame("choose DayLength " + dayLength, "choose SeasonLength " + seasonLength, "choose YearTurn " + yearTurn);
        Engine.frameStep = frameStep;
        return GameObject.Find("Game").GetComponent<GameTime>();
    }

    static string Shown(string path) { return GameObject.Find("GUI/Interface/TopMenu/" + path).GetComponent<UnityEngine.UI.Text>().text; }

    [Fact]
    public void J2_MapSelectSettingsAreSavedAndReadByGameTime()
    {
        GameTime time = NewGame(1, 2, 1, 0.1f);
        Assert.Equal("Short", ES2.Load<string>("CharacterCreator?tag=_DayLength"));
        Assert.Equal("1", ES2.Load<string>("CharacterCreator?tag=_SeasonLength"));
        Assert.Equal("5", ES2.Load<string>("CharacterCreator?tag=_YearTurn"));
        Assert.Equal("500", ES2.Load<string>("CharacterCreator?tag=_StartMoney"));
        Assert.Equal("Ashford", ES2.Load<string>("CharacterCreator?tag=_StartTown"));
        Assert.Equal(800f, time.dayLength);
        Assert.Equal(1, time.daysPerSeason);
        Assert.Equal(5, time.yearsPerRound);
    }

    [Fact]
    public void J6_ClockTurnsHoursSeasonsAndYearsOnTheHudToTheEndIn1066()
    {
        GameTime time = NewGame(1, 2, 2, 25f);
        // A short day is 800 s, so an hour is 33.3 s: the game starts at 4:48 (a fifth of the day).
        Assert.StartsWith("4:", Shown("Clock"));
        Assert.Equal("880AD", Shown("Clock/Year"));
        Assert.Equal("SPRING", Shown("Clock/Season"));
        Scene.Do("run 100");
        Assert.StartsWith("7:", Shown("Clock"));
        time.year = 1060;
        Scene.Do("run 2200");
        // Three midnights with one-day seasons: summer, autumn, winter; the year turns (by 10) as winter starts
        // and passes 1066, which ends the game.
        Assert.Equal("WINTER", Shown("Clock/Season"));
        Assert.Equal("1066AD", Shown("Clock/Year"));
        Assert.NotNull(GameObject.Find("GUI/1066(Clone)"));
        Assert.Equal(time.GetHour() + ":" + time.GetMinute(), Shown("Clock"));
    }

    [Fact]
    public void WithThreeDaySeasonsTooTheYearTurnsAsWinterStartsAsABabysDueDateCountsOnIt()
    {
        GameTime time = NewGame(1, 1, 0, 25f);
        // The ninth midnight (7040 s in, from the start at 160 s) begins winter.
        Scene.Do("run 7000");
        Assert.Equal("AUTUMN", Shown("Clock/Season"));
        Assert.Equal("880AD", Shown("Clock/Year"));
        Scene.Do("run 100");
        Assert.Equal("WINTER", Shown("Clock/Season"));
        Assert.Equal((880 + time.yearsPerRound) + "AD", Shown("Clock/Year"));
    }

    [Fact]
    public void J7_HourlyRainReachesRainIntensityAndStormsThunder()
    {
        NewGame(0, 0, 0, 2f);
        DynamicWeather weather = GameObject.Find("Game").GetComponent<DynamicWeather>();
        weather.rainChance = 0f;
        Scene.Do("run 60");
        Assert.True(weather.Rainfall > 0f && weather.RainIntensity > 0f);
        bool storm = false;
        for (int step = 0; step < 1000 && !weather.thunder.isPlaying; step++) { Scene.Do("run 4"); storm |= weather.storm; }
        // One hour in five of rain is a storm, and half of those thunder 10 to 40 s later while the storm lasts.
        Assert.True(storm);
        Assert.True(weather.thunder.isPlaying);
    }
}

// J18 crime and law, J19 fire, J20 church: street workers, guards, fires, rain and the sermon bell.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TroubleTests : IDisposable
{
    public void Dispose() { Engine.frameStep = 0.1f; }

    static GameTime Clock() { return GameObject.Find("Game").GetComponent<GameTime>(); }

    static DynamicWeather Dry()
    {
        DynamicWeather weather = GameObject.Find("Game").GetComponent<DynamicWeather>();
        weather.rainChance = 2f;
        for (int i = 0; i < 40 && weather.RainIntensity > 0; i++) Scene.Do("run 5");
        return weather;
    }

    // One who picks the fire pit's seat to sit at (as BeHuman picks a "Social" spot).
    static AIManager SitterAt(FirePit pit)
    {
        AIManager sitter = UnityEngine.Object.FindObjectsOfType<AIManager>().First(a => a.age >= 16 && a.jobTitle != "Monk" && a.jobLocWork && !a.CompareTag("Guard"));
        sitter.ResetCharacter("ActionsOnly");
        sitter.interaction = pit.GetComponent<Building>().FindSeat();
        sitter.NavigateTo(sitter.interaction.Find("Dismount").position, 0, "SocialSit");
        return sitter;
    }

    static void RunTo(int hour) { for (int i = 0; i < 400 && Clock().GetHour() != hour; i++) Scene.Do("run 5"); }

    // With no job open in the town, a villager let go makes its own job (AIManager.JobCreation): beggar, minstrel
    // or thief.
    static AIManager StreetWorker(Town town, string job)
    {
        foreach (AIManager v in UnityEngine.Object.FindObjectsOfType<AIManager>().Where(a => a.jobLocWork && a.jobTitle != "Monk" && a.age >= 16).ToList())
        {
            town.jobPositions.Clear();
            v.jobLocWork.Fire(v.gameObject);
            if (job == null || v.jobTitle == job) return v;
        }
        return null;
    }

    [Fact]
    public void J18_AVillagerWithNoJobToFindPlaysMusicInItsHoursAndListenersPay()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Engine.frameStep = 0.2f;
        Dry();
        AIManager minstrel = StreetWorker(town, "Minstrel");
        Assert.Contains(minstrel.transform, town.GetComponent<Minstrels>().minstrels.Cast<Transform>());

        // Minstrels go out from 10:00 (rain sends them home), each hour with an even chance, to play at a market,
        // tavern or social place.
        for (int i = 0; i < 600 && (minstrel.action != "Entertain" || !minstrel.GetComponent<Minstrel>().enabled); i++) Scene.Do("run 1");
        Assert.InRange(Clock().GetHour(), 10, 19);
        Assert.Contains(minstrel.jobLocation, town.GetComponent<Minstrels>().playingLocations);
        Assert.Equal("Lute", minstrel.currentToolRight.name.Replace("(Clone)", ""));

        // Passers-by who walk into the music may pay.
        int earned = 0, paid = 0;
        foreach (AIManager p in UnityEngine.Object.FindObjectsOfType<AIManager>().Where(a => a != minstrel && a.age >= 16 && !a.CompareTag("Guard")))
        {
            if (p.GetMoney() <= 200 || p.anim.GetBool("Sitting") || p.anim.GetBool("Sleeping")) continue;
            int before = minstrel.GetMoney(), theirs = p.GetMoney();
            p.GetComponent<CharacterNav>().nav.Warp(minstrel.transform.position + minstrel.transform.forward * 0.6f);
            Scene.Do("run 0.2");
            earned += minstrel.GetMoney() - before;
            paid += theirs - p.GetMoney();
        }
        Assert.True(earned > 0);
        Assert.Equal(paid, earned);
    }

    [Fact]
    public void StreetWorkersAreSentOutAgainAfterMidnight()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Dry();
        AIManager[] workers = { StreetWorker(town, null), StreetWorker(town, null), StreetWorker(town, null) };
        Engine.frameStep = 1f;
        RunTo(21);
        RunTo(2);
        // The hourly check counts on past midnight, so the second day's hours send the workers out again.
        string[] street = { "Beg", "Entertain", "Pickpocket", "Break In", "Waylay" };
        bool out2 = false;
        for (int i = 0; i < 200 && Clock().GetHour() != 20; i++) { Scene.Do("run 3"); out2 |= workers.Any(w => street.Contains(w.action)); }
        Assert.True(out2);
    }

    [Fact]
    public void WithNoMarketTavernOrSocialPlaceStandingStreetWorkersPickNoSpotThere()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Dry();
        StreetWorker(town, "Minstrel");
        StreetWorker(town, "Thief");
        Engine.frameStep = 1f;
        RunTo(19);
        for (int i = 0; i < 100 && int.Parse(Clock().GetMinute()) < 55; i++) Scene.Do("run 0.5");
        // Fire has damaged every market, tavern and social place as the day's spots are gathered anew.
        foreach (Building b in town.GetComponentsInChildren<Building>().Where(b => b.GetComponent<Market>() || b.CompareTag("Social") || b.CompareTag("Tavern"))) b.damagedState = 10;
        RunTo(21);
        Assert.Empty(town.GetComponent<Minstrels>().playingLocations);
        Assert.Empty(town.GetComponent<Thieves>().thievingLocations);
        // The next day's hours pick no spot from the empty lists (the pick threw and cut each hour's round short).
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { RunTo(20); } finally { Console.SetOut(console); }
        Assert.DoesNotMatch(@"get_Item[^\n]*\n\s*at Minstrels\.SendMinstrels", log.ToString());
        Assert.DoesNotMatch(@"get_Item[^\n]*\n\s*at Thieves\.SendThieves", log.ToString());
    }

    [Fact]
    public void AMinstrelAndAThiefWhoFallIllInTheirHoursGoOutAgainWhenWell()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Dry();
        AIManager minstrel = StreetWorker(town, "Minstrel"), thief = StreetWorker(town, "Thief");
        Engine.frameStep = 1f;
        RunTo(11);
        // Ill for two hours of their working day, then well.
        minstrel.health.ApplyAffliction(new Affliction(Affliction.afflictions.Mild_Illness, 70));
        thief.health.ApplyAffliction(new Affliction(Affliction.afflictions.Mild_Illness, 70));
        RunTo(14);
        Assert.False(minstrel.health.unwell || thief.health.unwell);
        string[] stealing = { "Pickpocket", "Break In", "Waylay" };
        bool played = false, stole = false;
        for (int i = 0; i < 200 && Clock().GetHour() < 20; i++) { Scene.Do("run 3"); played |= minstrel.action == "Entertain"; stole |= stealing.Contains(thief.action); }
        Assert.True(played && stole);
    }

    [Fact]
    public void AVillagerWhoseFoeIsGoneSetsNoFire()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Scene.Do("run 45");
        // Past six, before the day's work: at leisure, the one he hates (dead and burned, so nowhere) may come to mind.
        AIManager villager = town.GetComponentsInChildren<AIManager>().First(v => v.jobLocWork && v.jobTitle != "Monk" && !v.CompareTag("Guard"));
        villager.GetComponent<RelationshipManager>().relationships.Add(new Relationship { personID = "Gone_Born:800_To:Nobody", relation = 10 });
        villager.SetMoney(300);
        villager.inventory.inventory.Clear();
        villager.energy = villager.hunger = villager.social = 90;
        for (int i = 0; i < 200; i++) villager.BeHuman();
        Assert.NotEqual("Light Fire", villager.GetComponent<CharacterNav>().onArrival);
    }

    [Fact]
    public void J18_AGuardWhoSeesABreakInFinesTheBurglar()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Building house = town.houses.First(h => h.primaryOwner);
        // One in work, whom the town's thieves do not take on (their job would send him to break in again).
        AIManager burglar = UnityEngine.Object.FindObjectsOfType<AIManager>().First(a => a.age >= 16 && a.jobTitle != "Monk" && a.jobLocWork && !a.CompareTag("Guard") && a.gameObject != house.primaryOwner && a.spouse != house.primaryOwner);
        // Enough for the fine but for no house or business, so only the fine takes money.
        burglar.SetMoney(1000);
        int money = burglar.GetMoney();
        // As Thieves sends a thief: the target building is the interaction, the action "Break In".
        burglar.interaction = house.transform;
        burglar.NavigateTo(house.transform.position, 0, "Break In");
        // A guard on the rounds may see it first; else one is put in view.
        for (int i = 0; i < 600 && !burglar.los.enabled && burglar.criminalRecord.Count == 0; i++) Scene.Do("run 0.1");
        if (burglar.criminalRecord.Count == 0)
        {
            AIManager guard = GameObject.FindGameObjectsWithTag("Guard")[0].GetComponent<AIManager>();
            guard.GetComponent<CharacterNav>().nav.Warp(burglar.transform.position + burglar.transform.forward * 4);
            guard.transform.LookAt(burglar.transform);
            Scene.Do("run 0.1");
        }
        Assert.Equal("Break In", burglar.criminalRecord.Last());
        Assert.Contains(GameObject.FindGameObjectsWithTag("Guard"), g => g.GetComponent<AIManager>().action == "Keep Peace");
        for (int i = 0; i < 60 && burglar.GetMoney() == money; i++) Scene.Do("run 0.5");
        Assert.Equal(money - 200, burglar.GetMoney());
        Assert.NotEqual("Break In", burglar.action);
    }

    [Fact]
    public void J19_AHouseCatchesFireByChanceInDryWeather()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Dry();
        Engine.frameStep = 5f;
        // Each house's Ignition rolls a 1 in 149 chance every 30 to 299 s; no one sets a fire here.
        for (int i = 0; i < 4000 && !town.houses.Any(h => h.onFire); i++) Scene.Do("run 5");
        Assert.Contains(town.houses, h => h.onFire && h.GetComponent<Fire>());
    }

    [Fact]
    public void J19_VillagersFetchWaterFromTheWellAndPutOutABurningHouse()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Dry();
        Building house = town.houses[0];
        house.LightOnFire();
        Fire fire = house.GetComponent<Fire>();
        bool bucket = false;
        for (int i = 0; i < 120 && fire; i++)
        {
            Scene.Do("run 1");
            bucket |= UnityEngine.Object.FindObjectsOfType<AIManager>().Any(a => a.action == "Extinguish Fire" && a.currentToolRight && a.currentToolRight.name.StartsWith("Bucket"));
        }
        Assert.True(bucket);
        Assert.False(fire);
        Assert.True(house.damagedState > 0 && house.useless && !house.destroyed);
    }

    [Fact]
    public void J19_AFirePitOutOfWoodGoesOutAndOneWhoSitsByItFetchesFirewoodAndRelightsIt()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Dry();
        FirePit pit = town.transform.Find("Fire Pit").GetComponent<FirePit>();
        Inventory wood = pit.GetComponent<Inventory>(), market = GameObject.Find("Ashford Market").GetComponent<Inventory>();
        // Out of firewood, with neither firewood nor wood to chop in the market, the pit goes out.
        foreach (Inventory i in new[] { wood, market }) { i.RemoveItem("Firewood", i.CheckItemCount("Firewood")); }
        market.RemoveItem("Wood", market.CheckItemCount("Wood"));
        for (int i = 0; i < 150 && pit.fireStarted; i++) Scene.Do("run 1");
        Assert.False(pit.fireStarted);

        // A villager who picks the pit's seat to sit at (as BeHuman picks a "Social" spot) takes half the market's
        // firewood to it; reset on his way to light it (as a talk resets him), he leaves it unlit.
        market.AddItem("Firewood", 10);
        AIManager sitter = SitterAt(pit);
        for (int i = 0; i < 120 && market.CheckItemCount("Firewood") == 10; i++) Scene.Do("run 1");
        sitter.ResetCharacter("All");
        Scene.Do("run 10");
        Assert.False(pit.fireStarted);

        // One who sits there again lights it with that firewood; it burns a log every 35 s.
        sitter = SitterAt(pit);
        Transform seat = sitter.interaction;
        for (int i = 0; i < 120 && !pit.fireStarted; i++) Scene.Do("run 1");
        Assert.True(pit.fireStarted);
        // It is the one who fetched the wood who lights it, back in the seat; no seat is left taken with no one in it.
        Assert.Same(seat, sitter.interaction);
        Assert.All(pit.GetComponent<Building>().seats.Where(s => s.CompareTag("InUse")), s => Assert.Contains(UnityEngine.Object.FindObjectsOfType<CharacterBase>(), c => c.interaction == s));
        Assert.Equal(5, market.CheckItemCount("Firewood"));
        Assert.Equal(5, wood.CheckItemCount("Firewood"));
        Scene.Do("run 45");
        Assert.Equal(4, wood.CheckItemCount("Firewood"));
        Assert.True(pit.fireStarted);
    }

    [Fact]
    public void J19_WithNoFirewoodToSpareAtTheMarketOneWhoSitsByTheOutPitChopsSomeForIt()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Dry();
        FirePit pit = town.transform.Find("Fire Pit").GetComponent<FirePit>();
        Inventory wood = pit.GetComponent<Inventory>(), market = GameObject.Find("Ashford Market").GetComponent<Inventory>();
        // The market keeps one firewood, which is none to spare, and has wood to chop.
        wood.RemoveItem("Firewood", wood.CheckItemCount("Firewood"));
        market.RemoveItem("Firewood", market.CheckItemCount("Firewood") - 1);
        for (int i = 0; i < 150 && pit.fireStarted; i++) Scene.Do("run 1");
        Assert.False(pit.fireStarted);
        int logs = market.CheckItemCount("Wood");
        // Who sits by the pit chops firewood for it at the town's chopping block near it: 30 for 3 of the market's wood.
        SitterAt(pit);
        for (int i = 0; i < 60 && wood.CheckItemCount("Firewood") == 0; i++) Scene.Do("run 1");
        Assert.Equal(30, wood.CheckItemCount("Firewood"));
        Assert.Equal(logs - 3, market.CheckItemCount("Wood"));
        Assert.Equal(1, market.CheckItemCount("Firewood"));
    }

    [Fact]
    public void J19_AFireNoOneFightsBurnsTheHouseDownToRubble()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Dry();
        Building house = town.houses[0];
        // A fire that raises no alarm and does not spread (so no villager comes with water).
        Fire fire = house.gameObject.AddComponent<Fire>();
        fire.NoExtinguish();
        fire.NoSpread();
        for (int i = 0; i < 160 && !house.destroyed; i++) Scene.Do("run 1");
        Assert.True(house.destroyed);
        Assert.NotNull(house.transform.Find("Rubble(Clone)"));
    }

    [Fact]
    public void J19_AFireLeapsToABurnableHouseTenUnitsAway()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Dry();
        Engine.frameStep = 1f;
        Building house = town.houses.First(h => h.GetComponentInChildren<Burnable>() && town.houses.Any(n => n != h && n.GetComponentInChildren<Burnable>() && Vector3.Distance(n.transform.position, h.transform.position) <= 10));
        Building next = town.houses.First(n => n != house && n.GetComponentInChildren<Burnable>() && Vector3.Distance(n.transform.position, house.transform.position) <= 10);
        // A 1 in 100 chance each 2 s step while the fire grows; the fire (raising no alarm) is put out and lit again.
        for (int i = 0; i < 30 && !next.GetComponent<Fire>(); i++)
        {
            Fire fire = house.gameObject.AddComponent<Fire>();
            fire.NoExtinguish();
            for (int s = 0; s < 60 && fire && !next.GetComponent<Fire>(); s++) Scene.Do("run 1");
            if (fire) fire.ExtinguishFire();
            for (int s = 0; s < 60 && fire; s++) Scene.Do("run 1");
        }
        Assert.True(next.onFire && next.GetComponent<Fire>());
    }

    [Fact]
    public void RainPutsOutABurningHouseButNotABurningPyre()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        DynamicWeather weather = Dry();
        Building house = town.houses[0];
        house.gameObject.AddComponent<Fire>().NoExtinguish();
        // The pyre is lit as Graveyard lights it.
        Transform pyre = town.GetComponentInChildren<Graveyard>().transform.Find("Pyre");
        pyre.gameObject.AddComponent<Fire>().NoExtinguish();
        pyre.GetComponent<Fire>().NoSpread();
        pyre.name = "Pyre Burning";
        weather.rainChance = 0f;
        int hour = Clock().GetHour();
        for (int i = 0; i < 40 && Clock().GetHour() == hour; i++) Scene.Do("run 1");
        Scene.Do("run 25");
        Assert.Null(house.GetComponent<Fire>());
        Assert.NotNull(pyre.GetComponent<Fire>());
    }

    [Fact]
    public void J20_TheBellAtElevenGathersVillagersToTheChurchSeatsAndAMonkPreaches()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Church church = town.GetComponentInChildren<Church>();
        Engine.frameStep = 0.2f;
        RunTo(11);
        Scene.Do("run 0.2");
        Assert.Equal("Sermon", church.bell.GetComponent<EventTrig>().GetEvent());
        Assert.Equal(0, church.GetComponent<Inventory>().CheckItemCount("Sermon Materials"));
        Scene.Do("run 25");
        AIManager preacher = church.GetComponent<Work>().employees.Select(e => e.GetComponent<AIManager>()).Single(m => m.action == "Do Sermon");
        Assert.True(Vector3.Distance(preacher.transform.position, church.transform.Find("Sermon Spot").position) < 2);
        Assert.Equal("Talking", preacher.anim.state);
        var seated = UnityEngine.Object.FindObjectsOfType<AIManager>().Where(a => a.action == "Attend Sermon" && a.jobTitle != "Monk" && a.interaction && a.interaction.name == "Seat").ToList();
        Assert.NotEmpty(seated);
        Assert.All(seated, a => Assert.True(a.interaction.CompareTag("InUse")));
    }
}

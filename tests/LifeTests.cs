using System;
using System.Linq;
using UnityEngine;
using Xunit;

// J15-J17: family life, death and inheritance, health, each through the game's own calls on a new game.
public class LifeTests : IDisposable
{
    public void Dispose() { Engine.frameStep = 0.1f; }

    static AIManager[] Villagers() { return UnityEngine.Object.FindObjectsOfType<AIManager>().Where(v => !v.dead && !v.CompareTag("Guard")).ToArray(); }

    static AIManager Single(string gender) { return Villagers().First(v => v.gender == gender && v.age >= 16 && v.age < 45 && !v.spouse && !v.celibate); }

    static void RunUntil(Func<bool> done, int steps, string step = "run 5")
    {
        for (int i = 0; i < steps && !done(); i++) Scene.Do(step);
        Assert.True(done());
    }

    [Fact]
    public void J15_ACoupleWhoTalkMarriesHasABabyInTheCribThatGrowsUpAndLeavesHome()
    {
        Scene.NewGame("choose DayLength 1", "choose SeasonLength 2");
        Engine.frameStep = 0.5f;
        AIManager man = Single("Male"), woman = Single("Female");
        Family hers = woman.family;
        // Talks change the relationship on both sides; past 85 singles propose and wed.
        man.GetComponent<RelationshipManager>().SetRelationship(woman.gameObject, 80);
        Assert.Equal(80, woman.GetComponent<RelationshipManager>().GetRelationship(man.gameObject));
        RunUntil(() => { if (!man.talking && man.action != "TalkInitiate") man.SetupTalkTo(woman.transform); return man.spouse; }, 100);
        Assert.Same(woman, man.spouse);
        Assert.Same(man.family, woman.family);
        Assert.DoesNotContain(woman, hers.familyMembers);
        Assert.Same(man.house, woman.house);

        // Spouses who talk go to bed; she conceives and is due two seasons on. (He is in want of company, so the talk and
        // the act do not fill his need, which would end the act once met.)
        RunUntil(() => { if (!man.busy && !man.talking && man.action != "TalkInitiate") { man.social = 20; man.SetupTalkTo(woman.transform); } return woman.pregnant; }, 400);
        Assert.Matches("^(Spring|Summer|Autumn|Winter) - \\d+ - \\d+$", woman.babyDue);
        RunUntil(() => !woman.pregnant, 800, "run 5");
        Scene.Do("run 1");
        Baby baby = woman.children.OfType<Baby>().Single();
        Assert.Same(man, baby.father);
        Assert.Contains(baby, man.children);
        Assert.Equal(man.house.transform.Find("Interior/Crib").position, baby.transform.position);
        Assert.True(man.house.transform.Find("Interior/Crib").gameObject.activeSelf);

        // Past 5 the baby is a child of both, kept at its mother's house; at 16 it leaves for the Bunkhouse.
        baby.age = 6;
        Scene.Do("run 1");
        AIManager child = woman.children.OfType<AIManager>().Single();
        Assert.Same(man, child.father);
        Assert.NotNull(child.GetComponent<ChildHouseCheck>());
        Scene.Do("run 1");
        Assert.Same(woman.house, child.house);
        child.becomeAdult = true;
        RunUntil(() => !child, 20, "run 1");
        AIManager adult = woman.children.OfType<AIManager>().Single();
        Assert.Equal("Bunkhouse", adult.house.name);
        Assert.Contains(adult, man.children);
        Assert.Equal(16, adult.age);
    }

    [Fact]
    public void AChildWhoGrowsUpIsHiredNowhereInHisLastFrameAndTheNewAdultIsHiredAndSetsOff()
    {
        Scene.NewGame("choose DayLength 1");
        RunUntil(() => GameObject.Find("Game").GetComponent<GameTime>().GetHour() == 9, 100);
        AIManager child = Villagers().First(v => v.GetComponent<CustomCharacter>().resourseTag.Contains("Child"));
        // The Farm has places free. He turns 16 at the year turn (GameTime) worn out, which has his next update put him
        // to bed with a reset; that update comes in the frame (3 s) in which he grows up.
        Work farm = GameObject.Find("Farm").GetComponent<Work>();
        farm.employeeLimit += 10;
        Scene.Do("run 0.1");
        child.age = 16;
        child.energy = 0;
        Engine.frameStep = 3;
        child.BecomeAdult();
        Scene.Do("run 3");
        Assert.DoesNotContain(farm.employees, e => !e);
        AIManager adult = Villagers().Single(v => v.firstName == child.firstName && v.house.name == "Bunkhouse");
        Vector3 start = adult.transform.position;
        Scene.Do("run 15");
        Assert.Same(farm.transform, adult.jobLocation);
        Assert.True(Vector3.Distance(start, adult.transform.position) > 2);
    }

    [Fact]
    public void WhenHisWifeLiesDownWithHimTheHusbandKeepsToTheAct()
    {
        Scene.NewGame("choose DayLength 1");
        Engine.frameStep = 0.5f;
        AIManager man = Villagers().First(v => v.gender == "Male" && v.spouse is AIManager && v.age < 45);
        Animator hers = man.spouse.GetComponent<Animator>();
        // Spouses who talk may go to bed: as she is laid down, he is not reset with her and goes on.
        RunUntil(() => { if (!man.busy && !man.talking && man.action != "TalkInitiate") man.SetupTalkTo(man.spouse.transform); return hers.pose.StartsWith("Sex"); }, 600, "run 1");
        Assert.Equal("Reproduce", man.action);
        Assert.True(man.busy);
    }

    [Fact]
    public void J16_ADeadHusbandsWidowInheritsAndHeIsBuriedAMonkIsReplacedAndBurnedOnThePyre()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Engine.frameStep = 0.5f;
        AIManager husband = Villagers().First(v => v.gender == "Male" && v.spouse && v.property.Count > 0 && v.age < 45);
        CharacterBase widow = husband.spouse;
        Building[] property = husband.property.ToArray();
        husband.SetMoney(6000);
        AIManager monk = Villagers().First(v => v.jobTitle == "Monk");
        Work church = monk.jobLocWork;
        int wealth = town.wealth;
        husband.GetComponent<Health>().health = 0;
        monk.GetComponent<Health>().health = 0;
        Scene.Do("run 2");

        // The widow is the heir: his property and the family headship are hers, the purse stays shared.
        Assert.True(husband.dead && husband.CompareTag("CharacterDead"));
        Assert.All(property, b => Assert.Same(widow.gameObject, b.primaryOwner));
        Assert.Same(widow, widow.family.familyHead);
        Assert.Null(widow.spouse);
        Assert.Equal(6000, widow.GetMoney());
        // The monk had no heir: his purse goes to the town, and a new monk is hired in his place.
        Assert.True(town.wealth >= wealth + 800);
        Assert.DoesNotContain(monk.gameObject, church.employees);
        Assert.Equal(4, church.employees.Count);

        // After the dying, rich enough for a grave: his gravestone waits in the graveyard for the digger;
        // the monk's body waits on the pyre.
        Graveyard graveyard = town.GetComponentInChildren<Graveyard>();
        RunUntil(() => husband.transform.parent == graveyard.transform && monk.transform.parent == graveyard.transform, 10);
        Assert.NotNull(husband.transform.Find("Grave/Headstone"));
        Assert.Contains(husband, graveyard.toBury);
        Assert.False(husband.gameObject.activeSelf);
        Assert.Contains(monk, graveyard.toBurn);
        Assert.Equal(graveyard.transform.Find("Pyre").position, monk.transform.position);

        // In the gravedigger's hours the grave is dug and the funeral held: the widow grieves at the grave.
        RunUntil(() => !graveyard.toBury.Contains(husband), 300);
        Assert.True(husband.gameObject.activeSelf);
        Assert.Same(husband.transform, widow.interaction);
        Assert.Equal("Grieve", widow.GetComponent<CharacterNav>().onArrival);
    }

    [Fact]
    public void J17_AnIllVillagerStopsWorkingUntilTheIllnessPassesAndAPrayerCanCureThePlague()
    {
        Scene.NewGame();
        Engine.frameStep = 0.5f;
        AIManager worker = Villagers().First(v => v.jobLocWork && v.jobTitle == "Baker");
        Health health = worker.GetComponent<Health>();
        health.immunity = 0;
        RunUntil(() => health.unwell, 100);
        health.immunity = 100;
        Affliction illness = health.appliedAfflictions.Single();
        Assert.True(worker.GetComponent<Animator>().GetBool("Unwell"));
        worker.GoToWork();
        Assert.NotEqual("Work", worker.action);
        RunUntil(() => !health.unwell, 100);
        Assert.Empty(health.appliedAfflictions);
        Assert.False(worker.GetComponent<Animator>().GetBool("Unwell"));

        // The plague never passes by itself; a miracle while praying in the church cures it.
        health.ApplyAffliction(new Affliction(Affliction.afflictions.Plague) { healthEffect = 0.06f });
        Transform seat = GameObject.Find("Ashford/Church").GetComponent<Building>().FindSeat();
        RunUntil(() => { worker.interaction = seat; worker.SetTask("Pray", true); return !health.unwell; }, 200, "run 1");
        Assert.Empty(health.appliedAfflictions);
        Assert.True(health.health < 100);
    }

    [Fact]
    public void OldAgeKillsOnceAndThePlayersHeirNotTheDeadPlayerLeavesTheirJob()
    {
        Scene.NewGame();
        AIManager elder = Villagers().First(v => v.age < 45 && !v.spouse && v.jobLocWork);
        elder.age = 100;
        RunUntil(() => elder.dead, 60);
        Scene.Do("run 5");
        Assert.False(elder.kill);

        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        AIManager wife = Villagers().First(v => v.age >= 16 && v.age < 45 && !v.spouse && v.jobLocWork);
        Work job = wife.jobLocWork;
        Util.Wed(player.gameObject, wife.gameObject);
        Building house = player.house;
        player.GetComponent<Health>().health = 0;
        Scene.Do("run 2");
        Player heir = wife.GetComponent<Player>();
        Assert.True(wife.CompareTag("Player") && heir.enabled);
        Assert.DoesNotContain(wife.gameObject, job.employees);
        Assert.Contains(house, heir.property);
        Assert.Same(heir, heir.family.familyHead);
        Assert.Null(GameObject.Find("GUI/Dead(Clone)"));
    }

    [Fact]
    public void ABabyBornAfterItsFathersDeathGrowsIntoAChildAndAnAdult()
    {
        Scene.NewGame();
        AIManager mother = Villagers().First(v => v.gender == "Female" && v.spouse && v.age < 45 && v.spouse.age < 45);
        mother.spouse.GetComponent<Health>().health = 0;
        Scene.Do("run 1");
        mother.CreateChild(1);
        Baby baby = mother.children.OfType<Baby>().Last();
        Assert.Null(baby.father);
        baby.age = 6;
        Scene.Do("run 1");
        Assert.False(baby);
        AIManager child = mother.children.OfType<AIManager>().Single(c => c.firstName == baby.firstName);
        Assert.Null(child.father);
        child.becomeAdult = true;
        RunUntil(() => !child, 20, "run 1");
        Assert.Equal("Bunkhouse", mother.children.Last().house.name);
    }

    [Fact]
    public void AChildBurnedOnThePyreIsMournedThereByHisParentsAndLeavesTheirChildren()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Engine.frameStep = 0.5f;
        AIManager child = Villagers().First(v => v.age < 16 && v.mother && v.mother.age < 45 && v.father && v.father.age < 45);
        CharacterBase mother = child.mother;
        child.GetComponent<Health>().health = 0;
        Graveyard graveyard = town.GetComponentInChildren<Graveyard>();
        RunUntil(() => graveyard.toBurn.Contains(child), 10);
        // The pyre is built and the funeral called (after those who died before him): the body lies there until the
        // pyre has burned down.
        Engine.frameStep = 2;
        RunUntil(() => !graveyard.toBurn.Contains(child), 500, "run 20");
        Engine.frameStep = 0.5f;
        Assert.DoesNotContain(child, mother.children);
        RunUntil(() => mother.GetComponent<Animator>().pose.StartsWith("Crying"), 40, "run 1");
        Assert.Same(child.transform, mother.interaction);
        RunUntil(() => !child, 30);
    }

    [Fact]
    public void ABabyWithNoHouseGrowsIntoAChildKeptAtHisMothersHouse()
    {
        Scene.NewGame();
        AIManager mother = Villagers().First(v => v.gender == "Female" && v.spouse && v.age < 45 && v.house);
        mother.CreateChild(1);
        Baby baby = mother.children.OfType<Baby>().Last();
        baby.house = null;
        baby.age = 6;
        Scene.Do("run 1");
        Assert.False(baby);
        AIManager child = mother.children.OfType<AIManager>().Single(c => c.firstName == baby.firstName);
        Scene.Do("run 1");
        Assert.Same(mother.house, child.house);
    }

    [Fact]
    public void ACartsDriverWhoDiesLetsTheCartGo()
    {
        Scene.NewGame();
        Scene.Do("run 5");
        Cart cart = UnityEngine.Object.FindObjectsOfType<Cart>().First(c => c.building.name == "Tavern");
        AIManager driver = Villagers().First(v => v.age >= 16 && v.age < 45);
        cart.AssignDriver(driver.gameObject);
        cart.TradeWith(GameObject.Find("Ashford Market").transform, true, new System.Collections.Generic.List<InventoryItem> { new InventoryItem("Barley", 4) });
        Scene.Do("run 5");
        driver.GetComponent<Health>().health = 0;
        Scene.Do("run 1");
        Assert.True(driver.dead);
        Assert.Null(cart.driver);
        Assert.False(cart.inUse);
    }

    [Fact]
    public void InWinterAVillagerWithACoatInHisPackAndOneAtHomePutsOneOnAndLeavesTheOtherHome()
    {
        Scene.NewGame();
        UnityEngine.Object.FindObjectOfType<DynamicWeather>().season = DynamicWeather.seasons.Winter;
        AIManager villager = Villagers().First(v => v.age >= 16 && v.age < 45 && v.house && v.house.GetComponent<Inventory>());
        Inventory home = villager.house.GetComponent<Inventory>();
        int atHome = home.CheckItemCount("Woollen Coat");
        villager.inventory.AddItem("Woollen Coat", 1);
        home.AddItem("Woollen Coat", 1);
        villager.ResetCharacter("ActionsOnly");
        Assert.Equal("Woollen Coat", villager.currentCoat);
        Assert.Equal(0, villager.inventory.CheckItemCount("Woollen Coat"));
        Assert.Equal(atHome + 1, home.CheckItemCount("Woollen Coat"));
    }
}

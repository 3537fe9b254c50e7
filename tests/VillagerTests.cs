using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class VillagerTests
{
    static GameTime Clock() { return GameObject.Find("Game").GetComponent<GameTime>(); }

    static void RunTo(int hour)
    {
        while (Clock().GetHour() != hour) Scene.Do("run 1");
    }

    [Fact]
    public void J8_VillagersNeedsAndTasksChangeOverTheMorningAndGuardsPatrol()
    {
        Scene.NewGame("choose DayLength 1");
        AIManager[] villagers = Object.FindObjectsOfType<AIManager>();
        Dictionary<AIManager, float> social = villagers.ToDictionary(v => v, v => v.social);
        Dictionary<AIManager, HashSet<string>> tasks = villagers.ToDictionary(v => v, v => new HashSet<string>());
        HashSet<AIManager> outside = new HashSet<AIManager>();
        for (int step = 0; step < 30; step++)
        {
            Scene.Do("run 10");
            foreach (AIManager v in villagers)
            {
                tasks[v].Add(v.action);
                if (Vector3.Distance(v.transform.position, v.house.transform.position) > 10) outside.Add(v);
            }
        }

        // Needs drain, social the fastest, and refill while a task meets them; a guard's needs stay as they are.
        List<AIManager> folk = villagers.Where(v => !v.CompareTag("Guard")).ToList();
        Assert.All(folk, v => Assert.NotEqual(social[v], v.social));
        // Each goes from one task to another: sleep, work, meals, company and leisure.
        Assert.All(folk, v => Assert.True(tasks[v].Count > 1, v.name + ": " + string.Join(",", tasks[v])));
        HashSet<string> all = new HashSet<string>(folk.SelectMany(v => tasks[v]));
        Assert.Contains("Sleep", all);
        Assert.True(all.Overlaps(new[] { "Eat", "Buy Food" }) && all.Overlaps(new[] { "SocialSit", "Talk" }), string.Join(",", all));
        // Guards do their rounds away from the bunkhouse.
        Assert.All(villagers.Where(v => v.CompareTag("Guard")), g => Assert.Contains(g, outside));
    }

    [Fact]
    public void TheCampsSoldiersTrainAtItsSpotsAndThoseWhoFindNoneLeaveTheMarketAlone()
    {
        Scene.NewGame("choose DayLength 1");
        Work camp = GameObject.Find("Saxon Camp").GetComponent<Work>();
        Assert.Equal(12, camp.employees.Count);
        Assert.All(camp.employees, s => Assert.Equal("Soldier", s.GetComponent<AIManager>().jobTitle));
        // Twelve soldiers share four push-up mats: one who finds none free chooses again, and his new errand's
        // target (such as the market) is not taken for a mat.
        GameObject market = GameObject.Find("Ashford Market");
        bool trained = false;
        for (int i = 0; i < 60; i++)
        {
            Scene.Do("run 5");
            trained |= camp.employees.Any(s => s.GetComponent<Animator>().pose.StartsWith("Push-up"));
        }
        Assert.True(trained);
        Assert.Equal("Market - Saxon", market.tag);
    }

    [Fact]
    public void J9_StaffWorkTheirShiftAreMadeRedundantByABrokeOwnerAndArePaidAtHour23()
    {
        // Villagers without work were hired when the town was founded.
        Town town = Scene.NewGame("choose DayLength 1");
        List<Work> works = town.GetComponentsInChildren<Work>().Where(w => w.employees.Count > 0).ToList();
        Assert.NotEmpty(works);

        // From startHour (8) the staff, unless unwell, are busy with its work: at the workplace, its fields or deposit, or hauling ...
        string[] shift = { "Work", "Work Sit", "MarketStall", "Fireman" };
        RunTo(9);
        System.Func<GameObject, bool> working = e => e.GetComponent<Health>().unwell || e.GetComponent<AIManager>().busy
            && (e.GetComponent<AIManager>().atWork || shift.Append("Hauling").Contains(e.GetComponent<AIManager>().action));
        // (One may still be on the way to a field or deposit.)
        for (int i = 0; i < 20 && !works.All(w => w.employees.All(working)); i++) Scene.Do("run 1");
        foreach (Work w in works)
            Assert.All(w.employees, e => Assert.True(working(e), e.name));

        // ... and at finishHour (17) they are let go to their own needs.
        RunTo(18);
        foreach (Work w in works)
            Assert.All(w.employees, e => Assert.False(e.GetComponent<AIManager>().atWork || shift.Contains(e.GetComponent<AIManager>().action), e.name));

        // At hour 23 an owner pays each worker of each of its workplaces the wage.
        RunTo(22);
        IEnumerable<CharacterBase> owners = town.GetComponentsInChildren<Work>().Where(w => w.employees.Count > 0).Select(w => w.GetComponent<Building>().primaryOwner)
            .Where(o => o && o.GetComponent<AIManager>()).Select(o => o.GetComponent<CharacterBase>());
        CharacterBase owner = owners.First();
        // Spouses share their money, so the couple pays for the workplaces of both.
        List<Work> owned = town.GetComponentsInChildren<Work>().Where(w => w.GetComponent<Building>().primaryOwner == owner.gameObject
            || (owner.spouse && w.GetComponent<Building>().primaryOwner == owner.spouse.gameObject)).ToList();
        List<CharacterBase> staff = owned.SelectMany(w => w.employees).Select(e => e.GetComponent<CharacterBase>()).ToList();
        Assert.NotEmpty(staff);
        Dictionary<CharacterBase, int> before = null;
        int ownerBefore = 0;
        while (Clock().GetHour() == 22)
        {
            before = staff.ToDictionary(e => e, e => e.GetMoney());
            ownerBefore = owner.GetMoney();
            Scene.Do("run 0.1");
        }
        Assert.Equal(ownerBefore - owned.Sum(w => w.employees.Count * w.wage), owner.GetMoney());
        Assert.All(staff, e => Assert.True(e.GetMoney() >= before[e] + e.jobLocWork.wage, e.name));

        // An owner out of money lets the staff go, puts all property up for sale and starts again with 800. (One with no
        // spouse, whose update could find their shared money gone first; in debt, so that a sale at his shop meanwhile
        // leaves him there.)
        owner = owners.First(o => !o.spouse);
        List<Building> property = new List<Building>(owner.property);
        List<Work> own = town.GetComponentsInChildren<Work>().Where(w => w.GetComponent<Building>().primaryOwner == owner.gameObject).ToList();
        List<CharacterBase> ownStaff = own.SelectMany(w => w.employees).Select(e => e.GetComponent<CharacterBase>()).ToList();
        owner.SetMoney(-100);
        Dictionary<CharacterBase, int> regard = ownStaff.ToDictionary(e => e, e => e.GetComponent<RelationshipManager>().GetRelationship(owner.gameObject));
        for (int i = 0; i < 30 && owner.GetMoney() <= 0; i++) Scene.Do("run 0.1");
        Assert.Equal(800, owner.GetMoney());
        Assert.All(property, b => Assert.True(b.forSale || b.primaryOwner != owner.gameObject, b.name));
        // Each laid off thinks less of the owner, even one the owner's 800 has hired back at once.
        Assert.All(ownStaff, e => Assert.True(e.GetComponent<RelationshipManager>().GetRelationship(owner.gameObject) < regard[e], e.name));
    }

    [Fact]
    public void OneOfTheStaffGoneBeforeHour23LeavesTheOthersPaid()
    {
        Scene.NewGame("choose DayLength 1");
        Work camp = GameObject.Find("Saxon Camp").GetComponent<Work>();
        // A soldier is gone after the end of work: the rest are paid their wage at hour 23 all the same.
        RunTo(22);
        Object.Destroy(camp.employees[0]);
        List<CharacterBase> rest = camp.employees.Skip(1).Select(e => e.GetComponent<CharacterBase>()).ToList();
        Dictionary<CharacterBase, int> before = null;
        while (Clock().GetHour() == 22)
        {
            before = rest.ToDictionary(e => e, e => e.GetMoney());
            Scene.Do("run 0.1");
        }
        Assert.All(rest, e => Assert.True(e.GetMoney() >= before[e] + camp.wage, e.name));
        Assert.True(camp.wagesPaid);
    }

    [Fact]
    public void AnOwnerWithUnder300TurnsAJobSeekerAway()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        Work[] works = town.GetComponentsInChildren<Work>();
        Work butcher = town.transform.Find("Butcher").GetComponent<Work>();
        List<CharacterBase> adults = town.GetComponentsInChildren<AIManager>().Where(v => v.age >= 16 && v.CompareTag("Character")).Cast<CharacterBase>().ToList();
        CharacterBase owner = adults.First(v => v.jobTitle == "Merchant");
        CharacterBase seeker = adults.First(v => v.jobLocWork && v != owner && v != owner.spouse && v.jobTitle != "Monk");
        butcher.GetComponent<Building>().primaryOwner = owner.gameObject;
        owner.SetMoney(100);
        // No other workplace is hiring: the seeker, let go, takes to the street (beggar, minstrel or thief) ...
        foreach (Work w in works) w.hiring = false;
        seeker.jobLocWork.Fire(seeker.gameObject);
        foreach (Work w in works) w.hiring = false;

        // ... and is turned away by the poor owner, not taken on after all.
        butcher.Hire(seeker.gameObject);
        Assert.DoesNotContain(seeker.gameObject, butcher.employees);
        Assert.Null(seeker.jobLocWork);
    }

    [Fact]
    public void AWorkerWhoBuysABusinessQuitsThePlayersWorkshop()
    {
        Scene.NewGame("choose DayLength 1", "choose StartMoney 3");
        Scene.Do("run 15", "click Ashford/Bakehouse", "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        Work bakehouse = GameObject.Find("Ashford/Bakehouse").GetComponent<Work>();
        AIManager worker = bakehouse.employees[0].GetComponent<AIManager>();
        // Rich before the day's work, with a business for sale: he buys it and leaves the player's employ (told of it).
        worker.SetMoney(50000);
        for (int i = 0; i < 100 && worker.jobTitle != "Business Owner"; i++) worker.BeHuman();
        Assert.Equal("Business Owner", worker.jobTitle);
        Assert.DoesNotContain(worker.gameObject, bakehouse.employees);
    }

    [Fact]
    public void AMonkWhoseSeatWasClearedOnTheWayDoesNotSitOnNothing()
    {
        Scene.NewGame("choose DayLength 1");
        AIManager monk = Object.FindObjectsOfType<AIManager>().First(v => v.jobTitle == "Monk");
        monk.interaction = null;
        monk.SetTask("Work Sit", true);
        Assert.False(monk.GetComponent<Animator>().GetBool("Sitting"));
    }

    [Fact]
    public void VillagersAtLeisurePrayAtTheirFactionsChurch()
    {
        Town town = Scene.NewGame("choose DayLength 1");
        RunTo(6);
        AIManager villager = town.GetComponentsInChildren<AIManager>().First(v => v.CompareTag("Character") && v.age >= 16);
        HashSet<string> chosen = new HashSet<string>();
        for (int i = 0; i < 100; i++)
        {
            villager.hunger = villager.energy = villager.social = 90;
            villager.ResetCharacter();
            chosen.Add(villager.action);
        }
        Assert.Contains("Pray", chosen);
    }
}

using System.Linq;
using UnityEngine;
using Xunit;

public class TownTests
{
    [Fact]
    public void J5_NewGameTownFoundsClassesAndHousesItsFamilies()
    {
        // Start money "10000" (the fourth choice) and the start town Ashford, then the Valley map.
        Town town = Scene.NewGame("choose StartMoney 3");
        Assert.Equal("Ashford", town.name);
        Assert.True(town.playerStart);

        // The player's family starts with the chosen money, is classed by it and has the player as head.
        Family mine = town.families.Single(f => f.playerFamily);
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        Assert.Equal(10000, mine.startWealth);
        Assert.Equal("Kotsetla", mine.socialClass);
        Assert.Same(player, mine.familyHead);
        Assert.Equal(10000, player.GetMoney());
        Assert.Equal(1500, player.house.price);

        // The player, 2-4 dynasties, 16-20 families, the Church and the Town Watch, each classed by wealth;
        // a housed family owns its house (the rest live in the bunkhouse), and every member lives in the family's home.
        Assert.InRange(town.families.Count, 21, 27);
        foreach (Family f in town.families)
        {
            Assert.Equal(f.startWealth >= 15000 ? "Geneat" : f.startWealth >= 10000 ? "Kotsetla" : "Gebura", f.socialClass);
            Assert.NotEmpty(f.familyMembers);
            Assert.All(f.familyMembers, m => Assert.Same(f.familyHome, m.house));
            if (f.familyHome.CompareTag("House"))
            {
                Assert.Same(f.gameObject, f.familyHome.family);
                Assert.False(f.familyHome.forSale);
            }
        }
        Assert.Contains(town.houses, h => h.price == 1500 && !h.forSale);
        Assert.Contains(town.houses, h => h.price == 800 && !h.forSale);

        // Four monks hired by the church; a Village's Town Watch is 2 + 4 guards in the bunkhouse.
        Family church = town.families.Single(f => f.name == "Ashford Church");
        Assert.Equal(4, town.transform.Find("Church").GetComponent<Work>().employees.Count);
        Assert.All(church.familyMembers, m => Assert.Equal("Monk", m.jobTitle));
        Family watch = town.families.Single(f => f.name == "Ashford Town Watch");
        Assert.Equal(6, watch.familyMembers.Count);
        Assert.All(watch.familyMembers, m => Assert.Equal("Guard", m.tag));
        Assert.Equal(town.families.Sum(f => f.familyMembers.Count), town.population);
    }

    [Fact]
    public void AMonkEndingASermonInAFullChurchDoesNotEndItAgainAndAgain()
    {
        Work church = Scene.NewGame().transform.Find("Church").GetComponent<Work>();
        church.workStarted = true;
        church.GetComponent<Inventory>().AddItem("Scripture", 20);
        church.GetComponent<Inventory>().AddItem("Incense", 5);
        AIManager monk = church.employees[0].GetComponent<AIManager>();
        monk.action = "Do Sermon";
        monk.ResetCharacter();
        Assert.NotEqual("Do Sermon", monk.action);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the game as the host does, in a fresh data folder.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(dataPath);
        Engine.Reset(dataPath);
        Host.Boot();
    }

    protected static string Run(params string[] commands)
    {
        string output = "";
        foreach (var c in commands) output += Host.Run(c);
        return output;
    }

    protected static string Text(string path)
    {
        return Host.Find(path).GetComponent<TMP_Text>().text;
    }

    protected static bool Active(string path)
    {
        var go = Host.Find(path);
        return go != null && go.activeInHierarchy;
    }

    protected static List<MarketEntry> MarketEntries()
    {
        var field = typeof(MarketManager).GetField("activeMarketEntries", BindingFlags.Instance | BindingFlags.NonPublic);
        return (List<MarketEntry>)field.GetValue(MarketManager.Instance);
    }

    public virtual void Dispose()
    {
        Engine.Reset(dataPath);
        Directory.Delete(dataPath, true);
    }
}

/// <summary>A new Red Drum game at Reno, and the typed commands that build, buy and staff a farm.</summary>
public abstract class FarmTest : GameTest
{
    protected const string Panel = "Canvas/BuildingPanel/General";
    protected const string FishList = Panel + "/Fish/FishInfo/List";

    protected FarmTest()
    {
        PlayerPrefs.SetString("Backend.ApiBaseUrl", "http://127.0.0.1:9/api");
        GameSession.Instance.SetLocation("Reno");
        GameSession.Instance.SetFish("Red Drum");
        SceneManager.LoadScene("MainGame_Scene");
        Run("wait 0.1");
    }

    protected static bool Interactable(string path)
    {
        return Host.Find(path).GetComponent<Button>().interactable;
    }

    protected static string[] Prompts()
    {
        return Host.Find("Canvas/Prompts").transform.GetComponentsInChildren<TMP_Text>(false).Select(t => t.text).ToArray();
    }

    protected static int Money => PlayerManager.Instance.currentMoney;

    protected static Building Build(string name)
    {
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/BuildingsTab", $"click Canvas/ShopPanel/Buildings/{name}/ChooseButton",
            "click Canvas/BuildConfirm/Buttons/ConfirmButton");
        return BuildingManager.Instance.allBuildings.Last();
    }

    /// <summary>A RAS, chosen once an office, a storage and a fridge stand at level 2 as its unlock rule asks.</summary>
    protected static Building Ras()
    {
        var needed = new[] { "Office", "Storage", "Fridge" };
        foreach (var name in needed) Build(name);
        foreach (var name in needed) Run($"click World/Grid/{name}(Clone)", $"click {Panel}/UpgradeButton");
        return Build("RAS");
    }

    /// <summary>Buys a pack of fingerlings in the shop's Fish tab; it goes to storage.</summary>
    protected static FishPackSimulator BuyFish(int count)
    {
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/FishTab", "wait 0.1",
            $"set Canvas/ShopPanel/Fish/Quantity {count}", "click Canvas/ShopPanel/Fish/BuyButton", "click Canvas/ShopPanel/CloseButton");
        return BuildingManager.Instance.GetStorageBuildings()[0].storedFish.Last();
    }

    protected static void BuyItems(params string[] kinds)
    {
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/ItemsTab");
        foreach (var kind in kinds) Run($"click Canvas/ShopPanel/Items/{kind}");
        Run("click Canvas/ShopPanel/CloseButton");
    }

    /// <summary>Installs the first item of the building's list, count times, and opens the building again.</summary>
    protected static void Install(string building, int count)
    {
        Run($"click World/Grid/{building}(Clone)", $"click {Panel}/Tabs/ItemsTab");
        for (int i = 0; i < count; i++)
            Run(i == 0 ? $"click {Panel}/Items/NoItem/AddItemButton" : $"click {Panel}/Items/AssignedItems/AddItemCard(Clone)/AddButton",
                $"click {Panel}/Items/ItemList/List/ItemButton(Clone)");
        Run($"click World/Grid/{building}(Clone)");
    }

    /// <summary>Moves count fish of the first stored pack into the open cage or RAS tank.</summary>
    protected static void AddFish(int count)
    {
        Run($"click {Panel}/Fish/AddFish/AddFishButton", $"click {Panel}/Fish/AvailableFish/List/FishButton(Clone)",
            $"set Canvas/FishAssign/Panel/Count {count}", "click Canvas/FishAssign/Panel/ConfirmButton");
    }

    /// <summary>A storage and a small cage with a fishnet (and the given items) holding a pack of count fish.</summary>
    protected static FishPackSimulator InCage(int count, params string[] items)
    {
        Build("Storage");
        var cage = Build("SmallCage");
        BuyFish(count);
        BuyItems(new[] { "Fishnet" }.Concat(items).ToArray());
        Install("SmallCage", 1 + items.Length);
        AddFish(count);
        return cage.assignedFish;
    }

    /// <summary>Hires a worker and sends them to the worker card's building option, with a shift when given.</summary>
    protected static PersonnelData Staff(PersonnelType type, int building, int shiftDuration = 0, int shiftStart = 0)
    {
        const string card = "Canvas/PersonnelPanel/Personnel/Content/WorkerCard(Clone)";
        Run("click Canvas/HUD/PersonnelButton", $"click Canvas/PersonnelPanel/Hire/{type}/HireButton",
            $"set {card}/BuildingDropdown {building}");
        if (shiftDuration > 0)
            Run($"set {card}/ShiftPanel/ShiftDuration {shiftDuration}", $"set {card}/ShiftPanel/ShiftStart {shiftStart}");
        Run($"click {card}/ApplyButton", "click Canvas/PersonnelPanel/CloseButton");
        return PersonnelManager.Instance.allPersonnel.Last();
    }

    protected static void Days(int count)
    {
        for (int i = 0; i < count; i++) GameTimeManager.Instance.AdvanceOneDay();
        Run("wait 0.1");
    }

    protected static void NoErrors()
    {
        Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors));
    }
}

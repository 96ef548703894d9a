/*
 * Tests of staff in the main scene. Hire opens the personnel panel and clicks the hire button for
 * a role, and the worker cards are then driven through Run or, in one test, through their
 * dropdowns directly. In the shift dropdowns, start option n is hour n − 1, and duration options 2
 * and 3 give 8 and 10 hours, as the asserted hours show. Daily effects are reached with
 * AdvanceOneDay, and monthly ones by setting Day to 31 before the advance.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Staff: hiring and firing, buildings and shifts, daily energy and mood, in the main scene.</summary>
public class StaffTests : FarmTest
{
    /// <summary>
    /// This is the first worker card. With an index such as [2] appended, it names the card at that
    /// position, counting from 1.
    /// </summary>
    const string Card = "Canvas/PersonnelPanel/Personnel/Content/WorkerCard(Clone)";

    static PersonnelData Hire(PersonnelType type)
    {
        Run("click Canvas/HUD/PersonnelButton", $"click Canvas/PersonnelPanel/Hire/{type}/HireButton");
        // This relies on a hire appending the new worker at the end of allPersonnel.
        return PersonnelManager.Instance.allPersonnel.Last();
    }

    [Fact]
    public void HiredStaffGetNumberedCardsASeniorRoleIsHiredOnceAndFiringDropsTheCard()
    {
        var diver = Hire(PersonnelType.Diver);
        var sales = Hire(PersonnelType.AdminSales);
        Hire(PersonnelType.Diver);

        // Roles hired more than once are numbered per role, while the sales admin gets a single
        // title.
        Assert.Equal(new[] { "Diver 1", "Sales Admin", "Diver 2" }, PersonnelManager.Instance.allPersonnel.Select(p => p.name));
        Assert.Equal(1500, sales.salary);
        Assert.Equal(PersonnelState.Available, diver.state);
        // Once the sales admin is hired, its button is not clickable, and Run returns that as its
        // output.
        Assert.Equal("not clickable: Canvas/PersonnelPanel/Hire/AdminSales/HireButton\n",
            Run("click Canvas/PersonnelPanel/Hire/AdminSales/HireButton"));
        Assert.Equal("Diver 1", Text(Card + "/Name"));
        Assert.Equal(3, Object.FindObjectsOfType<WorkerCardUI>().Length);

        Run($"click {Card}/FireButton");
        // Firing Diver 1 leaves Diver 2's number unchanged, and the first card now shows the next
        // worker.
        Assert.Equal(new[] { "Sales Admin", "Diver 2" }, PersonnelManager.Instance.allPersonnel.Select(p => p.name));
        Assert.Equal("Sales Admin", Text(Card + "/Name"));
        Assert.Equal(2, Object.FindObjectsOfType<WorkerCardUI>().Length);
        // The scoreboard counts all three hires and the one firing.
        Assert.Equal((3, 1), (ScoreboardSystem.Instance.staffHiredTotal, ScoreboardSystem.Instance.staffLostTotal));
        NoErrors();
    }

    [Fact]
    public void AWorkerTakesANightShiftAtThePackagingUnitAndADiverACage()
    {
        Build("Fridge");
        var packaging = Build("PackagingUnit");
        var cage = Build("SmallCage");
        var worker = Hire(PersonnelType.SimpleWorker);

        // Option 1 here is the packaging unit. Choosing a building with shifts shows the shift
        // panel.
        Run($"set {Card}/BuildingDropdown 1");
        Assert.True(Host.Find(Card + "/ShiftPanel").activeSelf);
        Run($"set {Card}/ShiftPanel/ShiftDuration 2", $"set {Card}/ShiftPanel/ShiftStart 23", $"click {Card}/ApplyButton");
        // Start option 23 gives 22:00 and duration option 2 gives 8 hours, so the shift ends at
        // hour 30, which is 06:00 the next day.
        Assert.Equal((22, 30), (packaging.personnelShifts.Single().startHour, packaging.personnelShifts.Single().endHour));
        Assert.Equal(PersonnelState.Assigned, worker.state);
        Assert.Equal(8, packaging.GetCoveredShiftHoursPerDay());
        Run("click Canvas/PersonnelPanel/CloseButton", "click World/Grid/PackagingUnit(Clone)", $"click {Panel}/Tabs/StaffTab");
        Assert.Equal("Shift: 22:00 -> 06:00", Text($"{Panel}/Staff/AssignedStaff/PersonnelEntry(Clone)/Info"));

        Run($"click {Panel}/CloseButton", "click Canvas/HUD/PersonnelButton", $"click {Card}/FireButton");
        var diver = Hire(PersonnelType.Diver);
        Run($"set {Card}/BuildingDropdown 1", $"set {Card}/ShiftPanel/ShiftDuration 3", $"set {Card}/ShiftPanel/ShiftStart 7",
            $"click {Card}/ApplyButton");
        Assert.Equal(new[] { cage }, diver.assignedBuildings);
        Assert.True(cage.HasRealAssignedPersonnel());
        // Firing the worker also removed their shift from the packaging unit.
        Assert.Empty(packaging.personnelShifts);

        Run("click Canvas/PersonnelPanel/CloseButton", "click World/Grid/SmallCage(Clone)", $"click {Panel}/Tabs/StaffTab");
        Assert.Equal("Diver 1", Text($"{Panel}/Staff/AssignedStaff/PersonnelEntry(Clone)/Name"));
        // Start option 7 with duration option 3 gives 06:00 to 16:00, which is ten hours.
        Assert.Equal("Shift: 06:00 -> 16:00", Text($"{Panel}/Staff/AssignedStaff/PersonnelEntry(Clone)/Info"));

        // Ten hours a day: two over eight cost 4 energy and 10 mood beyond the base drop.
        GameTimeManager.Instance.AdvanceOneDay();
        // Energy works out to 100 − 14.286 − 4 ≈ 81.714, and mood to 100 − 10 = 90.
        Assert.Equal(100f - 100f / 7f - 4f, diver.energy, 3);
        Assert.Equal(90f, diver.mood);
        NoErrors();
    }

    [Fact]
    public void AShiftThatOverlapsAnotherIsNotOfferedAndIsRefusedOnApply()
    {
        Build("Fridge");
        var packaging = Build("PackagingUnit");
        var other = Build("PackagingUnit");
        var first = Hire(PersonnelType.SimpleWorker);
        var second = Hire(PersonnelType.SimpleWorker);
        var cards = Object.FindObjectsOfType<WorkerCardUI>();
        foreach (var card in cards)
        {
            // The dropdowns are set directly, so both cards are filled before either applies. Both
            // pick the first unit for 8 hours.
            card.buildingDropdown.dropdown.value = 1;
            card.shiftDurationDropdown.value = 2;
        }
        cards[0].shiftStartDropdown.value = 23;
        // Option 1 is 00:00, so this shift would run from 00:00 to 08:00.
        cards[1].shiftStartDropdown.value = 1;
        cards[0].applyButton.onClick.Invoke();

        // Second card was filled before the first shift (22:00-06:00) existed: its 00:00 start is refused.
        cards[1].applyButton.onClick.Invoke();
        Assert.Equal(new[] { first }, packaging.personnelShifts.Select(s => s.worker));
        Assert.Equal(PersonnelState.Available, second.state);

        // Filled again for ten hours, it offers only the starts that end by 22:00.
        cards[1].shiftDurationDropdown.value = 3;
        // Past the first option the list holds 06:00 to 12:00, seven starts. The last of them ends
        // at exactly 22:00 after ten hours.
        Assert.Equal(Enumerable.Range(6, 7).Select(h => $"{h:00}:00"), cards[1].shiftStartDropdown.options.Skip(1).Select(o => o.text));

        // Sent to the other unit at 22:00, then back to the first at those hours: refused, the worker stays where they were.
        cards[1].buildingDropdown.dropdown.value = 2;
        // A ten-hour shift from 22:00 is free on the other unit but overlaps the first unit's
        // night shift.
        cards[1].shiftStartDropdown.value = 23;
        cards[1].applyButton.onClick.Invoke();
        cards[1].buildingDropdown.dropdown.value = 1;
        cards[1].applyButton.onClick.Invoke();
        Assert.Equal(new[] { other }, second.assignedBuildings);
        Assert.Equal(new[] { second }, other.personnelShifts.Select(s => s.worker));

        // A diver who picks only a cage whose hours are taken keeps the cage they had.
        Build("SmallCage");
        var cage = Build("SmallCage");
        Hire(PersonnelType.Diver);
        var diver = Hire(PersonnelType.Diver);
        // Cards 3 and 4 are the two divers. Each takes a cage from 06:00 to 16:00, and card 4
        // takes the second cage.
        foreach (var (card, option) in new[] { ($"{Card}[3]", 1), ($"{Card}[4]", 2) })
            Run($"set {card}/BuildingDropdown {option}", $"set {card}/ShiftPanel/ShiftDuration 3", $"set {card}/ShiftPanel/ShiftStart 7", $"click {card}/ApplyButton");
        Run($"set {Card}[4]/BuildingDropdown 2", $"set {Card}[4]/BuildingDropdown 1", $"click {Card}[4]/ApplyButton");
        Assert.Equal(new[] { cage }, diver.assignedBuildings);
        Assert.Equal(new[] { diver }, cage.personnelShifts.Select(s => s.worker));
        NoErrors();
    }

    [Fact]
    public void ShiftsPastMidnightOverlapTheEarlyHoursOfTheNextDay()
    {
        // End hours past 24 stand for the next morning, so 22–30 runs to 06:00. It covers
        // 02:00–06:00 and shares 22:00–23:00 with 20–23, but does not overlap 6–14.
        var night = new Building.PersonnelShiftSlot { startHour = 22, endHour = 30 };
        Assert.True(night.Overlaps(2, 6));
        Assert.True(night.Overlaps(20, 23));
        Assert.False(night.Overlaps(6, 14));
        // 0–6 overlaps the 00:00–04:00 part of 20–28, while 6–14 ends before 20 begins.
        Assert.True(new Building.PersonnelShiftSlot { startHour = 0, endHour = 6 }.Overlaps(20, 28));
        Assert.False(new Building.PersonnelShiftSlot { startHour = 6, endHour = 14 }.Overlaps(20, 28));
    }

    [Fact]
    public void WorkDrainsEnergyARestDayRestoresItAndAnUnpaidSalaryCostsMood()
    {
        var office = Build("Office");
        var admin = Hire(PersonnelType.Admin);
        var idle = Hire(PersonnelType.Electrician);
        Run($"set {Card}/BuildingDropdown 1", $"click {Card}/ApplyButton");
        // An office takes a single person, held in assignedPersonnel rather than in shifts.
        Assert.Same(admin, office.assignedPersonnel);
        idle.energy = 50f;

        var time = GameTimeManager.Instance;
        time.AdvanceOneDay();
        // A working day takes a seventh of full energy: 100 − 100/7 ≈ 85.714. The idle electrician
        // goes from 50 back to 100 in the same day.
        Assert.Equal(100f - 100f / 7f, admin.energy, 3);
        Assert.Equal((100f, 100f), (admin.mood, idle.energy));

        time.Day = 31;
        // From day 31 the advance starts a new month, which raises a 1200 salary bill. Both staff
        // then drop to 95 mood, the idle electrician as well.
        time.AdvanceOneDay();
        Assert.Contains(BillingManager.Instance.activeBills, b => b.label == "Admin 1 Salary" && b.amount == 1200);
        Assert.Equal(95f, admin.mood);
        Assert.Equal(95f, idle.mood);

        Run("click Canvas/PersonnelPanel/CloseButton", "click World/Grid/Office(Clone)");
        Assert.Equal("95%", Text($"{Panel}/Staff/AssignedStaff/PersonnelEntry(Clone)/MoodLabel"));

        // A rest set on the card holds when a hire makes the cards anew.
        Run("click Canvas/HUD/PersonnelButton", $"set {Card}/RestToggle true");
        Hire(PersonnelType.Diver);
        Assert.True(Host.Find(Card + "/RestToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
        time.AdvanceOneDay();
        // A rest day brings the admin from about 85.7 back to full energy.
        Assert.Equal(100f, admin.energy);
        NoErrors();
    }

    [Fact]
    public void TheSecondWorkersCardSendsThatWorkerAndLeavesTheFirstAsItWas()
    {
        Build("Fridge");
        var packaging = Build("PackagingUnit");
        var first = Hire(PersonnelType.SimpleWorker);
        var second = Hire(PersonnelType.SimpleWorker);
        // Only the second card is filled, and its values go to the second worker alone.
        Run($"set {Card}[2]/BuildingDropdown 1", $"set {Card}[2]/ShiftPanel/ShiftDuration 2", $"set {Card}[2]/ShiftPanel/ShiftStart 23",
            $"click {Card}[2]/ApplyButton");
        Assert.Equal(new[] { second }, packaging.personnelShifts.Select(s => s.worker));
        Assert.Equal(PersonnelState.Available, first.state);

        Run("click Canvas/PersonnelPanel/CloseButton", "click World/Grid/PackagingUnit(Clone)", $"click {Panel}/Tabs/StaffTab");
        Assert.Equal("SimpleWorker 2", Text($"{Panel}/Staff/AssignedStaff/PersonnelEntry(Clone)/Name"));
        Assert.Equal("Shift: 22:00 -> 06:00", Text($"{Panel}/Staff/AssignedStaff/PersonnelEntry(Clone)/Info"));
    }
}
